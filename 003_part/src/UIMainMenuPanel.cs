/*
 * Main menu panel showing the next match card, a one-week calendar with daily points, the next
 * bonus and a ranking summary. The MatchInformation setter fills team names and crests through
 * SkinManager and chooses between the guest, prediction-sent and prediction-not-sent views.
 * SetCalendarInformation fills the calendar week, and InstantiateBonusPrefab places the bonus
 * widget under NextBonusRoot. Show starts a coroutine: on the first mount it brings in the title
 * bar and the get-more-games bar, then slides the four sections in one after another with sounds.
 * Later shows put the sections at their end positions at once. Clicking the calendar's current
 * date raises OnNewGameRequested.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using BRANOLIO.Extensions.UnityEngine;

/// <summary>
/// StartDisplayingPanel plays the slide sounds through this component's audio source, which this
/// attribute guarantees.
/// </summary>
[RequireComponent(typeof(AudioSource))]
public class UIMainMenuPanel : UISlidingPanel
{
    public delegate void OnNewGameRequestedDelegate();

    /// <summary>
    /// Raised by OnCalendarClicked when the clicked date equals CalendarWeek.Date.
    /// </summary>
    public event OnNewGameRequestedDelegate OnNewGameRequested;

    public String MatchNumberLocalizationString;
    public String NextBonusLocalizationString;
    public String PlayLocalizationString;
    public String TrainingLocalizationString;
    /// <summary>
    /// Localization key whose text is written on the calendar slot of the match day.
    /// </summary>
    public String MatchLocalizationString;
    /// <summary>
    /// Localization key of a format string, with {0} filled by each day's score.
    /// </summary>
    public String CalendarScoreString;
    public SkinManager m_SkinManager;
    public QuizGUI m_QuizManager;    
    
    public UITitleBar TitleBar;
    
    public UIGetMoreGamesBar GetMoreGamesBar;  
      
    public UITrophiesPopup TrophiesPopup;

    public TweenPosition CalendarWeekRoot;
    public UICalendarWeek CalendarWeek;

    public TweenPosition NextBonusRoot;
    public UILabel NextBonus;
    public UILabel NextBonusCopy;

    public TweenPosition RankingRoot;
    public UIRankingSummary Ranking;

    public TweenPosition ScorePredictionRoot;
    public Collider ScorePredictionButton;
    public GameObject ScoreDisabledGameObject;
    public UILabel MatchNumber;

    public UILabel MatchDate;

    public UILabel Team1;
    public UISprite Team1Crest;
    public UILabel Team1Score;
    public UILabel Team2;
    public UISprite Team2Crest;
    public UILabel Team2Score;

    public GameObject PredictionSent;
    public GameObject PredictionNotSent; 
    public GameObject m_GuestPrediction;
    
    public GameObject m_TeamWrapper;

    public AudioClip SlideSound1;
    public AudioClip SlideSound2;

    public GameObject m_BonusPrefabMain;

    /// <summary>
    /// The current bonus widget. Hide destroys it, and InstantiateBonusPrefab replaces it.
    /// </summary>
    public GameObject m_Go;

    public GameObject m_NotLoggedButton;

    /// <summary>
    /// True until the first animated show has run to its end. After that, StartDisplayingPanel
    /// takes its instant branch.
    /// </summary>
    public bool MountScreen = true;

    private int _available_games;
    /// <summary>
    /// Size passed to SkinManager.SetSpriteOriginalProportions for both crests.
    /// </summary>
    public float m_CrestSize;

    protected CalendarInformation _calendarInformation;
    protected RankingSummary _rankingSummary;
    protected MatchInformation _matchInformation;

    /// <summary>
    /// The setter also copies the value to Analytics.CurrentGames, so analytics events see the
    /// current game count.
    /// </summary>
    public int AvailableGames
    {
        get
        {
            return _available_games;
        }
        set
        {
            _available_games = value;
            MonoBehaviourSingleton<Analytics>.Instance.CurrentGames = value;
        }
    }
    
    /// <summary>
    /// The setter has three outcomes: null clears every match field, a match whose teams are both
    /// found fills the card, and a match with an unknown team clears only the team fields.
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

            if (value != null)
            {
                // A team id that the DAO cannot resolve makes the lookup null, which sends the
                // match to the blank-team branch.
                TeamDBO team1 = m_SkinManager.m_DAO.GetById(value.LocalTeam);
                TeamDBO team2 = m_SkinManager.m_DAO.GetById(value.VisitingTeam);

                // The key is built from the match number, so match 12 reads
                // "MainMenu.Calendar.Mundial.12".
                MatchNumber.text = Localization.Get("MainMenu.Calendar.Mundial." + value.MatchNumber);
                
                if (MatchDate != null) {
                    MatchDate.text = value.DateString;
                }

                if (team1 != null && team2 != null) {
                    if (Team1 != null) {
                        Team1.text = team1.Name;
                    }
                    if (Team2 != null) {
                        Team2.text = team2.Name;
                    }
                    m_SkinManager.SetSpriteOriginalProportions(Team1Crest, team1.Id, m_CrestSize);
                    m_SkinManager.SetSpriteOriginalProportions(Team2Crest, team2.Id, m_CrestSize);
                    // Guests get no prediction. The sent and not-sent views, the teams, the
                    // disabled overlay and the date are all hidden, only the guest view shows, and
                    // the score button's collider is disabled.
                    if (m_QuizManager.m_GuestUser) {
                        { 
                            PredictionNotSent.SetActive(false);
                            PredictionSent.SetActive(false);
                            m_TeamWrapper.SetActive(false);
                            m_GuestPrediction.SetActive(true);
                            ScorePredictionButton.enabled = false;
                            ScoreDisabledGameObject.SetActive(false);
                            MatchDate.gameObject.SetActive(false);
                        }
                    } else {
                        { 
                            m_GuestPrediction.SetActive(false);
                            m_TeamWrapper.SetActive(true);
                            // The overlay and the button's collider are kept opposite: a
                            // NotClickable match shows the overlay and takes clicks away.
                            ScoreDisabledGameObject.SetActive(value.MatchStatus == MatchInformation.Status.NotClickable);
                            ScorePredictionButton.enabled = value.MatchStatus != MatchInformation.Status.NotClickable;
                            MatchDate.gameObject.SetActive(true);
                            // A negative score on either side means no prediction was sent. For
                            // example, 2 and 0 shows the sent view with those scores, while -1 and
                            // 0 shows the not-sent view.
                            if (value.LocalScore >= 0 && value.VisitingScore >= 0)
                            {
                                Team1Score.text = value.LocalScore.ToString();
                                Team2Score.text = value.VisitingScore.ToString();
                                PredictionSent.SetActive(true);
                                PredictionNotSent.SetActive(false);
                            }
                            else
                            {
                                PredictionSent.SetActive(false);
                                PredictionNotSent.SetActive(true);
                            }
                        }
                    }           
                } else {
                    // With a team missing, names, crests and scores are cleared, but the
                    // prediction views stay as they were.
                    if (Team1 != null) {
                        Team1.text = string.Empty;
                    }
                    if (Team2 != null) {
                        Team2.text = string.Empty;
                    }
                    if (Team1Crest != null) {
                        Team1Crest.spriteName= string.Empty;
                    }
                    if (Team2Crest != null) {
                        Team2Crest.spriteName = string.Empty;
                    }
                    Team1Score.text = string.Empty;
                    Team2Score.text = string.Empty;
                }
            }
            else
            {
                // Null match: every label and crest is blanked. The optional widgets are
                // null-checked, while the score labels are expected to be set.
                if (MatchNumber != null) {
                    MatchNumber.text = string.Empty;
                }
                if (MatchDate != null) {
                    MatchDate.text = string.Empty;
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
                Team1Score.text = string.Empty;
                Team2Score.text = string.Empty;
            }
        }
    }
    
    /// <summary>
    /// The setter forwards the summary to the Ranking widget when one is assigned.
    /// </summary>
    public RankingSummary RankingSummary
    {
        get
        {
            return _rankingSummary;
        }
        set
        {
            _rankingSummary = value;
            if (Ranking != null)
            {
                Ranking.RankingSummary = value;
            }
        }
    }

    /// <summary>
    /// Shows the week of the server's day, today being the day that starts a game, with the points
    /// of each day of it and the match note on the day of the match (date) when it is in that week.
    /// </summary>
    public void SetCalendarInformation(CalendarInformation calendar, DayOfWeek firstDayOfWeek, DateTime? date)
    {
        _calendarInformation = calendar;
        CalendarWeek.FirstDayOfWeek = firstDayOfWeek;
        CalendarWeek.Date = calendar.ServerTime;

        // Steps back from the server date to the nearest earlier or equal configured first
        // weekday; adding 7 keeps the difference non-negative before the modulo. With DayOfWeek
        // numbering Sunday as 0, a Wednesday (3) with weeks starting Monday (1) gives (7+3-1)%7=2,
        // so the week starts two days earlier. With Thursday (4) as first day it gives 6, the
        // previous Thursday.
        DateTime firstShown = CalendarWeek.Date.Date.AddDays(-((7 + CalendarWeek.Date.DayOfWeek - CalendarWeek.GetFirstDayOfWeek().DayOfWeek) % 7));
        foreach (DayInformation day in calendar.Days)
        {
            // A day of another week would land on the slot of its weekday, so only the shown
            // seven days are set.
            if (day.ServerDate.Date >= firstShown && day.ServerDate.Date < firstShown.AddDays(7))
            {
                // Each day's score fills the CalendarScoreString format, so a score of 40 replaces
                // {0} with 40.
                CalendarWeek.SetPointsNote(day.ServerDate, string.Format(Localization.Get(CalendarScoreString), day.Score));
            }
        }
        // All seven slots are written, so an old match note is cleared; only the slot equal to the
        // date's day gets the match text. A null date leaves every note empty.
        for (int i = 0; i < 7; i++)
        {
            DateTime shown = firstShown.AddDays(i);
            CalendarWeek.SetNote(shown, date.HasValue && date.Value.Date == shown ? Localization.Get(MatchLocalizationString) : string.Empty);
        }
        // Applies the points and notes after all of them are set.
        CalendarWeek.ApplyChanges();
    }

    /// <summary>
    /// The fade colour and the side bar change immediately, without waiting for the coroutine's
    /// animation.
    /// </summary>
    override public void Show ( float time ) {        
        CoroutineExtensions.BeginCoroutine( this.StartDisplayingPanel(time) );
        MonoBehaviourSingleton<AutoFade>.Instance.Color = Color.white;
        m_QuizManager.m_SideBar.gameObject.SetActive(true);
    }

    /// <summary>
    /// The bonus widget is destroyed here, so InstantiateBonusPrefab has to run again before the
    /// bonus appears on a later show.
    /// </summary>
    override public void Hide ( float time ) {
        CoroutineExtensions.BeginCoroutine(this.StartHidingPanel(time));
        if (m_Go != null) {
            Destroy(m_Go);
        }
        m_QuizManager.m_SideBar.gameObject.SetActive(false);
    }

    /// <summary>
    /// Replaces any earlier widget rather than stacking a second one. Nothing happens when no
    /// prefab is assigned.
    /// </summary>
    public void InstantiateBonusPrefab(BonusProgress nextBonus) {
        if (m_BonusPrefabMain != null) {
            if (m_Go != null) {
                Destroy(m_Go);
            }
            m_Go = NGUITools.AddChild(NextBonusRoot.gameObject, m_BonusPrefabMain);
            m_Go.GetComponent<UIBonusProgressMainMenu>().BonusProgress = nextBonus;
        }
    }

    protected virtual IEnumerator StartHidingPanel(float time) {
        // The bars are hidden only while this panel's object is active; the base slide-out runs
        // either way.
        if (this._gameObject.activeSelf) {
            GetMoreGamesBar.gameObject.SetActive(false);
            Debug.Log("this.TitleBar.Hide()");
            this.TitleBar.Hide();
        }
        this.Hide_Impl(time);
        yield break;
    }

    /// <summary>
    /// Resets the side bar, then either plays the full entrance once or shows everything at once,
    /// depending on MountScreen.
    /// </summary>
    protected virtual IEnumerator StartDisplayingPanel(float time) {
        m_QuizManager.m_SideBar.ResetToInitial();        
        if (MountScreen) {
            // The title bar buttons stay disabled during the entrance and are re-enabled after the
            // last section arrives.
            this.TitleBar.EnableButtons = false;
            TweenPosition titleBarTween = TitleBar.GetComponent<TweenPosition>(true);
            TweenPosition getMoreGamesTween = GetMoreGamesBar.GetComponent<TweenPosition>(true);
            // All four sections are switched off first, so each can be switched on and animated in
            // turn.
            this.ScorePredictionRoot.gameObject.SetActive(false);
            this.CalendarWeekRoot.gameObject.SetActive(false);
            this.NextBonusRoot.gameObject.SetActive(false);
            this.RankingRoot.gameObject.SetActive(false);
            this.GetMoreGamesBar.Hide();
            
            // The wait lasts the title bar tween's duration even when the title bar was already
            // visible and is not shown again.
            float t = titleBarTween.duration;
            if (!this.TitleBar.gameObject.activeInHierarchy) {
                this.TitleBar.Show(t);
            }
            this.TitleBar.ShowButtons = true;
            yield return new WaitForSeconds(t);
            // The more-games tween is rewound, but the bar is shown, and waited for with 0.1 s to
            // spare, only if it was not already active.
            getMoreGamesTween.ResetToBeginning();
            if (!this.GetMoreGamesBar.gameObject.activeInHierarchy) {
                t = getMoreGamesTween.duration;           
                this.GetMoreGamesBar.Show(t);           
                yield return new WaitForSeconds(t + 0.1f);                
            }
            this.Show_Impl(time);

            // Each section is activated, rewound and played forward, and a clip swap restarts the
            // audio before the wait for that tween's duration. The clips run 1, 2, 1, 1.
            this.ScorePredictionRoot.gameObject.SetActive(true);
            this.ScorePredictionRoot.ResetToBeginning();
            this.ScorePredictionRoot.Play(true);
            this.audio.Stop();
            this.audio.clip = SlideSound1;
            this.audio.Play();
            yield return new WaitForSeconds(this.ScorePredictionRoot.duration);
            this.CalendarWeekRoot.gameObject.SetActive(true);
            this.CalendarWeekRoot.ResetToBeginning();
            this.CalendarWeekRoot.Play(true);
            this.audio.Stop();
            this.audio.clip = SlideSound2;
            this.audio.Play();
            yield return new WaitForSeconds(this.CalendarWeekRoot.duration);
            this.NextBonusRoot.gameObject.SetActive(true);
            this.NextBonusRoot.ResetToBeginning();
            this.NextBonusRoot.Play(true);
            this.audio.Stop();
            this.audio.clip = SlideSound1;
            this.audio.Play();
            yield return new WaitForSeconds(this.NextBonusRoot.duration);
            this.RankingRoot.gameObject.SetActive(true);
            this.RankingRoot.ResetToBeginning();
            this.RankingRoot.Play(true);
            this.audio.Stop();
            this.audio.clip = SlideSound1;
            this.audio.Play();
            yield return new WaitForSeconds(this.RankingRoot.duration);
            
            this.TitleBar.EnableButtons = true;
            // Later shows take the instant branch below.
            MountScreen = false;
        } else {
            this.TitleBar.Show();
            this.TitleBar.EnableButtons = true;
            this.TitleBar.ShowButtons = true;
            this.GetMoreGamesBar.Show();

            // Placing each section at its tween's to position shows the finished layout without
            // animating.
            this.ScorePredictionRoot.transform.localPosition = this.ScorePredictionRoot.to;
            this.CalendarWeekRoot.transform.localPosition = this.CalendarWeekRoot.to;
            this.NextBonusRoot.transform.localPosition = this.NextBonusRoot.to;
            this.RankingRoot.transform.localPosition = this.RankingRoot.to;
            this.Show_Impl(time);
        }
    }

    /// <summary>
    /// Only a click on CalendarWeek whose date equals CalendarWeek.Date raises the event; other
    /// dates and widgets are ignored.
    /// </summary>
    protected virtual void OnCalendarClicked( UICalendarWidget widget, DateTime date) {
        if (widget.Equals(this.CalendarWeek) && date.Equals(this.CalendarWeek.Date)) {
            if (this.OnNewGameRequested != null) {
                Debug.Log("OnNewGameRequested");
                this.OnNewGameRequested();
            }
        }        
    }

    /// <summary>
    /// Subscribes to calendar clicks for the component's whole lifetime. OnDestroy removes the
    /// subscription.
    /// </summary>
    protected override void Awake() {
        base.Awake();
        if (this.CalendarWeek != null) {            
            this.CalendarWeek.OnClick += this.OnCalendarClicked;
        }
    }

    protected virtual void OnDestroy() {
        if (this.CalendarWeek != null) {            
            this.CalendarWeek.OnClick -= this.OnCalendarClicked;
        }  
    }
}
