/*
 * Drives a full-screen fade overlay as a singleton and steps through a status machine: Waiting →
 * FadeOut → Faded → (ExecutingAction → Faded) → FadeIn → Waiting. The coroutines only change
 * _currentAlpha and _currentStatus. Update reads both each frame to tint the sprite, switch the
 * collider and run the loading bar. Fade chains the steps: it darkens, runs an optional coroutine
 * and then clears. Each public overload forwards to the one with the most parameters.
 */
using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Update needs the BoxCollider, and Init looks up the UISprite, so both must be on the same
/// GameObject.
/// </summary>
[RequireComponent(typeof(BoxCollider))]
[RequireComponent(typeof(UISprite))]
public class AutoFade : MonoBehaviourSingleton<AutoFade>
{
	public enum Status
	{
		Waiting,
		FadeIn,
		FadeOut,
		Faded,
		ExecutingAction
	}

	public float timeBetweenTransitions = 1f;

	/// <summary>
	/// Length of each fade in seconds. At zero or below, a fade changes status without touching
	/// _currentAlpha.
	/// </summary>
	public float Time;

	public TweenColor[] LoadingBar;

	[SerializeField]
	protected Color _color = Color.white;

	/// <summary>
	/// Alpha applied in Update. FadeIn moves it to 0 and FadeOut moves it to Color.a.
	/// </summary>
	protected float _currentAlpha;

	protected AutoFade.Status _currentStatus;

	protected int _currentTransitionIndex;

	protected UISprite _texture;

	protected float _timeUntilNextTransition;

	public Color Color
	{
		get
		{
			return this._color;
		}
		set
		{
			// The value goes through Color32, so channels are rounded to bytes. An alpha of 0
			// becomes byte 1 (about 0.004), which keeps FadeOut's target above zero.
			Color32 color = value;
			if (color.a == 0)
			{
				color.a = 1;
			}
			this._color = color;
		}
	}

	public AutoFade.Status CurrentStatus
	{
		get
		{
			return this._currentStatus;
		}
	}

	public IEnumerator Fade()
	{
		yield return base.StartCoroutine(this.Fade(null));
		yield break;
	}

	public IEnumerator Fade(IEnumerator action)
	{
		yield return base.StartCoroutine(this.Fade(action, null));
		yield break;
	}

	public IEnumerator Fade(IEnumerator action, Action callback)
	{
		yield return base.StartCoroutine(this.FadeOut());
		if (action != null)
		{
			// ExecuteAction is started without a yield. The loop below polls status until
			// ExecuteAction restores the earlier Faded value.
			base.StartCoroutine(this.ExecuteAction(action));
			while (this._currentStatus == AutoFade.Status.ExecutingAction)
			{
				yield return null;
			}
		}
		yield return base.StartCoroutine(this.FadeIn(callback));
		yield break;
	}

	public IEnumerator FadeIn()
	{
		yield return base.StartCoroutine(this.FadeIn(null));
		yield break;
	}

	public IEnumerator FadeIn(Action callback)
	{
		// If a FadeOut is still running, this waits for it to end. After that it fades only from
		// Faded; from any other status it just runs the callback.
		while (this._currentStatus == AutoFade.Status.FadeOut)
		{
			yield return null;
		}
		Debug.LogError("FadeIn");
		if (this._currentStatus == AutoFade.Status.Faded)
		{
			float targetAlpha = 0f;
			if (this.Time > 0f && this._currentAlpha != targetAlpha)
			{
				float initialAlpha = this._currentAlpha;
				float t = 0f;
				this._currentStatus = AutoFade.Status.FadeIn;
				while (t < 1f)
				{
					yield return null;
					// With Time = 0.5 and deltaTime = 0.1, t grows by 0.2 per frame. Alpha reaches
					// the target after five frames, and the clamp stops t overshooting 1.
					t = Mathf.Clamp01(t + UnityEngine.Time.deltaTime / this.Time);
					this._currentAlpha = Mathf.Lerp(initialAlpha, targetAlpha, t);
				}
			}
			this._currentStatus = AutoFade.Status.Waiting;
		}
		if (callback != null)
		{
			callback();
		}
		yield break;
	}

	public IEnumerator FadeOut()
	{
		yield return base.StartCoroutine(this.FadeOut(null));
		yield break;
	}

	public IEnumerator FadeOut(Action callback)
	{
		while (this._currentStatus == AutoFade.Status.FadeIn)
		{
			yield return null;
		}
		// Fades out only from Waiting. A second FadeOut while already Faded does nothing but run
		// the callback.
		if (this._currentStatus == AutoFade.Status.Waiting)
		{
			float targetAlpha = this.Color.a;
			if (this.Time > 0f && this._currentAlpha != targetAlpha)
			{
				float initialAlpha = this._currentAlpha;
				float t = 0f;
				this._currentStatus = AutoFade.Status.FadeOut;
				while (t < 1f)
				{
					yield return null;
					t = Mathf.Clamp01(t + UnityEngine.Time.deltaTime / this.Time);
					this._currentAlpha = Mathf.Lerp(initialAlpha, targetAlpha, t);
				}
			}
			this._currentStatus = AutoFade.Status.Faded;
		}
		if (callback != null)
		{
			callback();
		}
		yield break;
	}

	protected IEnumerator ExecuteAction(IEnumerator action)
	{
		// The status saved here (Faded when called from Fade) is restored at the end. That lets
		// the following FadeIn pass its Faded check.
		AutoFade.Status previousStatus = this._currentStatus;
		this._currentStatus = AutoFade.Status.ExecutingAction;
		if (action != null)
		{
			yield return base.StartCoroutine(action);
		}
		this._currentStatus = previousStatus;
		yield break;
	}

	protected override void Init()
	{
		base.Init();
		this._texture = base.GetComponent<UISprite>();
	}

	protected virtual Color ApplyAlpha(Color color, float alpha)
	{
		return new Color(color.r, color.g, color.b, alpha);
	}

	protected virtual void Update()
	{
		this._texture.color = this.ApplyAlpha(this.Color, this._currentAlpha);
		// The collider is active in every status except Waiting, including the whole fade and
		// action.
		base.collider.enabled = (this._currentStatus != AutoFade.Status.Waiting);
		if (this._currentStatus == AutoFade.Status.Faded || this._currentStatus == AutoFade.Status.ExecutingAction)
		{
			if (this._timeUntilNextTransition <= 0f)
			{
				// Moves round-robin through LoadingBar and restarts one tween every
				// timeBetweenTransitions seconds. The modulo needs at least one element.
				this._currentTransitionIndex = (this._currentTransitionIndex + 1) % this.LoadingBar.Length;
				this.LoadingBar[this._currentTransitionIndex].ResetToBeginning();
				this.LoadingBar[this._currentTransitionIndex].Play(true);
				this._timeUntilNextTransition = this.timeBetweenTransitions;
			}
			this._timeUntilNextTransition -= UnityEngine.Time.deltaTime;
		}
		else
		{
			foreach (TweenColor tweenColor in this.LoadingBar)
			{
				tweenColor.enabled = false;
				// Tweens are stopped and set to their end colour at the overlay's alpha, so they
				// fade along with it.
				tweenColor.value = this.ApplyAlpha(tweenColor.to, this._currentAlpha);
			}
			this._timeUntilNextTransition = 0f;
			// -1 together with a zero timer starts element 0 on the first Faded frame.
			this._currentTransitionIndex = -1;
		}
	}
}
