/*
 * Runs the pre-game screen. On a fresh show it asks the backend how many questions there are,
 * plays a numbered countdown, then raises OnQuizLoaded with the backend as the question
 * repository. LoadQuiz drives the sequence and starts Countdown, then polls the shared
 * _countdownStopped flag each frame until Countdown sets it. A failed request or a count of zero
 * ends in OnQuizError instead. ShowCountdown, ShowLoadingMessage and ShowPlayMessage switch
 * between the status message and the strip of countdown numbers.
 */
using System.Collections;
using System.Collections.Generic;
using BRANOLIO.Extensions.UnityEngine;
using UnityEngine;

/// <summary>
/// Countdown plays its clips through the AudioSource this attribute guarantees.
/// </summary>
[RequireComponent(typeof(AudioSource))]
public class UIQuizLoadingPanel : UISlidingPanel
{
	public delegate void OnQuizLoadedDelegate(IQuestionRepository repository, int numberOfQuestions);

	public delegate void OnQuizErrorDelegate(JsonError error);

	[HideInInspector]
	public QuizlyBackend Backend;

	[HideInInspector]
	public int UserId;

	public string LoadingLocalizationKey;

	public string PlayLocalizationKey;

	public TweenPosition CountdownNumbers;

	public TweenColor[] CountdownNumbersBackgrounds;

	public TweenColor[] CountdownNumbersLabels;

	public TweenScale PlayMessage;

	public AudioClip CountdownSound;

	public AudioClip CountdownFinishedSound;

	public Color32 m_BackgroundFromColor;

	public Color32 m_BackgroundToColor;

	public Color32 m_LabelFromColor;

	public Color32 m_LabelToColor;

	public Color32 m_PlayMessageFromColor;

	public Color32 m_PlayMessageToColor;

	/// <summary>
	/// Set false when Countdown starts and true when it ends; LoadQuiz polls it to know when to
	/// show the play message.
	/// </summary>
	protected bool _countdownStopped;

	/// <summary>
	/// -1 means the count is not yet known; it is set from the backend callback in LoadQuiz.
	/// </summary>
	protected int _numberOfQuestions;

	public event OnQuizLoadedDelegate OnQuizLoaded;

	public event OnQuizErrorDelegate OnQuizError;

	public override void Hide(float time)
	{
		StartHiding(time).BeginCoroutine();
	}

	/// <summary>
	/// On a fresh show, moves the number strip back to the origin and resets the number colours,
	/// then shows the loading message immediately. The loops stop two short of the end, so with 5
	/// entries indices 0 to 2 get the from colours, index 4 gets the to colours and index 3 is not
	/// touched.
	/// </summary>
	public override void Show(float time)
	{
		Show_Impl(time);
		if (!_wasAlreadyVisible)
		{
			CountdownNumbers.transform.localPosition = Vector3.zero;
			for (int i = 0; i < CountdownNumbersBackgrounds.Length - 2; i++)
			{
				CountdownNumbersBackgrounds[i].value = m_BackgroundFromColor;
			}
			CountdownNumbersBackgrounds[CountdownNumbersBackgrounds.Length - 1].value = m_BackgroundToColor;
			for (int j = 0; j < CountdownNumbersLabels.Length - 2; j++)
			{
				CountdownNumbersLabels[j].value = m_LabelFromColor;
			}
			CountdownNumbersLabels[CountdownNumbersLabels.Length - 1].value = m_LabelToColor;
			ShowLoadingMessage(true);
		}
	}

	protected override void OnShowFinished()
	{
		if (!_wasAlreadyVisible)
		{
			// A minimum delay of 3 gives three countdown ticks, one per second.
			LoadQuiz(3f).BeginCoroutine();
		}
	}

	/// <summary>
	/// Resets the repository and yields on the count request, keeping the result or error in
	/// variables captured by the callbacks. OnShowFinished_Impl runs after that request whatever
	/// its outcome. With a positive count it fades in, starts the countdown, waits frame by frame
	/// for it, shows the play message for half a second, then logs a start event and raises
	/// OnQuizLoaded.
	/// </summary>
	protected IEnumerator LoadQuiz(float minDelay)
	{
		_numberOfQuestions = -1;
		JsonError error = null;
		Backend.ResetQuestionRepository();
		yield return Backend.RetrieveNumberOfQuestions(delegate(int questions)
		{
			_numberOfQuestions = questions;
		}, delegate(JsonError e)
		{
			error = e;
		}).BeginCoroutine();
		OnShowFinished_Impl();
		if (error == null)
		{
			// A count of zero is reported as an error even though the request succeeded.
			if (_numberOfQuestions > 0)
			{
				ShowCountdown(false);
				MonoBehaviourSingleton<AutoFade>.Instance.FadeIn().BeginCoroutine();
				Countdown(minDelay).BeginCoroutine();
				while (!_countdownStopped)
				{
					yield return 0;
				}
				ShowPlayMessage(true);
				yield return new WaitForSeconds(0.5f);
				if (OnQuizLoaded != null)
				{
					Dictionary<string, string> parameters = new Dictionary<string, string>();
					parameters.Add("userid", MonoBehaviourSingleton<Analytics>.Instance.LocalStorage.GetUserId());
					parameters.Add("num_partidas", MonoBehaviourSingleton<Analytics>.Instance.CurrentGames.ToString());
					parameters.Add("current_points", MonoBehaviourSingleton<Analytics>.Instance.CurrentPoints.ToString());
					MonoBehaviourSingleton<Analytics>.Instance.SendEvent("game_start", parameters);
					OnQuizLoaded(Backend, _numberOfQuestions);
				}
			}
			else if (OnQuizError != null)
			{
				OnQuizError(new JsonError(JsonStatus.UnknownError, "The quiz retrieved from the repository didn't have any questions."));
			}
		}
		else if (OnQuizError != null)
		{
			MonoBehaviourSingleton<AutoFade>.Instance.FadeIn().BeginCoroutine();
			OnQuizError(error);
		}
	}

	/// <summary>
	/// Runs one tick per whole second below time, so time 3 runs ticks at t = 0, 1 and 2. Each tick
	/// slides the strip 96 units left, starting after 0.5 s and taking 0.5 s. After 0.8 s it snaps
	/// the colours so only selectedNumber has the to colours. selectedNumber starts at Length-2 and
	/// drops by one per tick, so 5 entries highlight indices 3, 2 and 1.
	/// </summary>
	protected IEnumerator Countdown(float time)
	{
		_countdownStopped = false;
		int selectedNumber = CountdownNumbersBackgrounds.Length - 2;
		for (float t = 0f; t < time; t += 1f)
		{
			CountdownNumbers.from = CountdownNumbers.transform.localPosition;
			CountdownNumbers.to = CountdownNumbers.from + Vector3.left * 96f;
			CountdownNumbers.delay = 0.5f;
			CountdownNumbers.duration = 0.5f;
			CountdownNumbers.ResetToBeginning();
			CountdownNumbers.Play(true);
			int i = 0;
			// Stops at the shorter of the two arrays, so arrays of different lengths never index
			// past either one.
			while (i < CountdownNumbersBackgrounds.Length && i < CountdownNumbersLabels.Length)
			{
				TweenColor background = CountdownNumbersBackgrounds[i];
				TweenColor label = CountdownNumbersLabels[i];
				background.from = background.value;
				if (i == selectedNumber)
				{
					background.to = m_BackgroundToColor;
				}
				else
				{
					background.to = m_BackgroundFromColor;
				}
				background.delay = 0.8f;
				background.duration = 0f;
				background.ResetToBeginning();
				background.Play(true);
				label.from = label.value;
				if (i == selectedNumber)
				{
					label.to = m_LabelToColor;
				}
				else
				{
					label.to = m_LabelFromColor;
				}
				label.delay = 0.8f;
				label.duration = 0f;
				label.ResetToBeginning();
				label.Play(true);
				i++;
			}
			audio.clip = CountdownSound;
			audio.Play();
			yield return new WaitForSeconds(1f);
			selectedNumber--;
		}
		audio.clip = CountdownFinishedSound;
		audio.Play();
		// If the count is still unknown, the message falls back to the loading text.
		if (_numberOfQuestions < 0)
		{
			ShowLoadingMessage(false);
		}
		_countdownStopped = true;
	}

	/// <summary>
	/// Plays the message tween forward, or jumps to its end value when immediate, then activates
	/// the number strip or its parent.
	/// </summary>
	protected void ShowCountdown(bool immediate)
	{
		if (immediate)
		{
			PlayMessage.value = PlayMessage.to;
		}
		else
		{
			PlayMessage.Play(true);
		}
		if (CountdownNumbers.transform.parent != null)
		{
			CountdownNumbers.transform.parent.gameObject.SetActive(true);
		}
		else
		{
			CountdownNumbers.gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// Sets the loading text and the from colour, runs the message tween backward (or jumps to its
	/// start value when immediate) and hides the number strip; ShowPlayMessage does the same with
	/// the play text and the to colour.
	/// </summary>
	protected void ShowLoadingMessage(bool immediate)
	{
		PlayMessage.GetComponentInChildren<UILabel>(true).text = Localization.Get(LoadingLocalizationKey);
		PlayMessage.GetComponentInChildren<UISprite>(true).color = m_PlayMessageFromColor;
		if (immediate)
		{
			PlayMessage.value = PlayMessage.from;
		}
		else
		{
			PlayMessage.Play(false);
		}
		if (CountdownNumbers.transform.parent != null)
		{
			CountdownNumbers.transform.parent.gameObject.SetActive(false);
		}
		else
		{
			CountdownNumbers.gameObject.SetActive(false);
		}
	}

	protected void ShowPlayMessage(bool immediate)
	{
		PlayMessage.GetComponentInChildren<UILabel>(true).text = Localization.Get(PlayLocalizationKey);
		PlayMessage.GetComponentInChildren<UISprite>(true).color = m_PlayMessageToColor;
		if (immediate)
		{
			PlayMessage.value = PlayMessage.from;
		}
		else
		{
			PlayMessage.Play(false);
		}
		if (CountdownNumbers.transform.parent != null)
		{
			CountdownNumbers.transform.parent.gameObject.SetActive(false);
		}
		else
		{
			CountdownNumbers.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Hides the number strip, waits one frame, then runs the base hide.
	/// </summary>
	protected IEnumerator StartHiding(float time)
	{
		if (CountdownNumbers.transform.parent != null)
		{
			CountdownNumbers.transform.parent.gameObject.SetActive(false);
		}
		else
		{
			CountdownNumbers.gameObject.SetActive(false);
		}
		yield return null;
		Hide_Impl(time);
	}
}
