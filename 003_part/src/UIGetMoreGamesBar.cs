/*
 * Shows how many games the player has and counts down to the next free one.
 * UpdateAvailableGamesInformation is the backend callback: it stores the count, the timers and the
 * double-games status, and sets the cap. Each frame, Update redraws the bar from those fields.
 * Once the countdown has run out and the count is below the cap, Update starts
 * GetAvailableGamesInformation to fetch new values, and a flag keeps those fetches from
 * overlapping.
 */
using BRANOLIO.Extensions.UnityEngine;
using System;
using System.Collections;
using UnityEngine;

public class UIGetMoreGamesBar : UISlidingPanel
{
	public QuizlyBackend Backend;
	public UILabel NumberOfGamesLabel;
	public UILabel RemainingTimeLabel;
	public UILabel m_PopUpGamesLabel;
	public GameObject Free_Next_Game_Text;
	public GameObject Buy_Game_Text;
	public QuizGUI QuizManager;
	public DateTime m_TimeforRequest;
	public GameObject m_CurrencyIcon;

	public GameObject NormalSprite;
	public GameObject WeekSprite;
	public GameObject Seasonsprite;
	public GameObject Watch;
	public GameObject m_WatchWrapper;

	public bool m_AlreadySetWatch;
	public float m_WatchExtraDistance;

	public Vector3 m_InitialPos;
	public Vector3 m_PurchasePos;


	/// <summary>
	/// The cap is 5 when double games are disabled and 10 otherwise, reset on each update. When
	/// m_ActualGames equals it, Update stops both the countdown and the requests.
	/// </summary>
	public int m_MaxGames;
	public int m_ActualGames = 0;

	public int GetActualGames()
	{
		return this.m_ActualGames;
	}

	public int GetMaxGames()
	{
		return this.m_MaxGames;
	}

	public DoubleGamesStatus m_DoubleGameStatus;

	/// <summary>
	/// Update may start the coroutine on every frame after the countdown ends, so this flag stays
	/// set until a run finishes.
	/// </summary>
	protected bool _retrievingAvailableGames = false;
	protected DateTime _nextGameTime;
	protected DateTime _nextRequestTime;

	public virtual void UpdateAvailableGamesInformation(int availableGames, int timeToNextGame, DoubleGamesStatus doubleGamesStatus, long doubleGamesDuration, bool refillTransactionInProgress, bool dobuleGamesTransactionInProgress)
	{
		m_AlreadySetWatch = false;
		m_DoubleGameStatus = doubleGamesStatus;

		m_ActualGames = availableGames;

		// A negative count hides the label, but Update still rewrites its text every frame.
		if (availableGames >= 0)
		{
			this.NumberOfGamesLabel.gameObject.SetActive(true);
			this.NumberOfGamesLabel.text = availableGames.ToString();
		}
		else
			this.NumberOfGamesLabel.gameObject.SetActive(false);

		DateTime now = DateTime.Now;
		this._nextGameTime = now.AddSeconds(timeToNextGame);
		// The next request waits for whichever positive timer is sooner, or one minute if neither
		// is positive. For example, 300 and 120 give now plus 120 seconds.
		if (timeToNextGame <= 0 && doubleGamesDuration <= 0)
			this._nextRequestTime = now.AddMinutes(1);
		else if (timeToNextGame <= 0)
			this._nextRequestTime = now.AddSeconds(doubleGamesDuration);
		else if (doubleGamesDuration <= 0)
			this._nextRequestTime = now.AddSeconds(timeToNextGame);
		else
			this._nextRequestTime = now.AddSeconds(Math.Min(timeToNextGame, doubleGamesDuration));

		Debug.LogError("-----------");
		Debug.Log("DoubleGamesStatus: " + doubleGamesStatus.ToString());
		NormalSprite.SetActive(doubleGamesStatus == DoubleGamesStatus.Disabled);
		WeekSprite.SetActive(doubleGamesStatus == DoubleGamesStatus.EnabledOneWeek);
		Seasonsprite.SetActive(doubleGamesStatus == DoubleGamesStatus.EnabledOneSeason);

		m_MaxGames = 10;
		if (doubleGamesStatus == DoubleGamesStatus.Disabled)
		{
			m_MaxGames = 5;
		}

		MonoBehaviourSingleton<AutoFade>.Instance.FadeIn().BeginCoroutine();
	}

	public virtual IEnumerator GetAvailableGamesInformation()
	{
		if (!this._retrievingAvailableGames)
		{
			this._retrievingAvailableGames = true;
			JsonError failed = null;
			// Both requests share one error slot, so failed keeps the error of whichever request
			// last reported one.
			yield return Backend.GetAvailableGamesInformation(UpdateAvailableGamesInformation, error => { failed = error; }).BeginCoroutine();

			// We retrieve information twice so the backend is sure it's ok with the current number of available games
			yield return Backend.GetAvailableGamesInformation(UpdateAvailableGamesInformation, error => { failed = error; }).BeginCoroutine();
			// A failed request is logged, and the next one waits the minute the bar waits when no
			// timer runs, instead of following at once.
			if (failed != null)
			{
				Debug.LogError("Error: " + failed.Error);
				yield return new WaitForSeconds(60);
			}
			this._retrievingAvailableGames = false;
		}
	}

	#region Overrides
	protected override void Awake()
	{
		base.Awake();
		// _nextGameTime stays at DateTime.MinValue, so the first Update sees an elapsed countdown
		// and fetches unless the two counts are equal.
		this._nextRequestTime = DateTime.Now;
	}

	protected virtual void Update()
	{
		DateTime now = DateTime.Now;
		TimeSpan delta = this._nextGameTime - now;
		TimeSpan requestDelta = this._nextRequestTime - now;

		if (delta.TotalSeconds <= 0 && m_MaxGames != m_ActualGames)
			GetAvailableGamesInformation().BeginCoroutine();

	
		NumberOfGamesLabel.text = m_ActualGames.ToString();
	


		if (delta.TotalSeconds > 0 && m_MaxGames != m_ActualGames)
		{
			// Hours appear only when at least one remains: 3725 seconds shows 1:02:05, and 125
			// seconds shows 02:05.
			this.RemainingTimeLabel.text = string.Format(delta.TotalHours >= 1 ? "{0}:{1:D2}:{2:D2}" : "{1:D2}:{2:D2}", (int)delta.TotalHours, delta.Minutes, delta.Seconds);
			this.RemainingTimeLabel.gameObject.SetActive(true);
			this.Watch.SetActive(true);
			this.Free_Next_Game_Text.SetActive(true);
			this.Buy_Game_Text.SetActive(false);
			this.QuizManager.m_CanReloadMainPanel = true;
		}
		else
		{
	
			// The activeInHierarchy check makes this swap happen once, not on every frame.
			if (m_MaxGames == m_ActualGames && this.RemainingTimeLabel.gameObject.activeInHierarchy)
			{
				this.RemainingTimeLabel.gameObject.SetActive(false);
				this.Watch.SetActive(false);
				this.Free_Next_Game_Text.SetActive(false);
				this.Buy_Game_Text.SetActive(true);
			}
		}

		if (this.QuizManager.m_CanReloadMainPanel && delta.TotalSeconds <= 0)
		{
			
			this.QuizManager.m_CanReloadMainPanel = false;
			// With m_MaxGames at 5, this holds when m_ActualGames is 4 or more.
			if (m_MaxGames - 1 - m_ActualGames <= 0)
			{
				this.RemainingTimeLabel.gameObject.SetActive(false);
				this.Watch.SetActive(false);
				this.Free_Next_Game_Text.SetActive(false);
				this.Buy_Game_Text.SetActive(true);	
			}
		}

		if (!m_AlreadySetWatch)
		{
			if (Free_Next_Game_Text.activeInHierarchy)
			{
				UILabel l_Text = Free_Next_Game_Text.GetComponentInChildren<UILabel>();

				Vector3 l_Vect = l_Text.transform.localPosition;
				
				// The watch goes right of the label by its width plus the extra gap: x 10, width
				// 120 and gap 8 give 138.
				l_Vect.x += l_Text.width + m_WatchExtraDistance;

				Debug.LogError("l_Vect: " + l_Vect);
				Watch.transform.localPosition = l_Vect;

				m_AlreadySetWatch = true;
			}
		}
	}
	#endregion
}
