// Stand-in for NGUI's events and buttons (EventDelegate, UIEventListener, UIButtonColor, UIButton,
// UIButtonScale, UIPlaySound). A click is the "OnClick" message sent to the button's GameObject.
using System.Collections.Generic;
using UnityEngine;

/// <summary>A callback kept in a list (a button's onClick, a tween's onFinished).</summary>
public class EventDelegate
{
	public delegate void Callback();

	Callback mCallback;

	public EventDelegate(Callback call)
	{
		mCallback = call;
	}

	public void Execute()
	{
		if (mCallback != null)
		{
			mCallback();
		}
	}

	/// <summary>Two delegates are equal when they call the same method on the same object.</summary>
	public override bool Equals(object obj)
	{
		EventDelegate other = obj as EventDelegate;
		return other != null && Equals(other.mCallback, mCallback);
	}

	public override int GetHashCode()
	{
		return mCallback != null ? mCallback.GetHashCode() : 0;
	}

	/// <summary>Runs the delegates that are in the list now; one removed by an earlier one is skipped.</summary>
	public static void Execute(List<EventDelegate> list)
	{
		if (list == null)
		{
			return;
		}
		foreach (EventDelegate del in list.ToArray())
		{
			if (list.Contains(del))
			{
				del.Execute();
			}
		}
	}

	public static EventDelegate Add(List<EventDelegate> list, Callback callback)
	{
		EventDelegate del = new EventDelegate(callback);
		list.Add(del);
		return del;
	}

	public static bool Remove(List<EventDelegate> list, Callback callback)
	{
		return list.Remove(new EventDelegate(callback));
	}
}

/// <summary>Added to any object to hear its clicks: onClick gets the clicked GameObject.</summary>
public class UIEventListener : MonoBehaviour
{
	public delegate void VoidDelegate(GameObject go);

	public VoidDelegate onClick;

	protected void OnClick()
	{
		if (onClick != null)
		{
			onClick(gameObject);
		}
	}

	/// <summary>The object's listener, added on first use.</summary>
	public static UIEventListener Get(GameObject go)
	{
		UIEventListener listener = go.GetComponent<UIEventListener>();
		return listener != null ? listener : go.AddComponent<UIEventListener>();
	}
}

/// <summary>Colours the target's widget (the button's own object when no target is set) by state.</summary>
public class UIButtonColor : MonoBehaviour
{
	public GameObject tweenTarget;
	public Color hover = new Color(0.88f, 0.78f, 0.59f, 1f);
	public Color disabledColor = Color.grey;

	bool mInit;
	Color mDefaultColor;

	/// <summary>The normal colour; until set it is the widget's colour when first asked.</summary>
	public Color defaultColor
	{
		get
		{
			Init();
			return mDefaultColor;
		}
		set
		{
			Init();
			mDefaultColor = value;
		}
	}

	UIWidget Widget
	{
		get { return (tweenTarget != null ? tweenTarget : gameObject).GetComponent<UIWidget>(); }
	}

	void Init()
	{
		if (!mInit)
		{
			mInit = true;
			UIWidget widget = Widget;
			mDefaultColor = widget != null ? widget.color : Color.white;
		}
	}

	/// <summary>Gives the widget the normal or the disabled colour (at once: nothing is drawn to tween).</summary>
	public void UpdateColor(bool shouldBeEnabled, bool immediate)
	{
		Init();
		UIWidget widget = Widget;
		if (widget != null)
		{
			widget.color = shouldBeEnabled ? mDefaultColor : disabledColor;
		}
	}
}

/// <summary>A button: clickable while enabled and its collider (if any) is enabled.</summary>
public class UIButton : UIButtonColor
{
	public List<EventDelegate> onClick = new List<EventDelegate>();

	public bool isEnabled
	{
		get
		{
			Collider col = collider;
			return enabled && (col == null || col.enabled);
		}
		set
		{
			Collider col = collider;
			if (col != null)
			{
				col.enabled = value;
			}
			else
			{
				enabled = value;
			}
			UpdateColor(value, true);
		}
	}

	protected virtual void OnClick()
	{
		if (isEnabled)
		{
			EventDelegate.Execute(onClick);
		}
	}
}

/// <summary>Scales the button on hover and press; nothing is pointed at here, so it only keeps enabled.</summary>
public class UIButtonScale : MonoBehaviour
{
}

/// <summary>Click sound of a button, at this volume.</summary>
public class UIPlaySound : MonoBehaviour
{
	public float volume = 1f;
}
