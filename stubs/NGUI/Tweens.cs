// Stand-in for NGUI's tweens (UITweener, TweenPosition, TweenScale, TweenRotation, TweenColor,
// SpringPosition): they run on the frame clock while enabled, linearly from `from` to `to`.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Moves a factor 0..1 over duration seconds (after delay) while enabled, forward or back, and
/// samples the value there. A Once tween disables itself at its end and then runs onFinished.
/// </summary>
public abstract class UITweener : MonoBehaviour
{
	public enum Style
	{
		Once,
		Loop,
		PingPong,
	}

	public Style style = Style.Once;
	public float delay;
	public float duration = 1f;
	public bool ignoreTimeScale = true;
	public List<EventDelegate> onFinished = new List<EventDelegate>();

	float mFactor;
	float mDirection = 1f;
	bool mStarted;
	float mDelayLeft;

	protected void Update()
	{
		float delta = Time.deltaTime;
		if (!mStarted)
		{
			mStarted = true;
			mDelayLeft = delay;
		}
		if (mDelayLeft > 0f)
		{
			mDelayLeft -= delta;
			if (mDelayLeft > 0f)
			{
				return;
			}
			delta = -mDelayLeft;
		}
		mFactor += (duration > 0f ? delta / duration : 1f) * mDirection;
		if (style == Style.Loop && mFactor > 1f)
		{
			mFactor -= (int)mFactor;
		}
		else if (style == Style.PingPong && (mFactor > 1f || mFactor < 0f))
		{
			mFactor = mFactor > 1f ? 2f - mFactor : -mFactor;
			mDirection = -mDirection;
		}
		if (style == Style.Once && (duration <= 0f || (mDirection > 0f ? mFactor >= 1f : mFactor <= 0f)))
		{
			mFactor = mDirection > 0f ? 1f : 0f;
			OnUpdate(mFactor, true);
			enabled = false;
			EventDelegate.Execute(onFinished);
		}
		else
		{
			OnUpdate(mFactor, false);
		}
	}

	/// <summary>Sets the tweened value for this factor (0 = from, 1 = to).</summary>
	protected abstract void OnUpdate(float factor, bool isFinished);

	public void Play()
	{
		Play(true);
	}

	/// <summary>Plays on from where the factor is, towards `to` (forward) or `from`.</summary>
	public void Play(bool forward)
	{
		mDirection = forward ? 1f : -1f;
		enabled = true;
	}

	public void PlayForward()
	{
		Play(true);
	}

	public void PlayReverse()
	{
		Play(false);
	}

	/// <summary>Back to the start of the current direction (delay included), sampled there.</summary>
	public void ResetToBeginning()
	{
		mStarted = false;
		mFactor = mDirection > 0f ? 0f : 1f;
		OnUpdate(mFactor, false);
	}

	public void SetOnFinished(EventDelegate.Callback del)
	{
		onFinished.Clear();
		onFinished.Add(new EventDelegate(del));
	}

	public void RemoveOnFinished(EventDelegate del)
	{
		onFinished.Remove(del);
	}

	protected static Vector3 Lerp(Vector3 from, Vector3 to, float factor)
	{
		return from + (to - from) * factor;
	}
}

/// <summary>Tweens transform.localPosition.</summary>
public class TweenPosition : UITweener
{
	public Vector3 from;
	public Vector3 to;

	public Vector3 value
	{
		get { return transform.localPosition; }
		set { transform.localPosition = value; }
	}

	protected override void OnUpdate(float factor, bool isFinished)
	{
		value = Lerp(from, to, factor);
	}

	public void SetStartToCurrentValue()
	{
		from = value;
	}

	public void SetEndToCurrentValue()
	{
		to = value;
	}
}

/// <summary>Tweens transform.localScale.</summary>
public class TweenScale : UITweener
{
	public Vector3 from = Vector3.one;
	public Vector3 to = Vector3.one;

	public Vector3 value
	{
		get { return transform.localScale; }
		set { transform.localScale = value; }
	}

	protected override void OnUpdate(float factor, bool isFinished)
	{
		value = Lerp(from, to, factor);
	}
}

/// <summary>Tweens transform.localRotation between two sets of Euler angles.</summary>
public class TweenRotation : UITweener
{
	public Vector3 from;
	public Vector3 to;

	public Quaternion value
	{
		get { return transform.localRotation; }
		set { transform.localRotation = value; }
	}

	protected override void OnUpdate(float factor, bool isFinished)
	{
		value = Quaternion.Euler(Lerp(from, to, factor));
	}
}

/// <summary>Tweens the colour of the widget on the same object (kept here when there is none).</summary>
public class TweenColor : UITweener
{
	public Color from = Color.white;
	public Color to = Color.white;

	Color mColor = Color.white;

	public Color value
	{
		get
		{
			UIWidget widget = GetComponent<UIWidget>();
			return widget != null ? widget.color : mColor;
		}
		set
		{
			mColor = value;
			UIWidget widget = GetComponent<UIWidget>();
			if (widget != null)
			{
				widget.color = value;
			}
		}
	}

	protected override void OnUpdate(float factor, bool isFinished)
	{
		value = from + (to - from) * factor;
	}
}

/// <summary>While enabled, springs transform.localPosition towards target, then disables itself.</summary>
public class SpringPosition : MonoBehaviour
{
	const float Strength = 10f;

	public Vector3 target = Vector3.zero;

	protected void Update()
	{
		float step = Strength * Time.deltaTime;
		Vector3 position = transform.localPosition;
		Vector3 left = target - position;
		if (step >= 1f || left.sqrMagnitude < 1e-4f)
		{
			transform.localPosition = target;
			enabled = false;
		}
		else
		{
			transform.localPosition = position + left * step;
		}
	}
}
