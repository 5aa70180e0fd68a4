/*
 * Runs the game's opening splash screen, built from several UITweener components that are animated
 * in a fixed order. Show fades in and plays the splash tweens in reverse, or sets their values
 * directly when the time is near zero. When showing finishes, OnShowFinished hooks the button,
 * sends an "open_play" event and scales the button and label up. A click disables the button and
 * runs OnClickCoroutine. That coroutine blocks input, plays the logo, splash and background tweens
 * one after another, then unblocks input and raises OnClickEvent. Resetsplash puts the tweens back
 * to their start values so the sequence can run again.
 */
using DGP.Extensions.UnityEngine;
using System.Collections;
using UnityEngine;

public class UISplashScreenPanel : UISlidingPanel
{
	public QuizlyBackend Backend;
	public UIButton Button;
	public TweenScale ButtonRoot;
	public TweenColor ButtonIcon;
	public TweenScale Label;
	public TweenPosition Logo;
	public TweenPosition Powered_Logo;
	public TweenColor SplashScreen;
	public TweenPosition SplashScreenBackground;
	
	/// <summary>
	/// Raised once, at the very end of OnClickCoroutine, after every exit tween has had time to
	/// finish.
	/// </summary>
	public delegate void OnClickDelegate();
	public event OnClickDelegate OnClickEvent;
	
	public void Resetsplash()
	{
		// The fade color is set to clear only while FadeOut is started, and restored right after.
		AutoFade autoFade = MonoBehaviourSingleton<AutoFade>.Instance;
		Color initialColor = autoFade.Color;
		autoFade.Color = Color.clear;
		CoroutineExtensions.BeginCoroutine(autoFade.FadeOut());
		autoFade.Color = initialColor;
		
		// Sets the splash color and logo position straight to their start values, with no
		// animation.
		SplashScreen.value = SplashScreen.from;
		SplashScreenBackground.ResetToBeginning();
		Logo.value = Logo.from;
	}

	public override void Hide(float time)
	{
		// Removes the listener that OnShowFinished adds, so a later first show does not register
		// it twice.
		UIEventListener.Get(this.Button.gameObject).onClick -= this.OnClick;
		this.Powered_Logo.gameObject.SetActive(false);
		this.Hide_Impl(time);
	}
	
	public override void Show(float time)
	{
		// A near-zero time means an instant show. Otherwise the panel is shown over the splash
		// tween's delay plus duration, so both end together.
		if (time < float.Epsilon)
		{
			this.Show_Impl(time);
		}
		else
		{
			this.Show_Impl(this.SplashScreen.delay + this.SplashScreen.duration);
		}
		
		if (this._wasAlreadyVisible == false)
		{
			AutoFade autoFade = MonoBehaviourSingleton<AutoFade>.Instance;
			CoroutineExtensions.BeginCoroutine(autoFade.FadeIn());
			
			Logo.value = Logo.from;
			// Instant show: set the end-state values directly. Animated show: play the tweens in
			// reverse, towards their start values.
			if (time < float.Epsilon)
			{
				SplashScreen.value = Color.white;
				SplashScreenBackground.value = SplashScreenBackground.from;
			}
			else
			{
				SplashScreen.Play(false);
				SplashScreenBackground.Play(false);
			}
		}
	}
	
	protected override void OnShowFinished()
	{
		// Listeners are only added when _wasAlreadyVisible is false; Hide removes them.
		if (this._wasAlreadyVisible == false)
		{
			Button.enabled = true;
			UIEventListener.Get(this.Button.gameObject).onClick += this.OnClick;
		}
		
		var parameters = new  System.Collections.Generic.Dictionary<string, string>();
		parameters.Add("userid",MonoBehaviourSingleton<Analytics>.Instance.LocalStorage.GetUserId());
		MonoBehaviourSingleton<Analytics>.Instance.SendEvent ("open_play", parameters);
		
		CoroutineExtensions.BeginCoroutine(this.StartDisplayingPanel());
	}
	
	public virtual IEnumerator OnClickCoroutine()
	{
		Debug.LogError("OnClickCoroutine");
		MonoBehaviourSingleton<BlockInput>.Instance.enabled = true;
		
		var parameters = new System.Collections.Generic.Dictionary<string, string>();
		parameters.Add("userid",MonoBehaviourSingleton<Analytics>.Instance.LocalStorage.GetUserId());
		MonoBehaviourSingleton<Analytics>.Instance.SendEvent ("open_play_ok", parameters);
		
		Powered_Logo.PlayReverse();
		
		// The logo slides along x from 0 to 575 and keeps its current y. With delay 0.5 and
		// duration 0.5 it ends about 1.0 s after the click.
		Logo.from = new Vector3(0.0f, this.Logo.transform.localPosition.y, 0); 
		Logo.to = new Vector3(575.0f, this.Logo.transform.localPosition.y, 0);
		Logo.delay = 0.5f;
		Logo.duration = 0.5f;
		
		Logo.ResetToBeginning();
		Logo.Play (true);
		yield return new WaitForSeconds(Logo.delay);
		
		// The sound starts when the slide begins, after the delay has passed, not at the click.
		if(Logo.audio != null)
		{
			Logo.audio.Play();
		}
		yield return new WaitForSeconds(Logo.duration);
		
		SplashScreen.ResetToBeginning();
		SplashScreen.Play(true);
		// Each wait equals that tween's delay plus duration, so the tweens run in sequence and do
		// not overlap.
		yield return new WaitForSeconds(SplashScreen.delay + SplashScreen.duration);
		
		SplashScreenBackground.ResetToBeginning();
		SplashScreenBackground.Play(true);
		yield return new WaitForSeconds(SplashScreenBackground.delay + SplashScreenBackground.duration);
		
		// Input stays blocked from the first line of the coroutine until here. Handlers of
		// OnClickEvent therefore run with input enabled again.
		MonoBehaviourSingleton<BlockInput>.Instance.enabled = false;
		if (this.OnClickEvent != null)
		{
			this.OnClickEvent();
		}
	}
	
	protected virtual IEnumerator StartDisplayingPanel()
	{
		ButtonRoot.ResetToBeginning();
		ButtonRoot.from = Vector3.zero;
		ButtonRoot.to = Vector3.one;
		ButtonRoot.delay = 0.0f;
		ButtonRoot.duration = 0.5f;
		ButtonRoot.Play(true);
		
		Label.ResetToBeginning();
		// The label's 0.25 s delay plus 0.25 s duration ends at 0.5 s, at the same moment as
		// ButtonRoot. Waiting for ButtonRoot alone therefore covers both.
		Label.from = Vector3.zero;
		Label.to = Vector3.one;
		Label.delay = 0.25f;
		Label.duration = 0.25f;
		Label.ResetToBeginning();
		Label.Play(true);
		yield return new WaitForSeconds(ButtonRoot.delay + ButtonRoot.duration);
		
		this.OnShowFinished_Impl();
	}
	
	protected virtual void OnClick(GameObject button)
	{
		// Disabling the button before starting the coroutine stops repeated clicks from starting
		// the exit sequence twice. Only OnShowFinished turns it back on.
		if (Button.gameObject == button && Button.isEnabled)
		{
			Button.enabled = false;
			CoroutineExtensions.BeginCoroutine(this.OnClickCoroutine());
		}
	}
}
