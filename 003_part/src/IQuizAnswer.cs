using System;

/// <summary>
/// One answered question; a negative selected answer means the time ran out.
/// </summary>
public interface IQuizAnswer
{
	int CorrectAnswer { get; }

	DateTime Date { get; }

	bool IsCorrect { get; }

	IQuizQuestion Question { get; }

	float RemainingTime { get; }

	int SelectedAnswer { get; }
}
