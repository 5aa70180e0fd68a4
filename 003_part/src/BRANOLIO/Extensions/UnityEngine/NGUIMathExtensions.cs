using System;
using UnityEngine;

namespace BRANOLIO.Extensions.UnityEngine
{
	/// <summary>
	/// NGUI measuring helpers.
	/// </summary>
	public static class NGUIMathExtensions
	{
		/// <summary>
		/// World-space bounds of the widgets under trans (trans included), inactive ones too when
		/// considerInactive; each widget is a width x height box centred on its position.
		/// </summary>
		public static Bounds CalculateAbsoluteWidgetBounds(this Transform trans, bool considerInactive)
		{
			UIWidget[] widgets = trans.GetComponentsInChildren<UIWidget>(considerInactive);
			if (widgets.Length == 0)
			{
				return new Bounds(trans.position, Vector3.zero);
			}
			Vector3 min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
			Vector3 max = new Vector3(float.MinValue, float.MinValue, float.MinValue);
			foreach (UIWidget widget in widgets)
			{
				for (int corner = 0; corner < 4; corner++)
				{
					Vector3 p = widget.transform.TransformPoint(new Vector3(((corner & 1) - 0.5f) * widget.width, ((corner >> 1) - 0.5f) * widget.height, 0f));
					min = new Vector3(Math.Min(min.x, p.x), Math.Min(min.y, p.y), Math.Min(min.z, p.z));
					max = new Vector3(Math.Max(max.x, p.x), Math.Max(max.y, p.y), Math.Max(max.z, p.z));
				}
			}
			return new Bounds((min + max) * 0.5f, max - min);
		}
	}
}
