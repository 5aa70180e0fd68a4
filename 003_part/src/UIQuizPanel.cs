/*
 * Runs one quiz round on screen. Show creates or reuses a Quiz, starts it from Repository and
 * builds a row of result markers; OnShowFinished then subscribes to the quiz's events and loads
 * the first question. FinishLoadingQuestion animates each loaded question in, starts the quiz
 * timer and only then hooks clicks on AnswerButtons. A click or a timeout unhooks those clicks,
 * and ShowAnswer waits for the quiz to report the answer through OnQuestionAnswered.
 * ShowCorrectAnswer then colours the buttons and sends an analytics event before the next question
 * is loaded. Hide removes all quiz and click subscriptions, so the quiz's events no longer reach a
 * hidden panel.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using BRANOLIO.Extensions.UnityEngine;

/// <summary>
/// Every sound is played through this one AudioSource, so setting a new clip and playing it
/// replaces whatever was playing.
/// </summary>
[RequireComponent(typeof(AudioSource))]
public class UIQuizPanel : UISlidingPanel
{
    [HideInInspector]
    public IQuestionRepository Repository;
    [HideInInspector]
    public int NumberOfQuestions;
    public UIQuestionResult ResultPrefab;
    public GameObject ResultsPanel;
    public Color NormalBackgroundColor = Color.blue;
    public Color NormalFontColor = Color.white;
    public Color SelectedBackgroundColor = Color.green;
    public Color SelectedFontColor = Color.white;
    public Color CorrectBackgroundColor = Color.green;
    public Color CorrectFontColor = Color.white;
    public Color ErrorBackgroundColor = Color.red;
    public Color ErrorFontColor = Color.white;
    public TweenRotation QuestionRoot;
    public TweenPosition QuestionTweenPosition;
    public UILabel QuestionLabel;
    public UILabel AnsweredQuestionsLabel;
    public UILabel TimeLabel;
    public UILabel AccumulatedTimeLabel;
    public UIButton[] AnswerButtons = new UIButton[4];
    public AudioClip CountdownSound;
    public AudioClip SliderAnswerSound;
    public AudioClip CorrectAnswerSound;
    public AudioClip WrongAnswerSound;

    public delegate void OnQuizCompletedDelegate(Quiz quiz);
    public event OnQuizCompletedDelegate OnQuizCompleted;

    /// <summary>
    /// Supplies the default parameter dictionary for the analytics event sent after each answer, so
    /// it must be assigned before an answer is shown.
    /// </summary>
    public QuizGUI m_QuizManager;

    /// <summary>
    /// Set to -1 in Show and raised before each display by UpdateQuestionNumberLabel, so it reads 0
    /// before the first question; it also names the analytics event in ShowCorrectAnswer.
    /// </summary>
    protected int questionNumber;
    /// <summary>
    /// Hand-off slot: ShowAnswer clears it and polls until OnQuestionAnswered fills it from the
    /// quiz's LastAnswer.
    /// </summary>
    protected IQuizAnswer _lastAnswer;
    protected Quiz _quiz;
    /// <summary>
    /// Rebuilt in Show to AnswerButtons.Length, so index i matches AnswerButtons[i] and the index
    /// passed to Answer.
    /// </summary>
    protected UILabel[] _answerLabels = new UILabel[4];
    protected UISprite[] _answerBackgrounds = new UISprite[4];
    /// <summary>
    /// One marker per question in question order, so _results[i] mirrors _quiz.Results[i].
    /// </summary>
    protected List<UIQuestionResult> _results = new List<UIQuestionResult>();

    // -------------------------------------
    #region Actions
    // -------------------------------------
    public void Answer(int selectedAnswer)
    {
        // Calls made while the quiz is not expecting an answer are ignored.
        if (_quiz != null && _quiz.IsExpectingAnswer)
        {
            for (int i = 0; i < AnswerButtons.Length; i++)
            {
                // Clicks are unhooked first, so a second tap cannot reach Answer while the result
                // is being shown.
                UIEventListener.Get(AnswerButtons[i].gameObject).onClick -= OnAnswer;
            }
            
            // ShowAnswer clears _lastAnswer and then waits for OnQuestionAnswered to set it once
            // the quiz has taken this answer.
            ShowAnswer(selectedAnswer).BeginCoroutine();
            _quiz.Answer(selectedAnswer);
        }
    }
    // -------------------------------------
    #endregion
    // -------------------------------------

    // -------------------------------------
    #region Show/Hide
    // -------------------------------------
    public override void Hide(float time)
    {
        // _quiz is still null if the panel is hidden before its first Show.
        if (_quiz != null)
        {
            _quiz.OnQuestionAnswered -= OnQuestionAnswered;
            _quiz.OnQuestionLoaded -= OnQuestionLoaded;
            _quiz.OnQuizCompleted -= OnComplete;
            _quiz.OnTimeout -= OnTimeout;
            _quiz.OnRemainingTimeUpdated -= OnRemainingTimeUpdated;
        }
        for (int i = 0; i < AnswerButtons.Length; i++)
        {
            UIEventListener.Get(AnswerButtons[i].gameObject).onClick -= OnAnswer;
        }
            
        // Unsubscribing comes first, so no quiz event or click is handled while the panel slides
        // away.
        Hide_Impl(time);
    }

    public override void Show(float time)
    {
        Show_Impl(time);

        // Setup runs only when _wasAlreadyVisible is false; otherwise the quiz in progress is left
        // as it is.
        if (!_wasAlreadyVisible)
        {
            if (_quiz == null)
            {
                // An existing Quiz is reused and restarted by StartQuiz below.
                _quiz = new Quiz();
            }
            
            if (QuestionRoot != null)
            {
                // Question content starts hidden; FinishLoadingQuestion reveals it when the first
                // question slides in.
                foreach (Transform t in QuestionRoot.transform)
                {
                    t.gameObject.SetActive(false);
                }
            }
        
            // With -1 plus the increment in UpdateQuestionNumberLabel, the counter shows 0/N until
            // the first question arrives, e.g. 0/10.
            questionNumber = -1;
            UpdateQuestionNumberLabel();
            _quiz.StartQuiz(Repository);
            
            // Markers are rebuilt before UpdateResults, which indexes _results by the quiz's
            // result positions.
            GenerateQuestionResults();
            UpdateResults();
            UpdateAccumulatedTimeLabel();

            // Labels and backgrounds are looked up under each button, inactive children included,
            // so these arrays line up with AnswerButtons.
            int numOfAnswerLabels = AnswerButtons.Length;
            _answerLabels = new UILabel[numOfAnswerLabels];
            _answerBackgrounds = new UISprite[numOfAnswerLabels];
            for (int i = 0; i < numOfAnswerLabels; i++)
            {
                UIButton button = AnswerButtons[i];
                _answerLabels[i] = button.GetComponentInChildren<UILabel>(true);
                _answerBackgrounds[i] = button.GetComponentInChildren<UISprite>(true);
            }
            // The buttons are blanked and flipped to their hidden side at once, so no answer text
            // shows before the first question is loaded.
            ClearAnswerButtons(true);
            ShowAnswers(false, true).BeginCoroutine();
        }
    }
    
    protected override void OnShowFinished()
    {
        if (!_wasAlreadyVisible)
        {
            // Subscribing after the show animation makes the question load triggered just below
            // the first event handled.
            _quiz.OnQuestionAnswered += OnQuestionAnswered;
            _quiz.OnQuestionLoaded += OnQuestionLoaded;
            _quiz.OnQuizCompleted += OnComplete;
            _quiz.OnTimeout += OnTimeout;
            _quiz.OnRemainingTimeUpdated += OnRemainingTimeUpdated;

            // Shown until FinishLoadingQuestion writes the question's own time; it appears as
            // 10.00".
            UpdateTimeLabel(10.0f);
            _quiz.LoadNextQuestion();
        }
        OnShowFinished_Impl();
    }
    // -------------------------------------
    #endregion
    // -------------------------------------

    // -------------------------------------
    #region Results methods
    // -------------------------------------
    protected virtual void DestroyQuestionResults()
    {
        // The marker objects are destroyed as well as the list entries, so regenerating leaves no
        // stale markers under ResultsPanel.
        foreach (UIQuestionResult result in _results)
        {
            GameObject.Destroy(result.gameObject);
        }
        _results.Clear();
    }

    protected virtual void GenerateQuestionResults()
    {
        int numOfResults = NumberOfQuestions;
        DestroyQuestionResults();

        GameObject resultPrefab = ResultPrefab.gameObject;
        // Sets the layers on ResultPrefab itself, so the camera lookup below and every instance
        // use ResultsPanel's layer.
        resultPrefab.SetLayersRecursively(ResultsPanel.layer, true);
        Vector3 spriteScale = ResultPrefab.SpriteScale;
        Camera camera = NGUITools.FindCameraForLayer(resultPrefab.layer);
        // Width per marker is the smaller of an even share of the camera's screen width and 1.33
        // sprite widths. Example: a 1000-pixel screen, camera rect width 1 and 10 questions give
        // 100; a sprite scale of 60 gives 79.8, so the width is 79.8.
        float width = Mathf.Min(Screen.width * camera.rect.width / numOfResults, 1.33f * spriteScale.x);

        for (int i = 0; i < numOfResults; i++)
        {
            GameObject instance = NGUITools.AddChild(ResultsPanel, resultPrefab);
            var result = instance.GetComponent<UIQuestionResult>();
            result.ClearResult();

            // x is centred on zero: with 10 markers of width 79.8, i=0 sits at -4.5*79.8 = -359.1
            // and i=9 at +359.1. z is moved 1 below the prefab's local z.
            instance.transform.localPosition = new Vector3((i + 0.5f - 0.5f * numOfResults) * width, 
                                                           instance.transform.localPosition.y, 
                                                           instance.transform.localPosition.z - 1);
            _results.Add(result);
        }
    }
    // -------------------------------------
    #endregion
    // -------------------------------------

    // -------------------------------------
    #region Event handlers
    // -------------------------------------
    protected virtual void OnAnswer(GameObject button)
    {
        // Every collider is disabled, not only the clicked one, so no other answer can be tapped;
        // the matching index goes to Answer.
        for (int i = 0; i < AnswerButtons.Length; i++)
        {
            AnswerButtons[i].collider.enabled = false;
            if (AnswerButtons[i].gameObject == button)
            {
                Answer(i);
            }
        }
    }
    // -------------------------------------
    #endregion
    // -------------------------------------

    // -------------------------------------
    #region Visual updates
    // -------------------------------------
    protected virtual void UpdateAnswerLabels(IList<string> answers, bool immediate)
    {
        // Exactly one answer per label is required (four with the default AnswerButtons); any
        // other count throws before any label changes.
        if (answers.Count != _answerLabels.Length)
        {
            throw new ArgumentException("Invalid number of elements.", "answers");
        }

        // The first pass writes the answer texts and the font colours.
        for (int i = 0; i < _answerLabels.Length; i++)
        {
            UIButton button = AnswerButtons[i].gameObject.GetComponent<UIButton>();
            button.enabled = true;
            button.hover = SelectedFontColor;
            button.defaultColor = NormalFontColor;
            _answerLabels[i].text = answers[i];
            _answerLabels[i].color = NormalFontColor;
        }

        // The second pass sets background colours on each button in AnswerButtons and applies them
        // through UpdateColor, instantly when immediate is true.
        foreach (UIButton button in AnswerButtons)
        {
            button.enabled = false;
            button.hover = SelectedBackgroundColor;
            button.enabled = true;
            button.defaultColor = NormalBackgroundColor;
            button.disabledColor = NormalBackgroundColor;
            button.UpdateColor(true, immediate);
        }
    }

    protected void UpdateQuestionNumberLabel()
    {
        // Increments before formatting, so each call advances the counter, e.g. from 2/10 to 3/10.
        questionNumber++;
        AnsweredQuestionsLabel.text = questionNumber + "/" + NumberOfQuestions;
    }

    protected void UpdateQuestionLabel(string question)
    {
        // A null question shows as an empty label.
        QuestionLabel.text = question ?? string.Empty;
    }

    protected void UpdateResults()
    {
        // Example with 5 markers and 2 results: markers 0 and 1 show correct or wrong, marker 2 is
        // selected as the current question, and markers 3 and 4 are cleared.
        var results = _quiz.Results;
        for (int i = 0; i < results.Count; i++)
        {
            var result = results[i];
            if (result.IsCorrect)
            {
                _results[i].CorrectAnswer();
            }
            else
            {
                _results[i].WrongAnswer();
            }
        }

        int answeredCount = _quiz.Results.Count;
        for (int i = results.Count; i < _results.Count; i++)
        {
            // answeredCount equals results.Count, so this is the marker for the next unanswered question.
            if (i == answeredCount)
            {
                _results[i].SelectQuestion();
            }
            else
            {
                _results[i].ClearResult();
            }
        }
    }

    protected void UpdateTimeLabel(float seconds)
    {
        // Two decimals plus a double-quote mark: 7.5 becomes 7.50", with the decimal separator of
        // the current culture.
        TimeLabel.text = seconds.ToString("N2") + '\"';
    }

    protected void UpdateAccumulatedTimeLabel()
    {
        AccumulatedTimeLabel.text = _quiz.AccumulatedTime.ToString("N2") + '\"';
    }

    public void DisableButtons()
    {
        Debug.Log("DisableButtons");
    }

    public void EnableButtons()
    {
        Debug.Log("EnableButtons");
    }

    // -------------------------------------
    #endregion
    // -------------------------------------
    
    // -------------------------------------
    #region Helper methods
    // -------------------------------------
    protected IEnumerator ShowAnswer(UIButton button, bool show, bool immediate)
    {
        // Immediate mode snaps the button's rotation to the tween's end or start angle without
        // waiting; otherwise the tween plays and the coroutine waits its delay plus duration.
        if (immediate)
        {
            var rotation = button.GetComponent<TweenRotation>(true);
            rotation.ResetToBeginning();
            button.transform.localRotation = Quaternion.Euler(show ? rotation.to : rotation.from);
        }
        else
        {
            var rotation = button.GetComponent<TweenRotation>(true);
            rotation.Play(show);
            yield return new WaitForSeconds(rotation.delay + rotation.duration);
        }
    }

    protected IEnumerator ShowAnswers(bool show, bool immediate)
    {
        // Immediate mode sets every tween's value and collider at once, with no wait.
        if (immediate)
        {
            foreach (UIButton button in AnswerButtons)
            {
                var rotation = button.GetComponent<TweenRotation>();
                rotation.ResetToBeginning();
                rotation.value = Quaternion.Euler(show ? rotation.to : rotation.from);
                button.collider.enabled = show;
            }
        }
        else
        {
            // Only tweens not already at their target angle are played, and the wait is the
            // longest delay plus duration. Example: 0.1+0.3 and 0.2+0.3 wait 0.5 seconds.
            float time = 0.0f;
            foreach (UIButton button in AnswerButtons)
            {
                var rotation = button.GetComponent<TweenRotation>(true);
                button.UpdateColor(show, immediate);
                if (rotation.value != Quaternion.Euler(show ? rotation.to : rotation.from))
                {
                    rotation.Play(show);
                    time = Mathf.Max(time, rotation.delay + rotation.duration);
                }
            }
            if (time > 0.0f)
            {
                yield return new WaitForSeconds(time);
            }
            // Colliders change only after the flips finish, so answers cannot be clicked
            // mid-rotation.
            foreach (UIButton button in AnswerButtons)
            {
                button.collider.enabled = show;
            }
        }
    }

    /// <summary>
    /// Needs _answerLabels and _answerBackgrounds to be filled, as Show does just before calling
    /// it.
    /// </summary>
    protected void ClearAnswerButtons(bool immediate)
    {
        foreach (UILabel label in _answerLabels)
        {
            label.text = string.Empty;
            label.color = NormalFontColor;
        }

        foreach (UISprite sprite in _answerBackgrounds)
        {
            sprite.color = NormalBackgroundColor;
        }

        foreach (UIButton button in AnswerButtons)
        {
            button.defaultColor = NormalBackgroundColor;
            button.disabledColor = NormalBackgroundColor;
            button.UpdateColor(false, immediate);
        }
    }

    protected void ClearTimeLabel()
    {
        TimeLabel.text = string.Empty;
    }
    
    protected virtual IEnumerator ShowCorrectAnswer(IQuizAnswer answer)
    {
        Dictionary<string, string> parameters = m_QuizManager.SetDefaultParameters();

        // Each pass below sets the same status (right, wrong or timed out), which SendEvent
        // sends with the default parameters.
        parameters["estado"] = "timeout";
        // Each button falls into one of four cases: the wrong pick gets error colours; the correct
        // answer gets correct colours; on a timeout every other button gets error colours;
        // otherwise the rest keep normal colours and flip away. Example: correct 2 and picked 0
        // gives 0 error, 2 correct, and 1 and 3 flipped. A timeout with correct 2 gives 2 correct
        // and the others error.
        for (int i = 0; i < AnswerButtons.Length; i++)
        {
            UIButton button = AnswerButtons[i];
            UILabel label = _answerLabels[i];
            button.gameObject.GetComponent<UIButton>().enabled = false;
            if (answer.SelectedAnswer == i && !answer.IsCorrect)
            {
                button.defaultColor = ErrorBackgroundColor;
                button.disabledColor = ErrorBackgroundColor;
                label.color = ErrorFontColor;
            }
            else if (answer.CorrectAnswer == i)
            {
                button.defaultColor = CorrectBackgroundColor;
                button.disabledColor = CorrectBackgroundColor;
                label.color = CorrectFontColor;
            }
            else if (answer.SelectedAnswer < 0)
            {
                button.defaultColor = ErrorBackgroundColor;
                button.disabledColor = ErrorBackgroundColor;
                label.color = ErrorFontColor;
            }
            else
            {
                button.defaultColor = NormalBackgroundColor;
                button.disabledColor = NormalBackgroundColor;
                // Only the unpicked, incorrect buttons of a real answer flip away, leaving the
                // pick and the right answer in view.
                ShowAnswer(button, false, false).BeginCoroutine();
            }

            // Depends on the answer, not the button: a correct pick sets one status and the
            // correct sound; a wrong pick or a timeout (SelectedAnswer below 0) sets another
            // status with the wrong sound.
            if (answer.IsCorrect)
            {
                parameters["estado"] = "acierto";
                GetComponent<AudioSource>().Stop();
                GetComponent<AudioSource>().clip = CorrectAnswerSound;
                GetComponent<AudioSource>().Play();
            }
            else
            {
                parameters["estado"] = answer.SelectedAnswer < 0 ? "timeout" : "error";
                GetComponent<AudioSource>().Stop();
                GetComponent<AudioSource>().clip = WrongAnswerSound;
                GetComponent<AudioSource>().Play();
            }

            button.UpdateColor(false, false);
        }
        // The event name carries the question counter, e.g. questionNumber 3 sends Game_Preg3.
        MonoBehaviourSingleton<Analytics>.Instance.SendEvent("Game_Preg"+questionNumber.ToString(), parameters, false);
        // Keeps the coloured result on screen for a second before ShowAnswer loads the next
        // question.
        yield return new WaitForSeconds(1.0f);
    }

    protected virtual void ToggleSelectedAnswer(int selectedAnswer)
    {
        for (int i = 0; i < AnswerButtons.Length; i++)
        {
            UIButton button = AnswerButtons[i];
            UILabel label = _answerLabels[i];

            // The pick is recognised by its disabledColor: a button already showing
            // SelectedBackgroundColor goes back to normal, and any other becomes selected. All
            // other buttons are reset, so -1, as on a timeout, leaves every button normal.
            if (selectedAnswer == i)
            {
                if (button.disabledColor == SelectedBackgroundColor)
                {
                    button.defaultColor = NormalBackgroundColor;
                    button.disabledColor = NormalBackgroundColor;
                    label.color = NormalFontColor;
                }
                else
                {
                    button.defaultColor = SelectedBackgroundColor;
                    button.disabledColor = SelectedBackgroundColor;
                    label.color = SelectedFontColor;
                }
            }
            else
            {
                button.defaultColor = NormalBackgroundColor;
                button.disabledColor = NormalBackgroundColor;
                label.color = NormalFontColor;
            }

            button.UpdateColor(false, false);
        }
    }

    protected virtual IEnumerator ShowAnswer(int selectedAnswer)
    {
        // Cleared first, so a previous question's answer cannot end the wait below.
        _lastAnswer = null;
        ToggleSelectedAnswer(selectedAnswer);
        
        while (_lastAnswer == null)
        {
            yield return null;
        }

        // After the result display the next question is loaded; markers and accumulated time are
        // refreshed once LoadNextQuestion returns.
        yield return ShowCorrectAnswer(_lastAnswer).BeginCoroutine();
        _quiz.LoadNextQuestion();
        UpdateResults();
        UpdateAccumulatedTimeLabel();
    }

    protected virtual IEnumerator FinishLoadingQuestion(IQuizQuestion q)
    {
        // Previous answers flip away before the question changes.
        yield return ShowAnswers(false, false).BeginCoroutine();
        
        if (QuestionRoot != null)
        {
            // Before the first question there is nothing to slide out, so the content stays hidden
            // and silent during the outgoing slide.
            bool visible = _quiz.AnsweredQuestions > 0;

            foreach (Transform t in QuestionRoot.transform)
            {
                t.gameObject.SetActive(visible);
            }
            
            // The old question slides 475 units left. After that duration the new text is set
            // while off screen, and the question slides in from 475 units right to the centre.
            QuestionTweenPosition.ResetToBeginning();
            QuestionTweenPosition.from = Vector3.zero;
            QuestionTweenPosition.to = new Vector3(-475.0f, 0.0f, 0.0f);
            QuestionTweenPosition.delay = 0.0f;
            QuestionTweenPosition.Play(true);
            
            if (visible && QuestionTweenPosition.audio != null)
            {
                QuestionTweenPosition.audio.Play();
            }
            
            yield return new WaitForSeconds(QuestionTweenPosition.duration);
            
            
            foreach (Transform t in QuestionRoot.transform)
            {
                t.gameObject.SetActive(true);
            }
            UpdateQuestionNumberLabel();
            UpdateQuestionLabel(q.Question);
            UpdateTimeLabel(q.TimeToAnswer);
            
            QuestionTweenPosition.ResetToBeginning();
            QuestionTweenPosition.from = new Vector3(475.0f, 0.0f, 0.0f);
            QuestionTweenPosition.to = Vector3.zero;
            QuestionTweenPosition.delay = 0.0f;
            QuestionTweenPosition.Play(true);

            if (QuestionTweenPosition.audio != null)
            {
                QuestionTweenPosition.audio.Play();
            }
            
            yield return new WaitForSeconds(QuestionTweenPosition.duration);
        }
        else
        {
            // Without QuestionRoot the text is set at once, with no slide.
            UpdateQuestionLabel(q.Question);
            UpdateTimeLabel(q.TimeToAnswer);
        }
        
        // Labels are filled while the buttons are still flipped away, then flipped in with the
        // slider sound.
        UpdateAnswerLabels(_quiz.CurrentQuestion.Answers, true);
        GetComponent<AudioSource>().clip = SliderAnswerSound;
        GetComponent<AudioSource>().Play();
        yield return ShowAnswers(true, false).BeginCoroutine();
        yield return new WaitForSeconds(0.5f);
        
        // The timer starts only after the answers are fully shown plus half a second, so answer
        // time excludes the animations.
        _quiz.StartTimer();
        GetComponent<AudioSource>().Stop();
        GetComponent<AudioSource>().clip = CountdownSound;
        GetComponent<AudioSource>().Play();

        for (int i = 0; i < AnswerButtons.Length; i++)
        {
            // Clicks are accepted only from this point on. Answer or OnTimeout removes the handlers again.
            UIEventListener.Get(AnswerButtons[i].gameObject).onClick += OnAnswer;
        }
    }

    protected virtual IEnumerator FinishQuiz()
    {
        // Waits a second so the last result stays visible, raises OnQuizCompleted with the
        // finished quiz, then after another second flips the answer buttons back in.
        yield return new WaitForSeconds(1.0f);
        OnQuizCompleted(_quiz);
        yield return new WaitForSeconds(1.0f);
        ShowAnswers(true, false).BeginCoroutine();
    }
    // -------------------------------------
    #endregion
    // -------------------------------------

    // -------------------------------------
    #region Event handlers (Quiz)
    // -------------------------------------
    protected void OnQuestionAnswered(Quiz quiz)
    {
        // Events from any quiz other than the panel's own are ignored.
        if (quiz == _quiz)
        {
            // Ends the wait in ShowAnswer.
            _lastAnswer = quiz.LastAnswer;
        }
    }

    protected void OnQuestionLoaded(Quiz quiz)
    {
        if (quiz != null && quiz == _quiz)
        {
            // Each loaded question starts its own reveal coroutine.
            FinishLoadingQuestion(quiz.CurrentQuestion).BeginCoroutine();
        }
    }

    protected void OnComplete(Quiz quiz)
    {
        if (quiz == _quiz)
        {
            FinishQuiz().BeginCoroutine();
        }
    }

    protected virtual void OnRemainingTimeUpdated(Quiz quiz)
    {
        // RemainingTime is nullable; a null value leaves the label unchanged.
        if (quiz != null && quiz == _quiz &&
            quiz.RemainingTime != null)
        {
            UpdateTimeLabel(quiz.RemainingTime.Value);
        }
    }

    protected void OnTimeout(Quiz quiz)
    {
        if (quiz != null && quiz == _quiz)
        {
            // Applies the same lock-out as a click, with colliders off and handlers removed, then
            // passes -1 as the selection so the buttons get the timed-out colouring.
            for (int i = 0; i < AnswerButtons.Length; i++)
            {
                AnswerButtons[i].collider.enabled = false;
                UIEventListener.Get(AnswerButtons[i].gameObject).onClick -= OnAnswer;
            }
            ShowAnswer(-1).BeginCoroutine();
        }
    }
    // -------------------------------------
    #endregion
    // -------------------------------------

    // -------------------------------------
    #region Callbacks (to bypass UIEventListener restrictions)
    // -------------------------------------
    protected void Answer0()
    {
        // These fixed-index entry points are for callbacks that cannot pass an argument; each
        // forwards its button index to Answer.
        Answer(0);
    }

    protected void Answer1()
    {
        Answer(1);
    }

    protected void Answer2()
    {
        Answer(2);
    }

    protected void Answer3()
    {
        Answer(3);
    }
    // -------------------------------------
    #endregion
    // -------------------------------------
}
