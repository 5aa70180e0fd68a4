using System;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using Xunit;

/// <summary>
/// The quiz rules: a Quiz fed by RandomQuestionGenerator, run frame by frame, and its QuizScore.
/// </summary>
[Collection("PlayerLoop")]
public class QuizTests : IDisposable
{
	readonly Quiz _quiz = new Quiz();
	int _timeouts;

	public QuizTests()
	{
		PlayerLoop.Reset();
		PlayerLoop.ClockSpeed = 1;
		_quiz.OnTimeout += q => _timeouts++;
		_quiz.StartQuiz(new RandomQuestionGenerator(3));
	}

	public void Dispose()
	{
		PlayerLoop.ClockSpeed = 1;
		PlayerLoop.Reset();
	}

	/// <summary>Runs frames until the condition holds (at most 5 s of real time).</summary>
	static void StepUntil(Func<bool> condition)
	{
		Stopwatch watch = Stopwatch.StartNew();
		while (!condition())
		{
			Assert.True(watch.Elapsed < TimeSpan.FromSeconds(5), "condition not reached");
			PlayerLoop.Step();
		}
	}

	/// <summary>Loads the next question and starts its clock; returns its right answer.</summary>
	int NextQuestion()
	{
		_quiz.LoadNextQuestion();
		StepUntil(() => _quiz.CurrentQuestion != null);
		_quiz.StartTimer();
		string text = _quiz.CurrentQuestion.Question;
		return int.Parse(text.Substring(text.Length - 3, 1)) - 1;
	}

	void AnswerAndWait(int answer)
	{
		int answered = _quiz.AnsweredQuestions;
		_quiz.Answer(answer);
		StepUntil(() => _quiz.AnsweredQuestions == answered + 1);
	}

	[Fact]
	public void RightWrongAndTimedOutAnswersMakeTheScore()
	{
		int right = NextQuestion();
		Assert.Equal(10f, _quiz.RemainingTime);
		AnswerAndWait(right);
		Assert.True(_quiz.LastAnswer.IsCorrect);
		Assert.Equal(10f, _quiz.LastAnswer.RemainingTime);

		// A tap on the right answer while the wrong one is checked is not recorded.
		right = NextQuestion();
		_quiz.Answer((right + 1) % 4);
		AnswerAndWait(right);
		Assert.Equal(2, _quiz.AnsweredQuestions);
		Assert.False(_quiz.LastAnswer.IsCorrect);
		Assert.Equal(right, _quiz.LastAnswer.CorrectAnswer);

		// The third question is left alone until its 10 s run out (at 200x speed).
		NextQuestion();
		PlayerLoop.ClockSpeed = 200;
		StepUntil(() => _quiz.AnsweredQuestions == 3);
		Assert.Equal(1, _timeouts);
		Assert.Equal(-1, _quiz.LastAnswer.SelectedAnswer);
		Assert.Equal(0f, _quiz.LastAnswer.RemainingTime);
		Assert.False(_quiz.LastAnswer.IsCorrect);

		bool completed = false;
		_quiz.OnQuizCompleted += q => completed = true;
		_quiz.LoadNextQuestion();
		StepUntil(() => completed);
		Assert.True(_quiz.IsComplete);

		// One right answer with the whole 10 s left: 20 points and 10 bonus.
		QuizScore score = new QuizScore(_quiz);
		Assert.Equal(1, score.CorrectAnswers);
		Assert.Equal(20, score.BaseScore);
		Assert.Equal(10, score.TimeBonus);
		Assert.Equal(30, score.TotalScore);
		Assert.Equal(60 + 30, score.MaxTotalScore);
	}

	[Fact]
	public void AQuestionFromTheServerKeepsItsSecondsToAnswerGivenAsAWholeNumber()
	{
		var json = (Dictionary<string, object>)MiniJSON.Json.Deserialize("{\"ID\": 10, \"Type\": 3, \"Subtype\": 1, \"Text\": \"Vocabulary\", \"Title\": \"A hat-trick?\", \"time_to_answer\": 15, \"Posibilities\": [\"Yes\", \"No\"]}");
		Assert.Equal(15f, QuizQuestion.FromJson(json).TimeToAnswer);
	}

	[Fact]
	public void TheClockRunsOnlyWhileAnAnswerIsExpected()
	{
		int right = NextQuestion();
		PlayerLoop.ClockSpeed = 50;
		StepUntil(() => _quiz.RemainingTime < 7.5f);
		AnswerAndWait(right);
		float left = _quiz.LastAnswer.RemainingTime;
		Assert.InRange(left, 0.01f, 7.5f);
		Assert.Null(_quiz.RemainingTime);
		Assert.Equal(0, _timeouts);

		// Frames between questions take nothing off the answer already given.
		for (int i = 0; i < 10; i++)
		{
			PlayerLoop.Step();
		}
		Assert.Equal(left, _quiz.Results[0].RemainingTime);
		Assert.Equal((int)left, new QuizScore(_quiz).TimeBonus);
	}
}
