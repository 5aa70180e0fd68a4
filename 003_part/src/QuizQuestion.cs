using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using BRANOLIO.Extensions.MiniJSON;


/// <summary>
/// Representation of a question in a quiz.
/// </summary>
public class QuizQuestion : IQuizQuestion
{
    #region Constructors
    
    /// <summary>
    /// Creates a new instance.
    /// </summary>
    /// <param name="id">The identification number.</param>
    /// <param name="question">The question.</param>
    /// <param name="answers">The posible answers.</param>
    /// <param name="timeToAnswer">The time the user has to answers the question.</param>
    /// <exception cref="ArgumentNullException">If the given question is <c>null</c>.</exception>
    /// <exception cref="ArgumentException">If the given question is empty.</exception>
    /// <exception cref="ArgumentNullException">If the given collection is <c>null</c>.</exception>
    /// <exception cref="ArgumentException">If at least one given answer is <c>null</c> or empty.</exception>
    public QuizQuestion(int id, string question, IEnumerable<string> answers, float timeToAnswer, int typeId, int subtypeId)
    {
        if (question == null)
            throw new ArgumentNullException("question");
        if (question.Equals(string.Empty))
            throw new ArgumentException("A non-empty string was expected", "question");
        if (answers == null)
            throw new ArgumentNullException("answers");

        // Answers are copied into a private list, so later changes to the caller's collection do
        // not reach this question.
        List<string> answers_ = new List<string>();
        int i = 0;
        foreach (string each in answers)
        {
            // Rejects both null and empty answers, although the message says only non-null. The
            // index in the parameter name counts answers accepted so far, which equals the failing
            // position.
            if (string.IsNullOrEmpty(each))
                throw new ArgumentException("A non-null string was expected", "answers[" + i + "]");

            answers_.Add(each);
            i++;
        }
        
        this.Id = id;
        this.Question = question;
        this.Answers = new ReadOnlyCollection<string>(answers_);
        this.TimeToAnswer = timeToAnswer;
        this.TypeId = typeId;
        this.SubtypeId = subtypeId;
    }

    #endregion

    protected static readonly string IdJsonProperty = "ID";

    protected static readonly string AnswersJsonProperty = "Posibilities";

    protected static readonly string TimeToAnswerJsonProperty = "time_to_answer";

    protected static readonly string QuestionDescriptionJsonProperty = "Text";

    protected static readonly string QuestionJsonProperty = "Title";

    protected static readonly string SubTypeJsonProperty = "Subtype";

    protected static readonly string TypeJsonProperty = "Type";

    /// <summary>
    /// Unique identification number.
    /// </summary>
    /// <value>The identification number</value>
    public int Id { get; protected set; }

    /// <summary>
    /// Array of options for a multiple-choice question.
    /// </summary>
    /// <value>The possible answers.</value>
    public ReadOnlyCollection<string> Answers { get; protected set; }

    /// <summary>
    /// Contenido de la pregunta.
    /// </summary>
    /// <value>El título de la pregunta.</value>
    public string Question { get; protected set; }

    /// <summary>
    /// Subcategoría de la pregunta.
    /// </summary>
    /// <value>The subtype.</value>
    public int SubtypeId { get; protected set; }

    /// <summary>
    /// Tiempo máximo del que dispone el usuario para contestar.
    /// </summary>
    /// <value>The time to answer.</value>
    public float TimeToAnswer { get; protected set; }

    /// <summary>
    /// Categoría de la pregunta.
    /// </summary>
    /// <value>The type.</value>
    public int TypeId { get; protected set; }

    /// <summary>
    /// Returns an instance that corresponds to the given JSON.
    /// </summary>
    /// <param name="json">JSON that contains the information.</param>
    /// <returns>A new instance.</returns>
    public static QuizQuestion FromJson(Dictionary<string, object> json)
    {
        if (json != null)
        {
            // Numbers are read through ToString and int.Parse, so the server may send them either
            // as JSON numbers or as numeric strings.
            int id = int.Parse(json[IdJsonProperty].ToString());
            int typeId = int.Parse(json[TypeJsonProperty].ToString());
            int subtypeId = int.Parse(json[SubTypeJsonProperty].ToString());
            // A missing key throws KeyNotFoundException; only a present key with a null value
            // counts as absent here.
            string description = (string)json[QuestionDescriptionJsonProperty];
            string title = (string)json[QuestionJsonProperty];
            // The text shown is the description, then a newline, then the title. For example "Who
            // scored?" and "Final 2010" give "Who scored?\nFinal 2010". If both are null the text
            // is empty and the constructor throws ArgumentException.
            string fullDescription = string.Empty;
            if (description != null)
                fullDescription += description;
            if (title != null)
            {
                if (description != null)
                    fullDescription += "\n";
                fullDescription += title;
            }

            float time;
            // MiniJSON gives a double for a decimal number and a long for a whole number; both are
            // read. A missing or null value falls back to 10 seconds.
            try { time = (float) ((IConvertible) json[TimeToAnswerJsonProperty]).ToDouble(CultureInfo.InvariantCulture); }
            catch { time = 10; }            

            var answers = (List<object>)json[AnswersJsonProperty];
            var answers_ = new List<string>();
            // A non-string entry makes the cast throw, and a null entry is rejected by the
            // constructor.
            for (int i = 0; i < answers.Count; i++)
            {
                answers_.Add((string)answers[i]);
            }
            
            return new QuizQuestion(id, fullDescription, answers_, time, typeId, subtypeId);
        }
        return null;
    }
}
