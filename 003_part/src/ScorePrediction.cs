using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// A prediction of the score in a match.
/// </summary>
public class ScorePrediction
{
    /// <summary>
    /// Name of the property in the JSON object that corresponds to the match identification number
    /// </summary>
    private static readonly string MatchIdJsonProperty = "IdMatch";

    /// <summary>
    /// Name of the property in the JSON object that corresponds to the local score.
    /// </summary>
    private static readonly string LocalScoreJsonProperty = "LocalScore";

    /// <summary>
    /// Name of the property in the JSON object that corresponds to the visiting score.
    /// </summary>
    private static readonly string VisitingScoreJsonProperty = "VisitorScore";
    
    /// <summary>
    /// Initializes a new instance of the <see cref="ScorePrediction"/> class.
    /// </summary>
    /// <param name="matchId">Match unique identifier.</param>
    /// <param name="localScore">Local team score.</param>
    /// <param name="visitingScore">Visitiong team score</param>
    public ScorePrediction(string matchId, int localScore, int visitingScore)
    {
        MatchId = matchId;
        LocalScore = localScore;
        VisitingScore = visitingScore;
    }
    
    /// <summary>
    /// Gets or sets the match identification number.
    /// </summary>
    public string MatchId
    {
        get;
        set;
    }

    /// <summary>
    /// Gets or sets the number of points for the local team.
    /// </summary>
    public int LocalScore
    {
        get { return this._localScore; }
        // A prediction can never be below 0, unlike MatchInformation scores, which allow -1.
        // Values are clamped into the range 0 to 99.
        set { this._localScore = Mathf.Clamp(value, 0, 99); }
    }

    protected int _localScore;

    /// <summary>
    /// Gets or sets the number of points for the visiting team.
    /// </summary>
    public int VisitingScore
    {
        get { return this._visitingScore; }
        set { this._visitingScore = Mathf.Clamp(value, 0, 99); }
    }

    protected int _visitingScore;

    /// <summary>
    /// Converts a score prediction to its JSON equivalent.
    /// </summary>
    /// <param name="prediction">Score prediction object.</param>
    /// <returns>A JSON object.</returns>
    public static Dictionary<string, object> ToJson(ScorePrediction prediction)
    {
        // A null prediction gives an empty object.
        Dictionary<string, object> json = new Dictionary<string, object>();
        if (prediction != null)
        {
            // The id is sent as given, as a string.
            json[MatchIdJsonProperty] = prediction.MatchId;
            json[LocalScoreJsonProperty] = prediction.LocalScore;
            json[VisitingScoreJsonProperty] = prediction.VisitingScore;
        }
        return json;
    }
}
