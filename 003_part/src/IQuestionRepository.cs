using System.Collections;

/// <summary>
/// Receives the next question, or <c>null</c> when no more questions are left.
/// </summary>
public delegate void NextQuestionCallback(IQuizQuestion question);

public delegate void NumberOfQuestionsCallback(int count);

public delegate void NumberOfQuestionsError(JsonError error);

public delegate void CorrectAnswerCallback(IQuizQuestion question, int correctAnswer);

/// <summary>
/// Source of the questions of one quiz; each method is a coroutine that answers through its callback.
/// </summary>
public interface IQuestionRepository
{
	int QuizId { get; }

	IEnumerator RetrieveNextQuestion(NextQuestionCallback callback);

	IEnumerator RetrieveNumberOfQuestions(NumberOfQuestionsCallback onComplete, NumberOfQuestionsError onError);

	IEnumerator RetrieveCorrectAnswer(IQuizQuestion question, CorrectAnswerCallback callback);
}
