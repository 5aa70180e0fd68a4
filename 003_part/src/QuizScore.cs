using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;
using BRANOLIO.Extensions.MiniJSON;


/// <summary>
/// Scores a finished quiz from its results. Every property is worked out again on each read, so the
/// values always follow the current contents of the quiz's Results.
/// </summary>
public class QuizScore
{
    public QuizScore(IQuiz quiz)
    {
        _quiz=quiz;
    }

    protected IQuiz _quiz;

    /// <summary>
    /// Points given for each correct answer.
    /// </summary>
    protected int _correctAnswerFactor = 20;

    /// <summary>
    /// Points given for each whole second left on correct answers.
    /// </summary>
    protected int _timeFactor = 1;

    protected static readonly string AchievementsJsonProperty = "Achievements";

    protected static readonly string AnswerJsonProperty = "Answer";

    protected static readonly string AnswerDateJsonProperty = "Date";

    protected static readonly string AnswerTimeJsonProperty = "Time";

    protected static readonly string BaseScoreJsonProperty = "Points";

    protected static readonly string BonusScoreJsonProperty = "Bonus";

    protected static readonly string CorrectAnswerJsonProperty = "Correct";

    protected static readonly string DateJsonProperty = "Date";

    protected static readonly string QuestionIdJsonProperty = "ID";

    protected static readonly string QuestionsJsonProperty = "Answers";

    protected static readonly string QuizIdJsonProperty = "IDGame";

    protected static readonly string TotalScoreJsonProperty = "Total";

    protected static readonly string SubTypeJsonProperty = "Subtype";

    protected static readonly string TypeJsonProperty = "Type";
		
    /// <summary>
    /// Gets the total time saved between questions.
	/// Se entiende como cuenta atras lo que queda de tiempo tras haber contestado la pregunta correctamente.
	/// Para el caso de fallos, el Total de segundos restantes es cero
    /// </summary>
    /// <value>The total time saved between questions.</value>
    public float AccumulatedTime
    {
        get
        {
            float accumTime = 0;
            foreach (IQuizAnswer answer in _quiz.Results)
            {
                if (answer.IsCorrect) 
                {
					// Time left on a wrong answer never counts, so the bonus only rewards fast
					// correct answers.
					accumTime+= answer.RemainingTime;
				}
            }
            return accumTime;
        }
    }

    /// <summary>
    /// Gets the base score.
	/// Suma de Aciertos * 20
    /// </summary>
    /// <value>The base score.</value>
    public int BaseScore
    {
        get
        {
            return CorrectAnswers * _correctAnswerFactor;
        }
    }

    /// <summary>
    /// Gets the number of correct answers.
    /// </summary>
    /// <value>The number of correct answers.</value>
    public int CorrectAnswers
    {
        get
        {
            int correct = 0;
            foreach (IQuizAnswer answer in _quiz.Results)
            {
                if (answer.IsCorrect)
                    correct++;
            }
            return correct;
        }
    }

    /// <summary>
    /// Gets the maximum base score that the player can receive.
	/// Máximo de respuestas para sumar los 20 puntos de cada una.
    /// </summary>
    /// <value>The base score.</value>
    public int MaxBaseScore
    {
        get
        {
            // Assumes every question in Results could have been answered correctly. For example,
            // 10 results give 200 points.
            return _correctAnswerFactor*_quiz.Results.Count;
        }
    }

    /// <summary>
    /// Gets the maximum time bonus that the player can receive.
	/// Es el MaxTiempo por preguntas * TimeFactor (1, pero se le puede alterar)
    /// </summary>
    /// <value>The maximum time bonus.</value>
    public int MaxTimeBonus
    {
        get
        {
            float seconds = 0;
            foreach (IQuizAnswer answer in _quiz.Results)
            {
                seconds += answer.Question.TimeToAnswer;
            }
            // The times are summed first and floored once. For example, 9.6 + 9.6 gives 19 rather
            // than 18.
            return( Mathf.FloorToInt(seconds)*this._timeFactor);
        }
    }

    /// <summary>
    /// Gets the maximum score that the player can receive.
    /// </summary>
    /// <value>The maximum score.</value>
    public int MaxTotalScore
    {
        get
        {
            return MaxBaseScore + MaxTimeBonus;
        }
    }

    /// <summary>
    /// Gets the results to this score.
    /// </summary>
    /// <value>The results.</value>
    public ReadOnlyCollection<IQuizAnswer> Results
    {
        get
        {
            return _quiz.Results;
        }
    }

    /// <summary>
    /// Gets the time bonus for this score.
    /// </summary>
    /// <value>The time bonus.</value>
    public int TimeBonus
    {
        get
        {
            // Flooring the total rather than each answer means fractions carry over. For example,
            // 3.5 + 2.7 = 6.2, which gives a bonus of 6.
            return (Mathf.FloorToInt(AccumulatedTime)*this._timeFactor);
        }
    }

    /// <summary>
    /// Gets the total score.
    /// </summary>
    /// <value>The total score.</value>
    public int TotalScore
    {
        get
        {
            // For example, 7 correct answers with 23.4 seconds saved give 140 + 23 = 163.
            return BaseScore + TimeBonus;
        }
    }

    /// <summary>
    /// Converts a score to its JSON equivalent.
    /// </summary>
    /// <param name="score">Score object to convert.</param>
    /// <returns>A JSON object.</returns>
    public static Dictionary<string, object> ToJson(QuizScore score)
    {
        // A null score produces an empty object rather than null.
        Dictionary<string, object> json = new Dictionary<string, object>();
        if (score != null)
        {
            var answers = new List<object>();
            foreach (IQuizAnswer answer in score.Results)
            {
                var AnswerSelected = new Dictionary<string, object>();
                AnswerSelected[QuestionIdJsonProperty] = answer.Question.Id;
                /* SI BIEN NECESITAMOS QUE EL JSON CONTENGA QUESTION ID, NECESITAMOS TAMBIÉN “TYPE” Y “SUBTYPE”*/
                AnswerSelected[TypeJsonProperty]=answer.Question.TypeId;
                AnswerSelected[SubTypeJsonProperty]=answer.Question.SubtypeId;
                AnswerSelected[CorrectAnswerJsonProperty] = answer.IsCorrect?1:0;
                AnswerSelected[AnswerDateJsonProperty] = SystemJsonExtensions.ToString(answer.Date.ToUniversalTime());
				// An index outside the answer list means no answer was chosen. An empty answer is
				// then sent, and the full time limit is reported as used.
				if (answer.SelectedAnswer>=0 && answer.SelectedAnswer<answer.Question.Answers.Count) {
	                AnswerSelected[AnswerJsonProperty] = answer.Question.Answers[answer.SelectedAnswer];
					// Time used equals the limit minus the time left, written with two decimals.
					// For example, 10 - 6.25 gives "6.25". The format follows the current culture,
					// so the decimal mark may be a comma.
					AnswerSelected[AnswerTimeJsonProperty] = (answer.Question.TimeToAnswer-answer.RemainingTime).ToString("0.00");
				} else {
					AnswerSelected[AnswerJsonProperty] = string.Empty;
					AnswerSelected[AnswerTimeJsonProperty] = answer.Question.TimeToAnswer.ToString("0.00");
				}
                answers.Add(AnswerSelected);
            }
            json[QuizIdJsonProperty] = score._quiz.Id;
            json[QuestionsJsonProperty] = answers;
            json[BonusScoreJsonProperty] = score.TimeBonus;
            json[BaseScoreJsonProperty] = score.BaseScore;
            json[TotalScoreJsonProperty] = score.TotalScore;
            // The key is always sent, with a null value.
            json[AchievementsJsonProperty] = null;
            json[DateJsonProperty] = SystemJsonExtensions.ToString(DateTime.UtcNow);
        }
        return json;
    }
}
