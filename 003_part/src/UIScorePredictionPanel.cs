/*
 * Shows one match for a score prediction and sends the user's guess to the backend. Setting
 * MatchInformation fills the labels, crests, odds and score controls. The panel hooks its click
 * handler to the seven buttons when it first finishes showing and unhooks it in Hide. OnClick
 * changes each team's goals within 0..MaxScore and routes OK, Cancel and bet-provider clicks to
 * analytics and the public events. SendPrediction fades out before posting, then reports the
 * backend's reply through OnPredictionSent or OnPredictionError.
 */
using System;
using BRANOLIO.Extensions.UnityEngine;
using UnityEngine;

public class UIScorePredictionPanel : UISlidingPanel
{
	public delegate void OnBetProviderClickedDelegate();
	public delegate void OnPredictionSentDelegate();
	public delegate void OnPredictionCancelledDelegate();
	public delegate void OnPredictionErrorDelegate(JsonError error);

	public QuizlyBackend Backend;
	public SkinManager m_SkinManager;

	public string MatchNumberLocalizationKey;

	public Collider BetProviderButton;

	public UILabel MatchNumberLabel;
	public UILabel MatchDateLabel;

	public UILabel Team1;
	public UISprite Team1Crest;
	public UIDragScore Team1Score;
	public UIButton Team1IncreaseScoreButton;
	public UIButton Team1DecreaseScoreButton;
	/// <summary>
	/// Upper limit for each team's goals when raised with the increase buttons; the decrease
	/// buttons stop at 0.
	/// </summary>
	public int MaxScore = 6;
	public UILabel Team2;
	public UISprite Team2Crest;
	public UIDragScore Team2Score;
	public UIButton Team2IncreaseScoreButton;
	public UIButton Team2DecreaseScoreButton;

	public UILabel OddsDraw;
	public UILabel OddsTeam1;
	public UILabel OddsTeam2;

	public UIButton OkButton;
	public UIButton CancelButton;

	public QuizGUI m_QuizManager;

	public event OnBetProviderClickedDelegate OnBetProviderClicked;
	public event OnPredictionSentDelegate OnPredictionSent;
	public event OnPredictionCancelledDelegate OnPredictionCancelled;
	public event OnPredictionErrorDelegate OnPredictionError;

	public float m_CrestSize;

	protected MatchInformation _matchInformation;
	/// <summary>
	/// The setter resolves both team ids through the skin manager's data access. Only when both
	/// teams exist does it fill the panel; otherwise, and on null, it blanks every label and crest
	/// and sets both scores to 0.
	/// </summary>
	public MatchInformation MatchInformation
	{
		get
		{
			return _matchInformation;
		}
		set
		{
			_matchInformation = value;
			if (value != null) {
				TeamDBO team1 = m_SkinManager.m_DAO.GetById (value.LocalTeam);
				TeamDBO team2 = m_SkinManager.m_DAO.GetById (value.VisitingTeam);
				if (team1 != null && team2 != null) {
					if (MatchNumberLabel != null) {
						// Joins the localized prefix, a space and the match number, so match 12
						// shows as the prefix text followed by " 12".
						MatchNumberLabel.text = Localization.Get (MatchNumberLocalizationKey) + " " + value.MatchNumber;
					}
					if (MatchDateLabel != null) {
						MatchDateLabel.text = value.DateString;
					}
					if (Team1 != null) {
						Team1.text = team1.Name;
					}
					if (Team2 != null) {
						Team2.text = team2.Name;
					}
					m_SkinManager.SetSpriteOriginalProportions (Team1Crest, team1.Id, m_CrestSize);
					m_SkinManager.SetSpriteOriginalProportions (Team2Crest, team2.Id, m_CrestSize);
					// The odds and score controls are used without null checks, so they must be
					// assigned in the scene. Odds are shown with two decimals, so 2.5 shows as
					// "2.50".
					OddsDraw.text = string.Format ("{0:0.00}", value.OddsDraw);
					OddsTeam1.text = string.Format ("{0:0.00}", value.OddsLocalTeam);
					OddsTeam2.text = string.Format ("{0:0.00}", value.OddsVisitingTeam);
					// Starts the score controls at the match's current scores. OnClick then edits
					// these values and SendPrediction reads them.
					Team1Score.Goals = value.LocalScore;
					Team2Score.Goals = value.VisitingScore;
				} else {
					if (MatchNumberLabel != null) {
						MatchNumberLabel.text = string.Empty;
					}
					if (MatchDateLabel != null) {
						MatchDateLabel.text = string.Empty;
					}
					if (Team1 != null) {
						Team1.text = string.Empty;
					}
					if (Team2 != null) {
						Team2.text = string.Empty;
					}
					if (Team1Crest != null) {
						Team1Crest.spriteName = string.Empty;
					}
					if (Team2Crest != null) {
						Team2Crest.spriteName = string.Empty;
					}
					OddsDraw.text = string.Empty;
					OddsTeam1.text = string.Empty;
					OddsTeam2.text = string.Empty;
					Team1Score.Goals = 0;
					Team2Score.Goals = 0;
				}
			} else {
				if (MatchNumberLabel != null) {
					MatchNumberLabel.text = string.Empty;
				}
				if (MatchDateLabel != null) {
					MatchDateLabel.text = string.Empty;
				}
				if (Team1 != null) {
					Team1.text = string.Empty;
				}
				if (Team2 != null) {
					Team2.text = string.Empty;
				}
				if (Team1Crest != null) {
					Team1Crest.spriteName = string.Empty;
				}
				if (Team2Crest != null) {
					Team2Crest.spriteName = string.Empty;
				}
				OddsDraw.text = string.Empty;
				OddsTeam1.text = string.Empty;
				OddsTeam2.text = string.Empty;
				Team1Score.Goals = 0;
				Team2Score.Goals = 0;
			}
		}
	}

	/// <summary>
	/// Detaches OnClick from every control before sliding out. This pairs with OnShowFinished, so a
	/// panel shown again later does not end up with two handlers.
	/// </summary>
	public override void Hide (float time)
	{
		UIEventListener.Get (Team1IncreaseScoreButton.gameObject).onClick -= OnClick;
		UIEventListener.Get (Team1DecreaseScoreButton.gameObject).onClick -= OnClick;
		UIEventListener.Get (Team2IncreaseScoreButton.gameObject).onClick -= OnClick;
		UIEventListener.Get (Team2DecreaseScoreButton.gameObject).onClick -= OnClick;
		UIEventListener.Get (OkButton.gameObject).onClick -= OnClick;
		UIEventListener.Get (CancelButton.gameObject).onClick -= OnClick;
		UIEventListener.Get (BetProviderButton.gameObject).onClick -= OnClick;
	
		Hide_Impl (time);
    }

	protected override void OnShowFinished ()
	{
		// Handlers are added only if the panel was not already visible, which keeps one
		// subscription per control.
		if (!_wasAlreadyVisible) {
			UIEventListener.Get (Team1IncreaseScoreButton.gameObject).onClick += OnClick;
			UIEventListener.Get (Team1DecreaseScoreButton.gameObject).onClick += OnClick;
			UIEventListener.Get (Team2IncreaseScoreButton.gameObject).onClick += OnClick;
			UIEventListener.Get (Team2DecreaseScoreButton.gameObject).onClick += OnClick;
			UIEventListener.Get (OkButton.gameObject).onClick += OnClick;
			UIEventListener.Get (CancelButton.gameObject).onClick += OnClick;
			UIEventListener.Get (BetProviderButton.gameObject).onClick += OnClick;
		}

		MonoBehaviourSingleton<Analytics>.Instance.SendEvent("Poll_Start", m_QuizManager.SetDefaultParameters(), false);
		OnShowFinished_Impl ();
	}
	
	/// <summary>
	/// Finds which control was clicked by comparing game objects. Each score button has one branch;
	/// OK, Cancel and bet provider act only while enabled.
	/// </summary>
	protected virtual void OnClick(GameObject button)
	{
		if (Team1IncreaseScoreButton.gameObject == button) {
			// The scroll event is sent on every click of a score button, even when the button is
			// disabled or the score is already at its limit.
			MonoBehaviourSingleton<Analytics>.Instance.SendEvent("Poll_Scroll", m_QuizManager.SetDefaultParameters(), false);
			// For example, with MaxScore 6, a team at 6 goals stays at 6 when increase is pressed.
			if (Team1IncreaseScoreButton.isEnabled && Team1Score.Goals < MaxScore) {
				Team1Score.Goals++;
			}
		} else if (Team1DecreaseScoreButton.gameObject == button) {
			MonoBehaviourSingleton<Analytics>.Instance.SendEvent("Poll_Scroll", m_QuizManager.SetDefaultParameters(), false);
			if (Team1DecreaseScoreButton.isEnabled && Team1Score.Goals > 0) {
				Team1Score.Goals--;
			}
		} else if (Team2IncreaseScoreButton.gameObject == button) {
			MonoBehaviourSingleton<Analytics>.Instance.SendEvent("Poll_Scroll", m_QuizManager.SetDefaultParameters(), false);
			if (Team2IncreaseScoreButton.isEnabled && Team2Score.Goals < MaxScore) {
				Team2Score.Goals++;
			}
		} else if (Team2DecreaseScoreButton.gameObject == button) {
			MonoBehaviourSingleton<Analytics>.Instance.SendEvent("Poll_Scroll", m_QuizManager.SetDefaultParameters(), false);
			if (Team2DecreaseScoreButton.isEnabled && Team2Score.Goals > 0) {
				Team2Score.Goals--;
			}
		} else if (OkButton.gameObject == button) {
			if (OkButton.isEnabled) {
				MonoBehaviourSingleton<Analytics>.Instance.SendEvent("Poll_Save", m_QuizManager.SetDefaultParameters(), false);
				SendPrediction ();
			}
		} else if (CancelButton.gameObject == button) {
			if (CancelButton.isEnabled) {
				MonoBehaviourSingleton<Analytics>.Instance.SendEvent("Poll_Back", m_QuizManager.SetDefaultParameters(), false);
				OnPredictionCancelled ();
			}
		} else if (BetProviderButton.gameObject == button) {
			// The bet-provider control is a Collider, so the check uses its enabled flag. Nothing
			// happens unless the event has a subscriber.
			if (BetProviderButton.enabled && OnBetProviderClicked != null) {
				MonoBehaviourSingleton<Analytics>.Instance.SendEvent("Poll_ClickBet", m_QuizManager.SetDefaultParameters(), false);
				OnBetProviderClicked ();
			}
		}
	}
	
	/// <summary>
	/// Fades the screen out first and only then posts. The goals are read when the fade callback
	/// runs. MatchInformation must be set, because its BetId is read.
	/// </summary>
	public virtual void SendPrediction()
	{
		MonoBehaviourSingleton<AutoFade>.Instance.FadeOut(new Action(delegate() {
			Debug.Log("SendScorePrediction");
			// The backend request is a coroutine started here. Its success callback raises
			// OnPredictionSent, and its error callback passes the JsonError to OnPredictionError.
			Backend.SendScorePrediction(
				new ScorePrediction(_matchInformation.BetId, Team1Score.Goals, Team2Score.Goals),
				new QuizlyBackend.OnScorePredictionSent(delegate(ScorePrediction p) {
					if (OnPredictionSent != null) {
						OnPredictionSent();
					}
				}),
				new QuizlyBackend.OnScorePredictionError(delegate(ScorePrediction p, JsonError error) {
					if (OnPredictionError != null) {
						OnPredictionError(error);
					}
				})).BeginCoroutine();
		})).BeginCoroutine();
	}
}
