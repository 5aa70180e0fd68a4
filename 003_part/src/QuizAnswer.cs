/*
 * Holds one answered question, validated in the constructor: the correct answer must index into
 * the question's answers, the selection must be below that count, and a negative selection,
 * meaning a timeout, requires zero remaining time; answered questions require a remaining time of
 * zero or more.
 */
using System;
using UnityEngine;

public class QuizAnswer : IQuizAnswer
{
    public QuizAnswer(IQuizQuestion question, int correctAnswer, int selectedAnswer, DateTime date, float remainingTime)
    {
        if (question == null)
        {
            throw new ArgumentNullException("question");
        }

        if (correctAnswer < 0 || correctAnswer >= question.Answers.Count)
        {
            throw new ArgumentOutOfRangeException("correctAnswer");
        }

        if (selectedAnswer >= question.Answers.Count)
        {
            throw new ArgumentOutOfRangeException("selectedAnswer");
        }

        // Any negative selection is a timeout: -1 with 0.0 s left is accepted, while -1 with 2.0 s
        // left throws.
        if (selectedAnswer < 0)
        {
            if (!Mathf.Approximately(remainingTime, 0))
            {
                throw new ArgumentException(@"The ""selected answer"" and the ""remainingTime"" have inconsistent values.");
            }
        }
        else if (remainingTime < 0)
        {
            throw new ArgumentException(@"The remaining time must have a positive value.", "remainingTime");
        }

        CorrectAnswer = correctAnswer;
        Question = question;
        Date = date;
        RemainingTime = remainingTime;
        SelectedAnswer = selectedAnswer;
    }

    public int CorrectAnswer { get; protected set; }

    public DateTime Date { get; protected set; }

    /// <summary>
    /// A timeout is never correct, because CorrectAnswer is checked to be at least 0.
    /// </summary>
    public bool IsCorrect { get { return this.SelectedAnswer == this.CorrectAnswer; } }

    public IQuizQuestion Question { get; protected set; }

    public float RemainingTime { get; protected set; }

    public int SelectedAnswer { get; protected set; }

    public bool Timeout { get { return this.SelectedAnswer < 0; } }
}
