using System.Collections.ObjectModel;

/// <summary>
/// A multiple-choice question with its time limit and category.
/// </summary>
public interface IQuizQuestion
{
	int Id { get; }

	string Question { get; }

	ReadOnlyCollection<string> Answers { get; }

	float TimeToAnswer { get; }

	int TypeId { get; }

	int SubtypeId { get; }
}
