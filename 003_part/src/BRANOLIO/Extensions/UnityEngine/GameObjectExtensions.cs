using UnityEngine;

namespace BRANOLIO.Extensions.UnityEngine
{
	/// <summary>
	/// Game object helpers.
	/// </summary>
	public static class GameObjectExtensions
	{
		/// <summary>
		/// Sets the layer of the object and of its descendants; inactive ones only when includeInactive.
		/// </summary>
		public static void SetLayersRecursively(this GameObject gameObject, int layer, bool includeInactive)
		{
			gameObject.layer = layer;
			foreach (Transform child in gameObject.transform)
			{
				if (includeInactive || child.gameObject.activeSelf)
				{
					child.gameObject.SetLayersRecursively(layer, includeInactive);
				}
			}
		}
	}
}
