/*
 * Runs a timed quiz against a question repository and reports progress through events. StartQuiz
 * resets all state and must come first, since LoadNextQuestion and Answer start coroutines that
 * ask _repository for the next question or the correct answer. StartTimer opens the answer window:
 * setting IsExpectingAnswer subscribes Update and the pause handler to global events, so the
 * countdown runs only while an answer is expected, and reaching zero answers -1 as a timeout. Each
 * recorded answer becomes a QuizAnswer in _results, from which AccumulatedTime, LastAnswer and
 * Results are read. A round goes LoadNextQuestion, StartTimer, Answer, then LoadNextQuestion
 * again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BRANOLIO.Extensions.UnityEngine;
using UnityEngine;

public class Quiz : IQuiz
{
    protected int _currentQuestionIndex;
    protected float _remainingTime;
    protected IQuestionRepository _repository;
    private bool _isExpectingAnswer;
    /// <summary>
    /// Real time at which the application was paused; on resume the paused span is charged to the
    /// countdown.
    /// </summary>
    protected float pauseStartTime;
    protected List<IQuizAnswer> _results = new List<IQuizAnswer>();

    public event OnQuestionLoadedDelegate OnQuestionLoaded;
    public event OnQuestionAnsweredDelegate OnQuestionAnswered;
    public event OnQuizCompletedDelegate OnQuizCompleted;
    public event OnRemainingTimeUpdatedDelegate OnRemainingTimeUpdated;
    public event OnTimeoutDelegate OnTimeout;

    /// <summary>
    /// Sums the time left on correct answers only, skipping null entries: correct with 4.5 s and 2
    /// s left plus a wrong one with 7 s left gives 6.5.
    /// </summary>
    public float AccumulatedTime
    {
        get
        {
            float result = 0;
            foreach (IQuizAnswer answer in _results)
            {
                if (answer != null && answer.IsCorrect)
                {
                    result += answer.RemainingTime;
                }
            }
            return result;
        }
    }

    public IQuizQuestion CurrentQuestion { get; protected set; }

    public int Id { get; protected set; }

    public bool IsComplete { get; protected set; }

    public bool IsExpectingAnswer
    {
        get { return _isExpectingAnswer; }
        // Setting false removes both handlers, so the countdown stops as soon as an answer arrives
        // or time runs out.
        protected set
        {
            _isExpectingAnswer = value;

            if (value)
            {
                MonoBehaviourExtensions.OnUpdate += Update;
                MonoBehaviourExtensions.OnApplicationPauseEvent += OnApplicationPaused;
            }
            else
            {
                MonoBehaviourExtensions.OnUpdate -= Update;
                MonoBehaviourExtensions.OnApplicationPauseEvent -= OnApplicationPaused;
            }
        }
    }

    public IQuizAnswer LastAnswer
    {
        get
        {
            if (_results.Count > 0)
            {
                return _results[_results.Count - 1];
            }

            return null;
        }
    }
    /// <summary>
    /// Null unless a question is loaded and its timer is running.
    /// </summary>
    public float? RemainingTime
    {
        get
        {
            return (CurrentQuestion != null && IsExpectingAnswer) ? (float?)_remainingTime : null;
        }
    }

    /// <summary>
    /// Wraps the live list, so callers see later answers too but cannot change them.
    /// </summary>
    public System.Collections.ObjectModel.ReadOnlyCollection<IQuizAnswer> Results
    {
        get { return new System.Collections.ObjectModel.ReadOnlyCollection<IQuizAnswer>(_results); }
    }

    public int AnsweredQuestions
    {
        get { return _results.Count; }
    }

    public virtual void Answer(int selectedAnswer)
    {
        // Stops the countdown at once, before the coroutine asks the repository for the correct
        // answer.
        IsExpectingAnswer = false;
        CoroutineExtensions.BeginCoroutine(CheckAnswer(selectedAnswer));
    }

    public virtual void LoadNextQuestion()
    {
        // LoadQuestion fetches nothing while a question is still current, so this has no effect
        // until the previous answer has been recorded.
        CoroutineExtensions.BeginCoroutine(LoadQuestion());
    }

    public virtual void StartQuiz(IQuestionRepository repository)
    {
        if (repository == null)
        {
            throw new ArgumentNullException("repository");
        }

        Id = repository.QuizId;
        CurrentQuestion = null;
        IsComplete = false;
        // Removes any handlers left from a previous quiz, so the countdown stays off until
        // StartTimer.
        IsExpectingAnswer = false;
        _currentQuestionIndex = -1;
        _repository = repository;
        _results.Clear();
    }

    public virtual void StartTimer()
    {
        // Ignored with no question or while the timer already runs, so a repeated call doesn't
        // restart the countdown.
        if (CurrentQuestion != null && !IsExpectingAnswer)
        {
            IsExpectingAnswer = true;
            // The countdown starts from the question's own time limit.
            _remainingTime = CurrentQuestion.TimeToAnswer;
        }
    }

    #region Protected Methods

    protected virtual IEnumerator LoadQuestion()
    {
        if (CurrentQuestion == null)
        {
            yield return CoroutineExtensions.BeginCoroutine(_repository.RetrieveNextQuestion(delegate(IQuizQuestion question)
                {
                    if (question != null)
                    {
                        CurrentQuestion = question;

                        if (OnQuestionLoaded != null)
                        {
                            OnQuestionLoaded(this);
                        }
                    }
                    else
                    {
                        // A null question from the repository means there are no more; the quiz is
                        // marked complete instead of loading.
                        CurrentQuestion = null;
                        IsComplete = true;

                        if (OnQuizCompleted != null)
                        {
                            OnQuizCompleted(this);
                        }
                    }
                }));
        }
    }

    protected virtual IEnumerator CheckAnswer(int selectedAnswer)
    {
        if (CurrentQuestion != null)
        {
            IsExpectingAnswer = false;

            yield return CoroutineExtensions.BeginCoroutine(_repository.RetrieveCorrectAnswer(CurrentQuestion, delegate(IQuizQuestion question, int correctAnswer)
                {
                    // A second answer given while the correct one was fetched finds the question
                    // already answered, and is not recorded.
                    if (CurrentQuestion != question)
                    {
                        return;
                    }

                    // Clearing the question before recording lets LoadQuestion fetch the next one
                    // and makes a late second callback fail the check above.
                    CurrentQuestion = null;
                    // _remainingTime no longer changes here because Update stopped; after a
                    // timeout it is exactly 0 with a selection of -1, the pair QuizAnswer
                    // requires.
                    _results.Add(new QuizAnswer(question, correctAnswer, selectedAnswer, DateTime.Now, _remainingTime));

                    if (OnQuestionAnswered != null)
                    {
                        OnQuestionAnswered(this);
                    }
                }));
        }
    }

    protected virtual void Update(float dt)
    {
        if (CurrentQuestion != null && IsExpectingAnswer)
        {
            // Clamping makes a large step end at exactly 0: a 30 s step against 12 s left gives 0,
            // not -18, so the equality test below fires.
            _remainingTime = Mathf.Max(0, _remainingTime - dt);

            if (OnRemainingTimeUpdated != null)
            {
                OnRemainingTimeUpdated(this);
            }

            if (_remainingTime == 0)
            {
                // The window closes before OnTimeout and Answer(-1), so the timeout is raised only
                // once.
                IsExpectingAnswer = false;

                if (OnTimeout != null)
                {
                    OnTimeout(this);
                }

                Answer(-1);
            }
        }
    }

    protected virtual void OnApplicationPaused(bool paused)
    {
        float now = Time.realtimeSinceStartup;

        if (paused)
        {
            pauseStartTime = now;
        }
        else
        {
            // The paused span is applied as one step, so time spent paused counts against the
            // player: paused at 100.0 s and resumed at 103.5 s takes 3.5 s off.
            Update(now - pauseStartTime);
        }
    }

    #endregion Protected Methods
}
