/*
 * Shows the outcome of a finished score prediction: crests, final score, a bet message, how many
 * of the three guesses were right, and a points breakdown. Setting ScorePredictionResult fills the
 * static labels and keeps the team records. On the first show, OnShowFinished wires the buttons
 * and starts CalculateScore, which fills the points labels either animated or at once. Sharing
 * goes through the Facebook dialog. A completed dialog records the post on the backend, and a
 * failed post can be retried from the error panel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using BRANOLIO.Extensions.UnityEngine;
using UnityEngine;

public class UIScorePredictionResultPanel : UISlidingPanel
{
	public delegate void OnBetProviderClickedDelegate();
	public event OnBetProviderClickedDelegate OnBetProviderClicked;

	public delegate void OnErrorDelegate(JsonError error);
	public event OnErrorDelegate OnError;

	public QuizGUI QuizManager { get; set; }
	public QuizlyBackend Backend { get; set; }
	/// <summary>
	/// When true, CalculateScore animates the points labels one after another; when false, it sets
	/// them at once.
	/// </summary>
	public bool MountScene { get; set; }

	public string GuessedPredictionsLocalizationKey;
	public string MatchNumberLocalizationKey;

	public string MoneyWonLocalizationKey;
	public string MoneyLostLocalizationKey;

	public Collider BetProviderButton;

	public UILabel MatchNumberLabel;

	public UISprite Team1Crest;
	public UILabel Team1Score;
	public UISprite Team2Crest;
	public UILabel Team2Score;

	public TweenNumericLabel LocalLabel;
	public TweenNumericLabel VisitingLabel;
	public TweenNumericLabel WinnerLabel;
	public TweenNumericLabel BonusLabel;
	public TweenNumericLabel TotalLabel;
	public UILabel GuessedPredictionsLabel;

	public UILabel BetMessageLabel;

	public UIButton OkButton;
	public UIButton FacebookButton;

	public SkinManager m_SkinManager;

	public float m_CrestSize;
	public string FBTitleLocalizationKey;
	public string FBDescriptionLocalizationKey;

	protected ScorePredictionResult _scorePredictionResult;
	/// <summary>
	/// Team records from the last result whose teams were both found. FacebookShare reads their
	/// names.
	/// </summary>
	protected TeamDBO _team1;
	protected TeamDBO _team2;
	
	/// <summary>
	/// Fills the static parts of the panel when both teams are found. The points labels are left
	/// for CalculateScore. If a team is missing, the panel is blanked and the points are zeroed.
	/// </summary>
	public ScorePredictionResult ScorePredictionResult
	{
		get
		{
			return _scorePredictionResult;
		}
		set
		{
			 _scorePredictionResult = value;
			if (value != null)
            {
				_team1 = m_SkinManager.m_DAO.GetById (value.LocalTeam);
				_team2 = m_SkinManager.m_DAO.GetById (value.VisitingTeam);
				if (_team1 != null && _team2 != null) 
				{
					if (MatchNumberLabel != null)
					{
						MatchNumberLabel.text = Localization.Get(MatchNumberLocalizationKey) + " " + value.MatchNumber;
					}
					if (Team1Crest != null)
					{
						m_SkinManager.SetSpriteOriginalProportions(Team1Crest, _team1.Id, m_CrestSize);
                    }
					if (Team2Crest != null)
					{
						m_SkinManager.SetSpriteOriginalProportions(Team2Crest, _team2.Id, m_CrestSize);
					}
					// The won or lost text gets the bet amount, local score, visiting score and
					// won amount as format arguments 0 to 3.
					if (value.WinnerGuessed)
                    {
						BetMessageLabel.text = string.Format(Localization.Get(MoneyWonLocalizationKey), value.BetAmount, value.LocalScore, value.VisitingScore, value.WonAmount);
					}
					else
                    {
						BetMessageLabel.text = string.Format(Localization.Get(MoneyLostLocalizationKey), value.BetAmount, value.LocalScore, value.VisitingScore, value.WonAmount);
					}
					// Counts the right guesses from 0 to 3. For example, a correct local score and
					// a correct winner with a wrong visiting score gives 1 + 0 + 1 = 2.
					GuessedPredictionsLabel.text = string.Format(Localization.Get(GuessedPredictionsLocalizationKey), ((value.LocalScoreGuessed)?1:0) + ((value.VisitingScoreGuessed)?1:0) + ((value.WinnerGuessed)?1:0));
                    // Negative scores show as 0, so -1 is displayed as "0".
                    Team1Score.text = Mathf.Max(0, value.LocalScore).ToString();
                    Team2Score.text = Mathf.Max(0, value.VisitingScore).ToString();
				}
				else
				{
					if (MatchNumberLabel != null)
					{
						MatchNumberLabel.text = string.Empty;
					}
					if (Team1Crest != null)
					{
						Team1Crest.spriteName = string.Empty;
					}
					if (Team2Crest != null)
					{
						Team2Crest.spriteName = string.Empty;
					}
					BetMessageLabel.text = string.Empty;
					GuessedPredictionsLabel.text = string.Empty;
					Team1Score.text = string.Empty;
					Team2Score.text = string.Empty;
					LocalLabel.CurrentValue = 0;
					VisitingLabel.CurrentValue = 0;
					WinnerLabel.CurrentValue = 0;
					BonusLabel.CurrentValue = 0;
					TotalLabel.CurrentValue = 0;
				}
			}
			else
            {
				// A null result clears the same fields as a missing team, except the match number
				// label, which keeps its text.
				if (Team1Crest != null)
				{
					Team1Crest.spriteName = string.Empty;
				}
				if (Team2Crest != null)
				{
					Team2Crest.spriteName = string.Empty;
				}
				BetMessageLabel.text = string.Empty;
				GuessedPredictionsLabel.text = string.Empty;
				Team1Score.text = string.Empty;
				Team2Score.text = string.Empty;
				LocalLabel.CurrentValue = 0;
				VisitingLabel.CurrentValue = 0;
				WinnerLabel.CurrentValue = 0;
				BonusLabel.CurrentValue = 0;
				TotalLabel.CurrentValue = 0;
			}
		}
	}
	
	/// <summary>
	/// Detaches the two click handlers added in OnShowFinished before sliding out.
	/// </summary>
	public override void Hide (float time)
	{
		UIEventListener.Get (BetProviderButton.gameObject).onClick -= OnClick;
		UIEventListener.Get (FacebookButton.gameObject).onClick -= OnClick;

		Hide_Impl (time);
    }

	protected override void OnShowFinished ()
	{
		Dictionary<string, string> newParameters = new Dictionary<string, string> ();
		newParameters.Add ("userid", Analytics.Instance.LocalStorage.GetUserId ());
		newParameters.Add ("num_partidas", Analytics.Instance.CurrentGames.ToString ());
		newParameters.Add ("current_points", Analytics.Instance.CurrentPoints.ToString ());
		
		Analytics.Instance.SendEvent ("pollResults_start", newParameters, false);
		// The share button is enabled again on every show, since a successful post disables it.
		FacebookButton.isEnabled = true;
		// Handlers are wired and the score run is started only on the first show, so a panel that
		// was already visible does not animate twice. ScorePredictionResult must be set by then,
		// because CalculateScore reads it.
		if (!_wasAlreadyVisible) {
			UIEventListener.Get (BetProviderButton.gameObject).onClick += OnClick;
			UIEventListener.Get (FacebookButton.gameObject).onClick += OnClick;

			CalculateScore().BeginCoroutine();
		}
		OnShowFinished_Impl ();
	}

	/// <summary>
	/// Fills the four point categories and their total. In animated mode each category tweens from
	/// 0 over 1 s, while the total tweens from the running sum to the sum plus that category. Each
	/// step then waits 1.5 s, so the run takes 6 s.
	/// </summary>
	protected virtual IEnumerator CalculateScore()
	{
		if (MountScene) {
			float delay = 0.5f;
			float duration = 1f;

			LocalLabel.CurrentValue = 0;
			VisitingLabel.CurrentValue = 0;
			WinnerLabel.CurrentValue = 0;
			BonusLabel.CurrentValue = 0;
			TotalLabel.CurrentValue = 0;
			// Running sum used as each total tween's start point. With local 10 and visiting 5,
			// the total first goes from 0 to 10, then from 10 to 15.
			float total = 0;
			
			// ResetToBeginning comes before the new From and To, so each tween restarts from its
			// start value.
			LocalLabel.ResetToBeginning ();
			LocalLabel.From = 0f;
			LocalLabel.To = _scorePredictionResult.LocalScorePoints;
			LocalLabel.delay = 0f;
			LocalLabel.duration = duration;
			LocalLabel.Play (true);
			
			TotalLabel.ResetToBeginning ();
			TotalLabel.From = total;
			TotalLabel.To = total + _scorePredictionResult.LocalScorePoints;
			TotalLabel.delay = LocalLabel.delay;
			TotalLabel.duration = LocalLabel.duration;
			TotalLabel.Play (true);
			
			total += _scorePredictionResult.LocalScorePoints;
			
			// Waiting for delay plus duration lets the current tweens finish before the next
			// category begins.
			yield return new WaitForSeconds (delay + duration);
			
			VisitingLabel.ResetToBeginning ();
			VisitingLabel.From = 0f;
			VisitingLabel.To = _scorePredictionResult.VisitingScorePoints;
			VisitingLabel.delay = 0f;
			VisitingLabel.duration = duration;
			VisitingLabel.Play (true);
			
			TotalLabel.ResetToBeginning ();
			TotalLabel.From = total;
			TotalLabel.To = total + _scorePredictionResult.VisitingScorePoints;
			TotalLabel.delay = VisitingLabel.delay;
			TotalLabel.duration = VisitingLabel.duration;
			TotalLabel.Play (true);
			
			total += _scorePredictionResult.VisitingScorePoints;
			
			yield return new WaitForSeconds (delay + duration);
			
			WinnerLabel.ResetToBeginning ();
			WinnerLabel.From = 0f;
			WinnerLabel.To = _scorePredictionResult.WinnerGuessedPoints;
			WinnerLabel.delay = 0f;
			WinnerLabel.duration = duration;
			WinnerLabel.Play (true);
			
			TotalLabel.ResetToBeginning ();
			TotalLabel.From = total;
			TotalLabel.To = total + _scorePredictionResult.WinnerGuessedPoints;
			TotalLabel.delay = WinnerLabel.delay;
			TotalLabel.duration = WinnerLabel.duration;
			TotalLabel.Play (true);
			
			total += _scorePredictionResult.WinnerGuessedPoints;
			
			yield return new WaitForSeconds (delay + duration);
			
			BonusLabel.ResetToBeginning ();
			BonusLabel.From = 0f;
			BonusLabel.To = _scorePredictionResult.BonusPoints;
			BonusLabel.delay = 0f;
			BonusLabel.duration = duration;
			BonusLabel.Play (true);
			
			TotalLabel.ResetToBeginning ();
			TotalLabel.From = total;
			TotalLabel.To = total + _scorePredictionResult.BonusPoints;
			TotalLabel.delay = BonusLabel.delay;
			TotalLabel.duration = BonusLabel.duration;
			TotalLabel.Play (true);
			
			total += _scorePredictionResult.BonusPoints;
			
			yield return new WaitForSeconds (delay + duration);
		} else {
			// The immediate path sums the four values into the total directly. With 10, 5, 3 and 2
			// the total shows 20.
			LocalLabel.CurrentValue = _scorePredictionResult.LocalScorePoints;
			VisitingLabel.CurrentValue = _scorePredictionResult.VisitingScorePoints;
			WinnerLabel.CurrentValue = _scorePredictionResult.WinnerGuessedPoints;
			BonusLabel.CurrentValue = _scorePredictionResult.BonusPoints;
			TotalLabel.CurrentValue = LocalLabel.CurrentValue + VisitingLabel.CurrentValue + WinnerLabel.CurrentValue+ BonusLabel.CurrentValue;
			// Disabling the tween components stops them from updating over the values just set.
			LocalLabel.enabled = false;
			VisitingLabel.enabled = false;
			WinnerLabel.enabled = false;
			BonusLabel.enabled = false;
			TotalLabel.enabled = false;
		}

	}

	/// <summary>
	/// With a connected account, asks for publish permissions, sends an analytics event with the
	/// points breakdown, and opens the stream.publish dialog with a title, a description, a link
	/// and a picture. Without one, opens the login popup.
	/// </summary>
	protected virtual void FacebookShare()
	{
		if (QuizManager.HasFacebook) {
			MonoBehaviourSingleton<FacebookConnectionManager>.Instance.ReauthorizeWithPublishPermissions (new string[] { "publish_actions", "publish_stream" }, FacebookConnectionManager.DefaultAudience.Friends);
			Dictionary<string, string> newParameters = new Dictionary<string, string> ();
			newParameters.Add ("userid", Analytics.Instance.LocalStorage.GetUserId ());
			newParameters.Add ("num_partidas", Analytics.Instance.CurrentGames.ToString ());
			newParameters.Add ("current_points", Analytics.Instance.CurrentPoints.ToString ());
			newParameters.Add ("local_team_points", ScorePredictionResult.LocalScorePoints.ToString ());
			newParameters.Add ("visiting_team_points", ScorePredictionResult.VisitingScorePoints.ToString ());
			newParameters.Add ("1x2_points", ScorePredictionResult.WinnerGuessedPoints.ToString ());
			newParameters.Add ("award_bonus_match_points", ScorePredictionResult.BonusPoints.ToString ());
			
			Analytics.Instance.SendEvent ("mypoints_clickfb", newParameters, false);

			// The description format receives the total shown on screen, then the local team name,
			// then the visiting team name, taken from the team records of the last non-null
			// result; a team not in the database gives an empty name.
			string description = string.Format (Localization.Get (FBDescriptionLocalizationKey), TotalLabel.CurrentValue, _team1 != null ? _team1.Name : string.Empty, _team2 != null ? _team2.Name : string.Empty);
			string title = Localization.Get (FBTitleLocalizationKey);

			Debug.Log(title + " --> " + description);
			Dictionary<string,string> parameters = new Dictionary<string, string>();
			parameters.Add("link", "http://sportquiz.example/");
			parameters.Add("name", title);
			parameters.Add("picture", "http://s3.amazonaws.com/sportquiz/img/LogoSportQuiz.png");
			parameters.Add("caption", "SportQuiz");
			parameters.Add("description", description);
			FacebookConnectionManager manager = MonoBehaviourSingleton<FacebookConnectionManager>.Instance;
			// These handlers are added on every share and removed by whichever dialog callback
			// fires.
			manager.OnDialogCompleted += OnDialogCompleted;
			manager.OnDialogError += OnDialogError;
			manager.ShowDialog ("stream.publish", parameters);
		} else {
			QuizManager.GoToPopUpFBLogin ();
		}
	}
	
	/// <summary>
	/// The Facebook branch checks the button component's enabled flag rather than isEnabled.
	/// </summary>
	protected virtual void OnClick(GameObject button)
	{
		if (BetProviderButton.gameObject == button) {
			if (BetProviderButton.enabled && OnBetProviderClicked != null) {
				OnBetProviderClicked();
			}
		} else if (FacebookButton.gameObject == button) {
			if (FacebookButton.enabled) {
				FacebookShare();
			}
		}
	}
	
	
	/// <summary>
	/// Detaches both dialog handlers, then records the share on the backend.
	/// </summary>
	protected virtual void OnDialogCompleted(string url)
	{
		FacebookConnectionManager manager = MonoBehaviourSingleton<FacebookConnectionManager>.Instance;
		manager.OnDialogCompleted -= OnDialogCompleted;
		manager.OnDialogError -= OnDialogError;
		
		// postFacebook is declared before it is assigned so the retry path inside it can call it
		// again.
		Action postFacebook = null;
		postFacebook = new Action(delegate() {
			Backend.SetPost(PostReason.ShareScorePredictionResultInFacebook, 
			                new QuizlyBackend.OnSettedPost(delegate() {
				// After a successful post, the share button stays disabled until the panel is
				// shown again.
				FacebookButton.isEnabled = false;
				Debug.Log("SE HA POSTEADO EL RECORD EN FACEBOOK");
			}),
			                new QuizlyBackend.OnSettedPostError(delegate(JsonError error) {
				// On error, the error panel offers automatic login and a retry. The retry fades
				// back to this panel and posts again once the transition ends.
				QuizManager.LoadErrorPanel(error, new Action(QuizManager.LoginAutomatically), 
				                           new Action(delegate() {
					MonoBehaviourSingleton<AutoFade>.Instance.Fade(
						QuizManager.ShowPanel (QuizManager.ScorePredictionResultPanel, 
						                       QuizManager.PanelTransitionTime, delegate() {
							postFacebook();
						})).BeginCoroutine();
				}));
			})).BeginCoroutine();
		});
		
		bool refresh = true;
		if (refresh) {
			postFacebook();
		}
	}
	
	/// <summary>
	/// Only detaches both dialog handlers; the dialog error is not raised through OnError.
	/// </summary>
	protected virtual void OnDialogError(JsonError error)
	{
		FacebookConnectionManager manager = MonoBehaviourSingleton<FacebookConnectionManager>.Instance;
		manager.OnDialogCompleted -= OnDialogCompleted;
		manager.OnDialogError -= OnDialogError;
	}
}
