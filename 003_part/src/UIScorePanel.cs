/*
 * Runs the end-of-quiz score screen: it sends the score to the backend, then counts base points,
 * time bonus and each bonus award into a running total on screen. UpdateScore stores the score and
 * fills the two ranking rows from the backend reply. CalculateScore then builds the bonus rows,
 * plays the count-up sequence and ends with ApplyBonus, which plays confetti or rockets and slides
 * in the Next and Play Again buttons. CalculateScore, ApplyBonus, OnClick and FacebookShare all
 * read _score, so UpdateScore has to run first. Clicks go through one guard flag that each show or
 * share re-arms, and a Facebook share records a post with the backend, retrying through the error
 * panel when that fails.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using BRANOLIO.Extensions.UnityEngine;

/// <summary>
/// Unity adds an AudioSource along with this component; CalculateScore plays the success or fail
/// clip through the legacy audio property.
/// </summary>
[RequireComponent(typeof(AudioSource))]
public class UIScorePanel : UISlidingPanel
{
    #region Delegates

    public delegate void OnPostedOnlineDelegate();
    public delegate void OnPostedOnlinesErrorDelegate(JsonError error);
    public delegate void OnExitDelegate();
    public delegate void OnPlayAgainDelegate();

    #endregion

    #region Events

    public event OnPostedOnlineDelegate OnPostedOnline;
    public event OnPostedOnlinesErrorDelegate OnPostedOnlineError;
    /// <summary>
    /// Raised from the Next button unless a guest is first sent to the account link screen.
    /// </summary>
    public event OnExitDelegate OnExit;
    /// <summary>
    /// Raised from the Play Again button under the same guest rule as OnExit.
    /// </summary>
    public event OnPlayAgainDelegate OnPlayAgain;

    #endregion

    #region Inspector properties

    public AudioClip SuccessScoreSound;
    public AudioClip FailScoreSound;

    public string TimeLocalizationKey;

    public TweenPosition TitleRoot;
    public TweenPosition ScoreDetailRoot;
    public TweenPosition TotalScoreRoot;

    public TweenPosition CurrentPlayerRoot;
    public TweenPosition OtherPlayerRoot;
    public TweenPosition FacebookButtonRoot;
    public UIButton m_FacebookButton;

    public UILabel FBShareText1;
    public UILabel FBShareText2;

    public UILabel CorrectAnswersLabel;
    public TweenNumericLabel CorrectAnswersValue;

    public UILabel TimeLabel;
    public TweenNumericLabel TimeValue;

    public TweenNumericLabel TotalValue;

    public TweenPosition NextButtonRoot;
    public UIButton NextButton;

    public TweenPosition PlayAgainButtonRoot;
    public UIButton PlayAgainButton;

    public UILabel CurrentPlayerNickname;
    public UILabel CurrentPlayerPoints;
    public UITexture CurrentPlayerAvatar;

    public UILabel OtherPlayerNickname;
    public UILabel OtherPlayerPoints;
    public UITexture OtherPlayerAvatar;

    public UIBonusScore BonusPrefab;
    public GameObject BonusRoot;
    public Transform MoveDownwardsTransform;

    public string FBTitleLocalizationKey;
    public string FBDescriptionLocalizationKey;
    #endregion
    /// <summary>
    /// Each entry is the wait in seconds before the next rocket, counted from the previous one, so
    /// [0.5, 0.5] fires at 0.5 s and 1.0 s.
    /// </summary>
    public List <float> m_RocketsTime;
    public Launcher m_Launcher;
    public TweenPosition m_ScrollTweener;
    public float m_BonusDistance;
    /// <summary>
    /// A negative value means no cap; with more bonus rows than this, only this many show and the
    /// list scrolls through the rest.
    /// </summary>
    public int m_MaxShowableBonus;
    public UIPanel m_DragablePanel;
    public UISprite m_Sprite;
    public TweenPosition m_PerfectTween;
    /// <summary>
    /// Y of the perfect tween with no bonus rows; PreparePanel lowers it by one row height per
    /// visible row.
    /// </summary>
    public float m_BasePerfectHeight = 0;

    #region Private/Protected members

    protected QuizScore _score;
    protected List<UIBonusScore> _bonus = new List<UIBonusScore>();
    /// <summary>
    /// Set when share is pressed without a Facebook session, so Hide leaves rockets, buttons and
    /// click hooks alone while the login popup covers the panel.
    /// </summary>
    private bool m_PressedFB = false;
    #endregion
    /// <summary>
    /// Lets only one click through per show; OnClick clears it, and Show, FacebookShare and the
    /// dialog and post callbacks set it again.
    /// </summary>
    private bool m_ButtonSafeguard;

    #region Public members

    /// <summary>
    /// SendScore and SetPost go through this, so it must be set before UpdateScore or a share.
    /// </summary>
    public QuizlyBackend Backend { get; set; }
    public QuizGUI QuizManager { get; set; }

    #endregion
    /// <summary>
    /// Rewinds and disables the share button tween so it stays at its start position until the
    /// player rows come in.
    /// </summary>
    public virtual IEnumerator CalculateScore(QuizScoreResponse response)
    {
        FacebookButtonRoot.enabled = false;
        FacebookButtonRoot.ResetToBeginning ();
        // PreparePanel builds the bonus rows that ApplyBonus later walks.
        PreparePanel(response);

        float delay = 0.25f;
        float duration = 0.75f;

        // Zeroes the shown values so a second round does not start from the last totals.
        CorrectAnswersValue.CurrentValue = 0;
        TimeValue.CurrentValue = 0;
        TotalValue.CurrentValue = 0;

        if (audio != null)
        {
            // Success counts as any positive total or at least one bonus; the same test picks
            // confetti or rockets in ApplyBonus.
            if (_score.TotalScore > 0 || response.Bonus.Count > 0)
            {
                if (SuccessScoreSound != null)
                {
                    audio.clip = SuccessScoreSound;
                    audio.Play();
                }
            }
            else
            {
                if (FailScoreSound != null)
                {
                    audio.clip = FailScoreSound;
                    audio.Play();
                }
            }
        }

        TitleRoot.ResetToBeginning();       TitleRoot.Play(true);
        ScoreDetailRoot.ResetToBeginning(); ScoreDetailRoot.Play(true);
        TotalScoreRoot.ResetToBeginning();  TotalScoreRoot.Play(true);

        // Waits for the slowest of the three intro tweens, e.g. delays 0, 0.2 and 0.4 with 0.5 s
        // durations give 0.9 s.
        yield return new WaitForSeconds(Mathf.Max(TitleRoot.delay + TitleRoot.duration, ScoreDetailRoot.delay + ScoreDetailRoot.duration, TotalScoreRoot.delay + TotalScoreRoot.duration));

        // The base score counts up on its own label and on the total together over the same 0.75
        // s.
        CorrectAnswersValue.ResetToBeginning();
        CorrectAnswersValue.From = 0;
        CorrectAnswersValue.To = _score.BaseScore;
        CorrectAnswersValue.delay = 0.0f;
        CorrectAnswersValue.duration = duration;
        CorrectAnswersValue.Play(true);
        TotalValue.ResetToBeginning();
        TotalValue.From = 0;
        TotalValue.To = _score.BaseScore;
        TotalValue.delay = CorrectAnswersValue.delay;
        TotalValue.duration = CorrectAnswersValue.duration;
        TotalValue.Play(true);

        // 0.75 s of counting plus a 0.25 s pause, 1 s in all, before the time bonus starts.
        yield return new WaitForSeconds(delay + duration);

        TimeValue.ResetToBeginning();
        TimeValue.From = 0;
        TimeValue.To = _score.TimeBonus;
        TimeValue.delay = 0;
        TimeValue.duration = duration;
        TimeValue.Play(true);
        // The total resumes from the base score, e.g. 150 to 210 for a 60-point time bonus.
        TotalValue.ResetToBeginning();
        TotalValue.From = _score.BaseScore;
        TotalValue.To = _score.BaseScore + _score.TimeBonus;
        TotalValue.delay = TimeValue.delay;
        TotalValue.duration = TimeValue.duration;
        TotalValue.Play(true);

        yield return new WaitForSeconds(delay + duration);

        CurrentPlayerRoot.ResetToBeginning(); CurrentPlayerRoot.Play(true);
        OtherPlayerRoot.ResetToBeginning();   OtherPlayerRoot.Play(true);
        FacebookButtonRoot.enabled = true;
        FacebookButtonRoot.ResetToBeginning();
        FacebookButtonRoot.Play(true);


        // Yields on ApplyBonus, so the bonus awards only start once the player rows and share
        // button are moving.
        yield return ApplyBonus(response).BeginCoroutine();
    }

    public virtual IEnumerator UpdateScore(QuizScore score, Action <QuizScoreResponse> onComplete, Action <JsonError> onError)
    {
        _score = score;
		// N2 gives two decimals, e.g. 12.5 seconds becomes "12.50", with the separator of the
		// current culture.
		TimeLabel.text = string.Format(Localization.Get (TimeLocalizationKey), _score.AccumulatedTime.ToString("N2"));
        CorrectAnswersLabel.text = _score.CorrectAnswers.ToString();

        // Buttons sit at their tween start and stay disabled until ApplyBonus plays them in.
        NextButtonRoot.transform.localPosition = NextButtonRoot.from;
        NextButton.isEnabled = false;
        PlayAgainButtonRoot.transform.localPosition = PlayAgainButtonRoot.from;
        PlayAgainButton.isEnabled = false;

        // Clears the last round's ranking rows while the backend reply is pending.
        CurrentPlayerNickname.text = string.Empty;
        CurrentPlayerPoints.text = string.Empty;
        CurrentPlayerAvatar.mainTexture = null;

        OtherPlayerNickname.text = string.Empty;
        OtherPlayerPoints.text = string.Empty;
        OtherPlayerAvatar.mainTexture = null;

        yield return Backend.SendScore (_score, delegate (QuizScore s, QuizScoreResponse response) {
            // Ranking[0] fills the current player row and Ranking[1] the other row; a reply with
            // fewer than two entries throws here and goes to onError as UnknownError with message
            // and stack trace, as does any exception from onComplete.
            try {
                CurrentPlayerNickname.text = response.Ranking[0].Nickname;
                CurrentPlayerPoints.text   = response.Ranking[0].CurrentPoints.ToString();
                OtherPlayerNickname.text   = response.Ranking[1].Nickname;
                OtherPlayerPoints.text     = response.Ranking[1].CurrentPoints.ToString();

                // Avatars load on their own; onComplete runs without waiting for them.
                UpdateImage(CurrentPlayerAvatar, response.Ranking[0].AvatarUrl).BeginCoroutine();
                UpdateImage(OtherPlayerAvatar, response.Ranking[1].AvatarUrl).BeginCoroutine();

                if (onComplete != null)
                    onComplete(response);
            }
            catch (Exception exception) {
                if (onError != null)
                    onError(new JsonError(JsonStatus.UnknownError, exception.Message + "\n" + exception.StackTrace));
            }
        }, delegate(QuizScore s, JsonError error) {
            if (onError != null)
                onError(error);
        }).BeginCoroutine();
    }
	
    #region UIPanel methods

    public override void Show(float time)
    {
        // Clears the login flag and re-arms the click guard for a fresh show.
        m_PressedFB = false;
        m_ButtonSafeguard = true;

        HideConfetti();
        Show_Impl(time);
        NextButton.isEnabled   = true;
        PlayAgainButton.isEnabled = true;
        // Each hook is taken off first, so a show never adds a second one.
        UIEventListener.Get(NextButton.gameObject).onClick     -= OnClick;
        UIEventListener.Get(NextButton.gameObject).onClick     += OnClick;
        UIEventListener.Get(PlayAgainButton.gameObject).onClick   -= OnClick;
        UIEventListener.Get(PlayAgainButton.gameObject).onClick   += OnClick;
    }

    /// <summary>
    /// Without the Facebook login flag this clears rockets, slides the buttons out, disables them
    /// and unhooks clicks; with it only the base hide runs.
    /// </summary>
    public override void Hide(float time)
    {
        if (m_PressedFB == false)
        {
            m_Launcher.DeleteRockets ();
            NextButtonRoot.Play (false); 
            NextButton.isEnabled   = false;
            PlayAgainButtonRoot.Play (false);
            PlayAgainButton.isEnabled = false;
            UIEventListener.Get (NextButton.gameObject).onClick -= OnClick;
            UIEventListener.Get (PlayAgainButton.gameObject).onClick -= OnClick;
        }
        Hide_Impl(time);
    }

    protected override void OnShowFinished()
    {
        // Re-hooks the buttons with the same remove-then-add pattern when the panel was not
        // already visible.
        if (!_wasAlreadyVisible)
        {
            UIEventListener.Get(NextButton.gameObject).onClick   -= OnClick;
            UIEventListener.Get(NextButton.gameObject).onClick   += OnClick;
            UIEventListener.Get(PlayAgainButton.gameObject).onClick -= OnClick;
            UIEventListener.Get(PlayAgainButton.gameObject).onClick += OnClick;
        }

        OnShowFinished_Impl();

        Analytics.Instance.SendEvent("MyPoints_Start",QuizManager.SetDefaultParameters(),false);
    }

    #endregion

    #region Private/Protected methods

    protected IEnumerator ShootRockets()
    {
        Debug.LogError ("ShootRocket");
        for (int i = 0; i < m_RocketsTime.Count; ++i) 
        {
            Debug.LogError ("Rocket number " + i);
            // The wait comes before each launch, so an empty list launches nothing.
            yield return new WaitForSeconds (m_RocketsTime [i]);
            m_Launcher.InstatiateRocket ();
        }
    }

    /// <summary>
    /// Hooked to the scroll tween's finish only when rows exceed the cap, so dragging starts once
    /// the auto-scroll is done.
    /// </summary>
    protected void ScrollActivation ()
    {
        m_ScrollTweener.GetComponent<DragObject> ().enabled = true;
    }

    protected virtual void PreparePanel(QuizScoreResponse response)
    {
        Debug.LogError ("Response: ");
        for (int i = 0; i < response.Ranking.Count; ++i)
        {
            Debug.LogError ("i: " + i);
            Debug.LogError ("Nickname " + response.Ranking [i].Nickname);
            Debug.LogError ("Current position " + response.Ranking [i].CurrentPosition);
            Debug.LogError ("Current points " + response.Ranking [i].CurrentPoints);
            Debug.LogError ("Previous points " + response.Ranking [i].PreviousPosition);
        }
        // Snaps each intro tween to its start so CalculateScore's ResetToBeginning and Play begin
        // from there.
        TitleRoot.value = TitleRoot.from;
        ScoreDetailRoot.value = ScoreDetailRoot.from;
        TotalScoreRoot.value = TotalScoreRoot.from;
        CurrentPlayerRoot.value = CurrentPlayerRoot.from;
        OtherPlayerRoot.value = OtherPlayerRoot.from;
        // Scroll returns to zero with dragging off, and the finish hook is removed so last round's
        // registration cannot enable drag on a short list.
        m_ScrollTweener.value = Vector3.zero;
        m_ScrollTweener.GetComponent<DragObject> ().enabled =false;
        EventDelegate.Remove (m_ScrollTweener.onFinished, new EventDelegate.Callback (ScrollActivation));



        // The perfect tween waits disabled until ApplyBonus plays it for five or more correct
        // answers.
        m_PerfectTween.ResetToBeginning ();
        m_PerfectTween.enabled = false;
        m_FacebookButton.isEnabled = true;

        // Without a root, prefab or response, no rows are built and the scroll and perfect tweens
        // are not set up.
        if (BonusRoot != null && BonusPrefab != null && response != null)
        {
            List<Bonus> bonus = response.Bonus;
            // Row spacing is the prefab's widget height, measured once per call.
            float height = NGUIMathExtensions.CalculateAbsoluteWidgetBounds(BonusPrefab.transform, true).size.y;
            Debug.LogError ("Height mide " + height);
            // Destroys all rows from the last round, walking from the end so RemoveAt does not
            // shift the indices still to visit.
            for (int i = _bonus.Count - 1; i >= 0; --i)
            {
                UIBonusScore item = _bonus[i];
                _bonus.RemoveAt(i);
                if (item != null)
                {
                    NGUITools.Destroy(item.gameObject);
                }
            }
            // -1 marks no row added yet; the first row sets it to the row height, so with no
            // bonuses it stays -1.
            float AddedBonusDistance = -1;
            float LastBackgroundheight = 0;
            while (_bonus.Count < bonus.Count)
            {
                GameObject go = NGUITools.AddChild(BonusRoot, BonusPrefab.gameObject);
                Transform t = go.transform;
                // Row i is centered at -(i*height + height/2), e.g. height 40 puts rows at -20,
                // -60, -100.
                t.localPosition = new Vector3(0, -_bonus.Count * height - height / 2, 0);
                if(AddedBonusDistance <0)
                {
                    AddedBonusDistance = height;
                }
                UIBonusScore newBonus = go.GetComponent<UIBonusScore>(true);
                newBonus.Bonus = bonus[_bonus.Count];
                // Only the last row's Background2 sprite grows by 1.3, e.g. 60 to 78.
                if(_bonus.Count == bonus.Count -1)
                {
                    LastBackgroundheight = newBonus.GetComponentInChildren<UISprite>("Background2").height * 1.3f;
                    newBonus.GetComponentInChildren<UISprite>("Background2").height = (int)LastBackgroundheight;
                }
                _bonus.Add(newBonus);
            }

            float DownwardsMovement = 0;

            int MaxShowableBonusAmount = _bonus.Count;
            if (MaxShowableBonusAmount > 0) 
            {
                // Capping also hooks ScrollActivation so the hidden rows become draggable after
                // the scroll.
                if (m_MaxShowableBonus >= 0 && MaxShowableBonusAmount > m_MaxShowableBonus)
                {
                    MaxShowableBonusAmount = m_MaxShowableBonus;
                    EventDelegate.Add (m_ScrollTweener.onFinished, new EventDelegate.Callback (ScrollActivation));
                }

                // Shifts the content below the rows by -(10 - n/2), e.g. 4 visible rows give -8.
                DownwardsMovement -= 10 - MaxShowableBonusAmount/2f;
            }

            // Background height is rows times spacing plus half the extra of the last row, e.g. 3
            // rows of 40 with a 78 last gives 120 + 19 = 139; with no rows (0 - -1)/2 is 0 in
            // integer division.
            m_Sprite.height = _bonus.Count * (int)AddedBonusDistance + ((int)LastBackgroundheight - (int)AddedBonusDistance)/2;
            // From and to are equal, so the tween holds still at base minus visible rows times
            // height, e.g. 0 - 40*3 = -120.
            m_PerfectTween.from.y = m_BasePerfectHeight - AddedBonusDistance * MaxShowableBonusAmount ;
            m_PerfectTween.to.y = m_BasePerfectHeight - AddedBonusDistance * MaxShowableBonusAmount ;
            m_PerfectTween.ResetToBeginning ();

            // Scroll distance covers only hidden rows, e.g. 5 rows with cap 3 and height 40 scroll
            // 80 over 5*0.9 = 4.5 s.
            m_ScrollTweener.to.y = AddedBonusDistance * (_bonus.Count - MaxShowableBonusAmount );
            m_ScrollTweener.duration = _bonus.Count * 0.9f;

            if (MoveDownwardsTransform != null) 
            {
                // Places the block below the rows, e.g. 3 visible rows of 40 give -120 - 8.5 =
                // -128.5.
                MoveDownwardsTransform.localPosition = new Vector3 (0, -MaxShowableBonusAmount * height + DownwardsMovement, 0);
            }

            for (int i = _bonus.Count - 1; i >= bonus.Count; --i)
            {
                UIBonusScore item = _bonus[i];
                _bonus.RemoveAt(i);
                if (item != null)
                {
                    NGUITools.Destroy(item.gameObject);
                }
            }

            m_ScrollTweener.ResetToBeginning ();
            m_ScrollTweener.Play (true);
        }
    }

    protected virtual void HideConfetti()
    {
        // Passing true includes inactive children, so emitters under disabled objects are switched
        // too.
        foreach (ParticleEmitter emitter in GetComponentsInChildren<ParticleEmitter>(true))
        {
            emitter.emit = false;
        }
    }

    protected virtual void ShowConfetti()
    {
        foreach (ParticleEmitter emitter in GetComponentsInChildren<ParticleEmitter>(true))
        {
            emitter.emit = true;
        }
    }

    /// <summary>
    /// A null response skips awards and effects but still brings in the buttons.
    /// </summary>
    protected virtual IEnumerator ApplyBonus(QuizScoreResponse response)
    {
        if (response != null)
        {
            foreach (UIBonusScore bonus in _bonus)
            {
                if (bonus != null)
                {
                    TweenNumericLabel awardLabel = bonus.AwardLabel;
                    Bonus b = bonus.Bonus;
                    // Each award counts on from the running total, e.g. 210 to 260 for a 50-point
                    // award, using the row label's delay and duration.
                    float currentValue  = TotalValue.CurrentValue;
                    // A bonus without an award value adds 0.
                    float award         = b.Award.HasValue ? b.Award.Value : 0;

                    if (awardLabel != null)
                    {
                        TotalValue.ResetToBeginning();
                        TotalValue.From = currentValue;
                        TotalValue.To = currentValue + award;
                        TotalValue.delay = awardLabel.delay;
                        TotalValue.duration = awardLabel.duration;
                        TotalValue.Play(true);

                        // Waits for the row's own animation before the next row, so awards play
                        // one after another.
                        yield return bonus.PlayAnimation().BeginCoroutine();
                    }
                }
            }

            if (_score.TotalScore > 0 || response.Bonus.Count > 0)
            {
                // Under five correct answers the confetti emits for a single frame, then emission
                // stops.
                if (_score.CorrectAnswers < 5)
                {
                    ShowConfetti();

                    yield return null;

                    HideConfetti();
                }
                else
                {
                    // With five or more, the perfect tween and rockets play; a one-second wait
                    // stands in for the bonus animations when there are no rows.
                    if(_bonus.Count <= 0)
                    {
                        yield return new WaitForSeconds(1);
                    }
                    m_PerfectTween.Play ();
                    for (int i = 0; i < m_RocketsTime.Count; ++i) 
                    {
                        yield return new WaitForSeconds (m_RocketsTime [i]);
                        m_Launcher.InstatiateRocket ();
                    }
                }
            }
        }

        // Buttons come in and enable only here, after every award and effect has finished.
        NextButtonRoot.Play(true);
        NextButton.isEnabled   = true;
        PlayAgainButtonRoot.Play(true);
        PlayAgainButton.isEnabled = true;
    }

    protected virtual void OnClick(GameObject button)
    {
        // The guard is cleared even when neither branch matches, e.g. no OnExit subscriber, so
        // later clicks do nothing until it is re-armed.
        if (m_ButtonSafeguard)
        {
            m_ButtonSafeguard = false;
            if (OnExit != null && NextButton.gameObject == button)
            {
                Debug.LogError ("OnExit");
                Dictionary <string,string> parameters = new Dictionary<string, string> ();
                parameters = QuizManager.SetDefaultParameters ();
                parameters.Add ("TotalMatchPoints", TotalValue.CurrentValue.ToString ());
                parameters.Add ("BaseMatchPoints", _score.BaseScore.ToString ());
                parameters.Add ("TimeBonusMatchPoints", _score.TimeBonus.ToString ());
                // Award points are derived from the displayed total, e.g. 260 - 150 - 60 = 50.
                parameters.Add ("AwardBonuslMatchPoints", (TotalValue.CurrentValue - _score.BaseScore - _score.TimeBonus).ToString());
                Analytics.Instance.SendEvent ("MyPoints_ClickMenu", parameters, false);
                // A guest whose first-game flag is false is marked and sent to the account link
                // screen, with the menu as destination, instead of OnExit.
                if(Analytics.Instance.LocalStorage.GetFirstGame() == false && QuizManager.m_GuestUser)
                {
                    Analytics.Instance.LocalStorage.SetFirstGuest(true);
                    QuizManager.GoToAccountLink (QuizManager.MenuPanel);
                }
                else
                {
                    Debug.LogError ("OnExit");
                    OnExit ();
                }
            }
            else if (OnPlayAgain != null && PlayAgainButton.gameObject == button)
            {
                Debug.LogError ("PlayAgain"); 
                Dictionary <string,string> parameters = new Dictionary<string, string> ();
                parameters = QuizManager.SetDefaultParameters ();
                parameters.Add ("TotalMatchPoints", TotalValue.CurrentValue.ToString ());
                parameters.Add ("BaseMatchPoints", _score.BaseScore.ToString ());
                parameters.Add ("TimeBonusMatchPoints", _score.TimeBonus.ToString ());
                parameters.Add ("AwardBonuslMatchPoints", (TotalValue.CurrentValue - _score.BaseScore - _score.TimeBonus).ToString());
                Analytics.Instance.SendEvent ("MyPoints_ClickPlay", parameters, false);	
                // Same guest rule as Next, but with the quiz loading panel as destination instead
                // of OnPlayAgain.
                if(Analytics.Instance.LocalStorage.GetFirstGame() == false && QuizManager.m_GuestUser)
                {
                    Analytics.Instance.LocalStorage.SetFirstGuest(true);
                    QuizManager.GoToAccountLink (QuizManager.QuizLoadingPanel);
                }
                else
                {
                    OnPlayAgain();
                }
            }
        }
    }

    /// <summary>
    /// A null texture is left alone; an empty url only sets the default avatar.
    /// </summary>
    protected virtual IEnumerator UpdateImage(UITexture texture, string url)
    {
        if (texture != null)
        {
            if (!string.IsNullOrEmpty(url))
            {
                // The default avatar shows while downloading and stays when the download fails.
                texture.mainTexture = DefaultTextures.Instance.DefaultAvatar;

                WWW www = new WWW(url);

                yield return www;

                if (string.IsNullOrEmpty(www.error))
                {
                    // Replaces the default only on success; the WWW is disposed either way.
                    texture.mainTexture = www.textureNonReadable;
                }
                else
                {
                    Debug.LogError(www.error);
                }
                www.Dispose();
            }
            else
            {
                texture.mainTexture = DefaultTextures.Instance.DefaultAvatar;
            }
        }
    }

    #endregion

    #region Facebook methods

    /// <summary>
    /// With a Facebook session this re-arms the guard, asks for publish permissions, logs analytics
    /// and opens the share dialog; without one it sets the login flag so Hide keeps the panel's
    /// state and opens the login popup.
    /// </summary>
    public void FacebookShare()
    {
        if(QuizManager.HasFacebook)
        {
            m_PressedFB = false;
            m_ButtonSafeguard = true;
            FacebookConnectionManager.Instance.ReauthorizeWithPublishPermissions(new string [] {"publish_actions", "publish_stream"}, 
                                                                                      FacebookConnectionManager.DefaultAudience.Friends);
            Dictionary <string,string> parameters = new Dictionary<string, string> ();
            parameters = QuizManager.SetDefaultParameters ();
            parameters.Add ("TotalMatchPoints", TotalValue.CurrentValue.ToString ());
            parameters.Add ("BaseMatchPoints", _score.BaseScore.ToString ());
            parameters.Add ("TimeBonusMatchPoints", _score.TimeBonus.ToString ());
            parameters.Add ("AwardBonuslMatchPoints", (TotalValue.CurrentValue - _score.BaseScore - _score.TimeBonus).ToString());
            Analytics.Instance.SendEvent ("MyPoints_ClickFB", parameters, false);
            string Title = Localization.Get (FBTitleLocalizationKey);
            // The localized description gets the displayed total as its format argument.
            string Msg = string.Format (Localization.Get (FBDescriptionLocalizationKey), TotalValue.CurrentValue);
            Debug.Log (Title + " --> " + Msg);
            Dictionary<string, string> dialogParameters = new Dictionary<string, string>() {
            { "link", "http://trivia.example/" },
            { "name", Title },
            { "picture", "http://s3.amazonaws.com/app-assets/img/Logo.png" },
            { "caption", "TriviaGame"}, 
            { "description", Msg }
            };

            FacebookConnectionManager Facebook = FacebookConnectionManager.Instance;
            // Both callbacks remove this pair, so each share adds one pair and the first result
            // takes it off.
            Facebook.OnDialogCompleted += OnDialogCompleted;
            Facebook.OnDialogError += OnDialogError;
            Facebook.ShowDialog("stream.publish", dialogParameters);
        }
        else
        {
            m_PressedFB = true;
            QuizManager.GoToPopUpFBLogin();
        }

    }

    /// <summary>
    /// Removes the dialog handlers, then records the share with the backend.
    /// </summary>
    protected virtual void OnDialogCompleted(string url)
    {
        FacebookConnectionManager Facebook = FacebookConnectionManager.Instance;

        Facebook.OnDialogCompleted -= OnDialogCompleted;
        Facebook.OnDialogError -= OnDialogError;

        // Declared before assignment so the lambda can call itself to retry.
        Action postFacebook = null;
        postFacebook = () =>
        {
                Backend.SetPost(PostReason.ShareScoreInFacebook, delegate()
                {
                    m_ButtonSafeguard = true;

                    // A recorded share disables the share button, so each score is shared once.
                    m_FacebookButton.isEnabled = false;
                    Debug.LogError("Shared!");

                }, delegate(JsonError error)
                {
                    m_ButtonSafeguard = true;
                    // On failure the error panel's continuation fades the score panel back in and
                    // retries the post; this repeats for as long as posting fails.
                    QuizManager.LoadErrorPanel(error, QuizManager.LoginAutomatically, () =>
                    {
                        MonoBehaviourSingleton<AutoFade>.Instance.
                            Fade(QuizManager.ShowPanel(QuizManager.ScorePanel, QuizManager.PanelTransitionTime, () => 
                            {
                                postFacebook();
                            })).BeginCoroutine();
                    });
                }).BeginCoroutine();
        };

        postFacebook();
    }

    /// <summary>
    /// Dropping the handlers and re-arming the guard lets the player click again after a failed
    /// dialog.
    /// </summary>
    protected virtual void OnDialogError(JsonError error)
    {
        FacebookConnectionManager Facebook = FacebookConnectionManager.Instance;

        Facebook.OnDialogCompleted -= OnDialogCompleted;
        Facebook.OnDialogError -= OnDialogError;
        m_ButtonSafeguard = true;
    }

    #endregion
}
