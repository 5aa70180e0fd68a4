// Stand-in for NGUI's helpers (NGUITools, NGUIMath) and its Localization.
using UnityEngine;
using Object = UnityEngine.Object;

public static class NGUITools
{
	/// <summary>A copy of the prefab as a child of parent, at its origin with scale one and the parent's layer.</summary>
	public static GameObject AddChild(GameObject parent, GameObject prefab)
	{
		GameObject go = Object.Instantiate(prefab) as GameObject;
		Attach(parent, go);
		return go;
	}

	/// <summary>A new child of parent, named after T, holding a new T.</summary>
	public static T AddChild<T>(GameObject parent) where T : Component
	{
		GameObject go = new GameObject(typeof(T).Name);
		Attach(parent, go);
		return go.AddComponent<T>();
	}

	public static T AddWidget<T>(GameObject go) where T : UIWidget
	{
		return AddChild<T>(go);
	}

	/// <summary>Destroys at the end of the frame; a GameObject leaves its parent at once.</summary>
	public static void Destroy(Object obj)
	{
		if (obj != null)
		{
			GameObject go = obj as GameObject;
			if (go != null)
			{
				go.transform.parent = null;
			}
			Object.Destroy(obj);
		}
	}

	/// <summary>The camera that draws the layer (every camera draws every layer here).</summary>
	public static Camera FindCameraForLayer(int layer)
	{
		return Camera.main;
	}

	static void Attach(GameObject parent, GameObject go)
	{
		Transform t = go.transform;
		if (parent != null)
		{
			t.parent = parent.transform;
			go.layer = parent.layer;
		}
		t.localPosition = Vector3.zero;
		t.localRotation = Quaternion.identity;
		t.localScale = Vector3.one;
	}
}

public static class NGUIMath
{
	/// <summary>
	/// Bounds, in trans's own space, of the active widgets under it (trans included), each a
	/// width x height box centred on its position; rotations are not taken into account.
	/// </summary>
	public static Bounds CalculateRelativeWidgetBounds(Transform trans)
	{
		bool any = false;
		Vector3 min = Vector3.zero;
		Vector3 max = Vector3.zero;
		foreach (UIWidget widget in trans.GetComponentsInChildren<UIWidget>(false))
		{
			for (int corner = 0; corner < 4; corner++)
			{
				Vector3 p = new Vector3(((corner & 1) - 0.5f) * widget.width, ((corner >> 1) - 0.5f) * widget.height, 0f);
				for (Transform t = widget.transform; t != null && t != trans; t = t.parent)
				{
					p = Vector3.Scale(p, t.localScale) + t.localPosition;
				}
				min = any ? Vector3.Min(min, p) : p;
				max = any ? Vector3.Max(max, p) : p;
				any = true;
			}
		}
		return new Bounds((min + max) * 0.5f, max - min);
	}
}

/// <summary>
/// Texts by key in the current language. No localisation file is loaded here, so every key
/// stands for its own text. (A class, not a static one: OnLocalize receivers take it as a parameter.)
/// </summary>
public class Localization
{
	public static string language { get; set; }

	public static string Get(string key)
	{
		return key;
	}
}
