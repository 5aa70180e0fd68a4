using System.Collections.ObjectModel;

/// <summary>
/// A quiz as its score reads it: an id and the answers given so far.
/// </summary>
public interface IQuiz
{
	int Id { get; }

	ReadOnlyCollection<IQuizAnswer> Results { get; }
}

/// <summary>
/// Events of a running quiz; each is raised with the quiz itself.
/// </summary>
public delegate void OnQuestionLoadedDelegate(Quiz quiz);

public delegate void OnQuestionAnsweredDelegate(Quiz quiz);

public delegate void OnQuizCompletedDelegate(Quiz quiz);

public delegate void OnRemainingTimeUpdatedDelegate(Quiz quiz);

public delegate void OnTimeoutDelegate(Quiz quiz);
