using System.Collections;
using UnityEngine;


/// <summary>
/// Serves made-up questions for testing. The correct answer is written into the question text, and
/// RetrieveCorrectAnswer reads it back from there.
/// </summary>
public class RandomQuestionGenerator : IQuestionRepository
{
    public RandomQuestionGenerator(int numberOfQuestions)
    {
        this.QuizId = 1;
        _numberOfQuestions = numberOfQuestions;
        _nextQuestion = 0;
    }

    protected int _numberOfQuestions;

    protected int _nextQuestion;

    /// <summary>
    /// Gets the identification number of the quiz that will be generated.
    /// </summary>
    /// <value>The quiz identification number.</value>
    public int QuizId { get; protected set; }

    /// <summary>
    /// Gets the next question.
    /// </summary>
    /// <returns><c>null</c> if no more questions are available, an instance otherwise.</returns>
    public virtual IEnumerator RetrieveNextQuestion(NextQuestionCallback callback)
    {
        if (callback != null)
        {
            // Waits one frame before answering, so the callback is never called in the same frame
            // as the request.
            yield return null;

            if (_nextQuestion < _numberOfQuestions)
            {
                // Picks a value from 0 to 3, since the upper bound of the integer Random.Range is
                // excluded.
                int answer = Random.Range(0,4);
                _nextQuestion ++;
                // Ids are random from 1 to 1499 and may repeat.
                callback(new QuizQuestion(Random.Range(1,1500), 
                                          "Test Question (the right answer is: "+(answer+1)+").", 
                                          new string[] { "Answer 1", "Answer 2", "Answer 3", "Answer 4" }, 
                                          10.0f, 1, 1));
            }
            else
            {
                callback(null);
            }
        }
    }

    /// <summary>
    /// Retrieves the number of questions available.
    /// </summary>
    /// <remarks>The value returned can be different of the actual number of questions available because the amount
    /// of questions disponibles can change becuase of some external factors or because new questions are added while
    /// retrieving questions, etc.</remarks>
    /// <returns>An integer greater or equal to zero.</returns>
    public IEnumerator RetrieveNumberOfQuestions(NumberOfQuestionsCallback onComplete, NumberOfQuestionsError onError)
    {
        if (onComplete != null)
        {
            yield return null;
            onComplete(Mathf.Max(0, _numberOfQuestions));
        }
    }

    /// <summary>
    /// Gets the index of the correct answer for a question.
    /// </summary>
    /// <param name="question">Question.</param>
    /// <returns>An integer greater or equal to zero; -1 if it could not be retrieved.</returns>
    public IEnumerator RetrieveCorrectAnswer(IQuizQuestion question, CorrectAnswerCallback callback)
    {
        // With no callback, nothing runs and no frame is waited.
        if (callback != null && question != null && !string.IsNullOrEmpty(question.Question))
        {
            yield return null;
            string questionText = question.Question;
            try
            {
                // Reads the single digit three characters from the end, as in "...is: 3).", and
                // turns it into a zero-based index. Text in any other form throws, and then the
                // callback is never called.
                int answer = int.Parse(questionText.Substring(questionText.Length - 3, 1)) - 1;
                callback(question, answer);
            }
            catch
            {
            }
        }
    }
}
