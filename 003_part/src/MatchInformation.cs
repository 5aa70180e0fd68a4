using System;
using System.Collections.Generic;
using UnityEngine;
using BRANOLIO.Extensions.MiniJSON;


/// <summary>
/// Information about a match.
/// </summary>
public class MatchInformation
{
    #region Constructors

    /// <summary>
    /// Initializes a new instance.
    /// </summary>
    /// <param name="matchId">Match identification number.</param>
    /// <param name="matchNumber">The index of the match in the tournament.</param>
    /// <param name="betId">Bet identifier.</param>
    /// <param name="date">Date of the match.</param>
    /// <param name="localTeam">The local team identifier.</param>
    /// <param name="visitingTeam">The visiting team identifier.</param>
    /// <param name="oddsDraw">The odds for a draw.</param>
    /// <param name="oddsLocalTeam">The odds for the local team.</param>
    /// <param name="oddsVisitingTeam">The odds for the visiting team.</param>
    public MatchInformation(int matchId, int matchNumber, string betId, string betUrl, DateTime date, int localTeam, string localTeamUrl, int visitingTeam, string visitingTeamUrl, float oddsDraw, float oddsLocalTeam, float oddsVisitingTeam, Status status)
        : this(matchId, matchNumber, betId, betUrl, date, localTeam, localTeamUrl, visitingTeam, visitingTeamUrl, oddsDraw, oddsLocalTeam, oddsVisitingTeam, status, 0, 0)
    {
    }

    /// <summary>
    /// Initializes a new instance.
    /// </summary>
    /// <param name="matchId">Match identification number. Possibly <c>null</c>.</param>
    /// <param name="matchNumber">The index of the match in the tournament.</param>
    /// <param name="betId">Bet identifier.</param>
    /// <param name="date">Date of the match.</param>
    /// <param name="localTeam">The local team identifier.</param>
    /// <param name="visitingTeam">The visiting team identifier.</param>
    /// <param name="oddsDraw">The odds for a draw.</param>
    /// <param name="oddsLocalTeam">The odds for the local team.</param>
    /// <param name="oddsVisitingTeam">The odds for the visiting team.</param>
    public MatchInformation(int? matchId, int matchNumber, string betId, string betUrl, DateTime date, int localTeam, string localTeamUrl, int visitingTeam, string visitingTeamUrl, float oddsDraw, float oddsLocalTeam, float oddsVisitingTeam, Status status, int localScore, int visitingScore)
    {
        // A null MatchId means the JSON had no id or a null one.
        MatchId = matchId;
        MatchNumber = matchNumber;
        BetId = betId;
        BetUrl = betUrl;
        Date = date;
        LocalTeam = localTeam;
        LocalTeamUrl = localTeamUrl;
        VisitingTeam = visitingTeam;
        VisitingTeamUrl = visitingTeamUrl;
        OddsDraw = oddsDraw;
        OddsLocalTeam = oddsLocalTeam;
        OddsVisitingTeam = oddsVisitingTeam;
        MatchStatus = status;
        LocalScore = localScore;
        VisitingScore = visitingScore;
    }

    #endregion

    /// <summary>
    /// Name of the property in the JSON object that corresponds to the match status.
    /// </summary>
    private static readonly string EditableJsonProperty = "editable";

    /// <summary>
    /// Name of the property in the JSON object that corresponds to the match identification number
    /// </summary>
    private static readonly string MatchIdJsonProperty = "ID";

    /// <summary>
    /// Name of the property in the JSON object that corresponds to the match number.
    /// </summary>
    private static readonly string MatchNumberJsonProperty = "MatchNumber";

    /// <summary>
    /// Name of the property in the JSON object that corresponds to the bet identifier.
    /// </summary>
    private static readonly string BetIdJsonProperty = "IDMarcaApuestas";
    
    /// <summary>
    /// Name of the property in the JSON object that corresponds to the bet URL.
    /// </summary>
    private static readonly string BetUrlJsonProperty = "urlBanner";

    /// <summary>
    /// Name of the property in the JSON object that corresponds to the match date.
    /// </summary>
    private static readonly string DateJsonProperty = "MatchDate";

    /// <summary>
    /// Name of the property in the JSON object that corresponds to the local score.
    /// </summary>
    private static readonly string LocalScoreJsonProperty = "LocalScore";

    /// <summary>
    /// Name of the property in the JSON object that corresponds to the local team.
    /// </summary>
    private static readonly string LocalTeamJsonProperty = "LocalTeam";

    /// <summary>
    /// Name of the property in the JSON object that corresponds to the local team URL.
    /// </summary>
    private static readonly string LocalTeamUrlJsonProperty = "LocalTeamCrest";

    /// <summary>
    /// Name of the property in the JSON object that corresponds to the visitor score.
    /// </summary>
    private static readonly string VisitingScoreJsonProperty = "VisitorScore";

    /// <summary>
    /// Name of the property in the JSON object that corresponds to the visitor team.
    /// </summary>
    private static readonly string VisitingTeamJsonProperty = "VisitorTeam";

    /// <summary>
    /// Name of the property in the JSON object that corresponds to the visitor team URL.
    /// </summary>
    private static readonly string VisitingTeamUrlJsonProperty = "VisitorTeamCrest";

    /// <summary>
    /// Name of the property in the JSON object that corresponds to the draw odds.
    /// </summary>
    private static readonly string OddsDrawJsonProperty = "DrawBet";

    /// <summary>
    /// Name of the property in the JSON object that corresponds to the local team odds.
    /// </summary>
    private static readonly string OddsLocalTeamJsonProperty = "LocalBet";

    /// <summary>
    /// Name of the property in the JSON object that corresponds to the visiting team odds.
    /// </summary>
    private static readonly string OddsVisitingTeamJsonProperty = "VisitorBet";

    /// <summary>
    /// The enumeration for the different discrete values for the match status.
    /// </summary>
    public enum Status
    {
        /// <summary>
        /// These values are the integers sent in "editable". Other integers still cast without
        /// error into unnamed Status values.
        /// </summary>
        NotClickable = 0,

        Editable = 1,

        NotEditable = 2
    }
    
    /// <summary>
    /// The match status.
    /// </summary>
    /// <value>A value that describes the current match state..</value>
    public Status MatchStatus { get; set; }

    /// <summary>
    /// The match identifier.
    /// </summary>
    /// <value>An unique identification number or <c>null</c>.</value>
    public int? MatchId { get; set; }

    /// <summary>
    /// The match number.
    /// </summary>
    /// <value>An index greater or equal to zero.</value>
    public int MatchNumber { get; set; }

    /// <summary>
    /// The bet identifier.
    /// </summary>
    public string BetId { get; set; }

    /// <summary>
    /// The bet URL.
    /// </summary>
    public string BetUrl { get; set; }

    /// <summary>
    /// Date of the match.
    /// </summary>
    public DateTime Date { get; set; }

	/// <summary>
	/// Devuelve la fecha del partido en un formato amigable según el idioma actual
	/// </summary>
	/// <value>The date string.</value>
	public string DateString
	{
		get
		{
            System.Globalization.CultureInfo culture;
            // An unknown or invalid language code falls back to the device culture.
            try { culture = new System.Globalization.CultureInfo(Localization.language); }
            catch { culture = System.Globalization.CultureInfo.CurrentCulture; }
            // Only the first letter of the weekday name is made upper case, since some languages
            // write day names in lower case.
            var dayName = Date.ToString("dddd", culture).ToCharArray();
            dayName[0] = char.ToUpperInvariant(dayName[0]);
            var dtf = culture.DateTimeFormat;
            // The date and time are formatted with the patterns of the chosen culture but the
            // names of the current culture. For example, this might read "Sunday, 13/07/2014
            // 21:00".
            return new string(dayName) + ", " + Date.ToString(dtf.ShortDatePattern) + "   " + Date.ToString(dtf.ShortTimePattern);
		}
	}

    /// <summary>
    /// Gets or sets the odds for a draw
    /// </summary>
    public float OddsDraw
    {
        get;
        set;
    }

    /// <summary>
    /// Gets or sets the odds for the local team.
    /// </summary>
    public float OddsLocalTeam
    {
        get;
        set;
    }

    /// <summary>
    /// Gets or sets the odds for the visiting team.
    /// </summary>
    public float OddsVisitingTeam
    {
        get;
        set;
    }

    /// <summary>
    /// Gets or sets the local team score.
    /// </summary>
    public int LocalScore
    {
        get { return this._localScore; }
        set
        {
            // -1 means no score yet, as set by FromJson when the value is missing. Any value from
            // the server is clamped into the range -1 to 99.
            this._localScore = Mathf.Clamp(value, -1, 99);
        }
    }

    protected int _localScore;

    /// <summary>
    /// Gets or sets the local team identification number.
    /// </summary>
    public int LocalTeam
    {
        get;
        set;
    }

    /// <summary>
    /// Gets or sets the URL of the local team.
    /// </summary>
    public string LocalTeamUrl
    {
        get;
        set;
    }

    /// <summary>
    /// Gets or sets the visiting team score.
    /// </summary>
    public int VisitingScore
    {
        get { return this._visitingScore; }
        set
        {
            // Same range as LocalScore: -1 means no score yet.
            this._visitingScore = Mathf.Clamp(value, -1, 99);
        }
    }

    protected int _visitingScore;

    /// <summary>
    /// Gets or sets the visiting team identification number.
    /// </summary>
    public int VisitingTeam
    {
        get;
        set;
    }

    /// <summary>
    /// Gets or sets the URL of the visiting team.
    /// </summary>
    public string VisitingTeamUrl
    {
        get;
        set;
    }

    /// <summary>
    /// Returns an instance that corresponds to the given JSON.
    /// </summary>
    /// <param name="json">JSON that contains the information.</param>
    /// <returns>A new instance.</returns>
    public static MatchInformation FromJson(Dictionary<string, object> json)
    {
        if (json != null)
        {
            object jsonValue;

            int? id = null;
            if (json.TryGetValue(MatchIdJsonProperty, out jsonValue) && jsonValue != null)
            {
                // The id may come as a number or as a numeric string; a missing key or a null
                // value leaves it null.
                id = int.Parse(jsonValue.ToString());
            }

            int matchNumber = int.Parse(json[MatchNumberJsonProperty].ToString());

            // A missing or null "editable" value means the match is editable.
            Status status = Status.Editable;
            if (json.TryGetValue(EditableJsonProperty, out jsonValue) && jsonValue != null)
            {
                status = (Status)int.Parse(jsonValue.ToString());
            }
            
            // These keys must be present with a non-null value; otherwise a KeyNotFoundException
            // or NullReferenceException is thrown.
            string betId = json[BetIdJsonProperty].ToString();
            string betUrl = json[BetUrlJsonProperty].ToString();
            // The time is parsed and then shown in the device's local time zone.
            DateTime date = json[DateJsonProperty].ToString().ParseDatetime().ToLocalTime();

            string localTeamUrl = null;
            if (json.TryGetValue(LocalTeamUrlJsonProperty, out jsonValue) && jsonValue != null)
            {
                localTeamUrl = jsonValue.ToString();
            }

            string visitingTeamUrl = null;
            if (json.TryGetValue(VisitingTeamUrlJsonProperty, out jsonValue) && jsonValue != null)
            {
                visitingTeamUrl = jsonValue.ToString();
            }
            
            int localTeam = int.Parse(json[LocalTeamJsonProperty].ToString());
            int visitingTeam = int.Parse(json[VisitingTeamJsonProperty].ToString());

            // float.Parse uses the current culture, so a decimal point may be misread under
            // cultures that use a comma.
            float oddsDraw = float.Parse(json[OddsDrawJsonProperty].ToString());
            float oddsLocalTeam = float.Parse(json[OddsLocalTeamJsonProperty].ToString());
            float oddsVisitingTeam = float.Parse(json[OddsVisitingTeamJsonProperty].ToString());

            // Scores missing from the JSON stay at -1, meaning not played yet.
            int localScore = -1;
            if (json.TryGetValue(LocalScoreJsonProperty, out jsonValue) && jsonValue != null)
            {
                localScore = int.Parse(jsonValue.ToString());
            }

            int visitingScore = -1;
            if (json.TryGetValue(VisitingScoreJsonProperty, out jsonValue) && jsonValue != null)
            {
                visitingScore = int.Parse(jsonValue.ToString());
            }

            // The full constructor is used, because the shorter one sets both scores to 0 and so
            // would hide a missing score.
            return new MatchInformation(id, matchNumber, betId, betUrl, date, localTeam, localTeamUrl, visitingTeam, visitingTeamUrl, oddsDraw, oddsLocalTeam, oddsVisitingTeam, status, localScore, visitingScore);
        }

        return null;
    }
}
