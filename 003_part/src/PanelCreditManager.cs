/*
 * Controls the credits panel. Enabling it logs an analytics event, and callers show either
 * language sprite or start and stop both credit scroll tweens together, with every start
 * restarting them from the beginning.
 */
using UnityEngine;

public class PanelCreditManager : MonoBehaviour
{
	public TweenPosition Scroll_Credits_EN;
	public TweenPosition Scroll_Credits_ES;

	public GameObject Sprite_ES;
	public GameObject Sprite_EN;

	public QuizGUI m_QuizManager;

	public void OnEnable () {
	//Analytics Event
    MonoBehaviourSingleton<Analytics>.Instance.SendEvent("Credits_Start", m_QuizManager.SetDefaultParameters());
	}

	public void SetEnableEnglishSprite (bool enabled)
	{
		Sprite_EN.SetActive (enabled);
	}

	public void SetEnableSpanishSprite (bool enabled)
	{
		Sprite_ES.SetActive (enabled);
	}

	public void StartScrolling ()
	{
		Scroll_Credits_EN.enabled = true;
		Scroll_Credits_ES.enabled = true;

		Scroll_Credits_EN.ResetToBeginning ();
		Scroll_Credits_ES.ResetToBeginning ();
	}

	public void StopScrolling ()
	{
		Scroll_Credits_EN.enabled = false;
		Scroll_Credits_ES.enabled = false;
	}

}
