/*
 * Holds a user's predicted score for one match next to the real result and works out the points
 * earned. FromJson reads each field from a parsed JSON dictionary by fixed property names and
 * builds the object through the constructor. The constructor assigns through the clamping setters,
 * so every score ends up in 0–99. The points properties are computed on every read from the four
 * scores and the two static point values.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ScorePredictionResult
{
	private static readonly string BetUrlJsonProperty = "urlBanner";

	private static readonly string MatchNumberJsonProperty = "MatchNumber";

	private static readonly string LocalScoreJsonProperty = "MatchScoreLocal";

	private static readonly string LocalTeamJsonProperty = "IDHomeTeam";

	private static readonly string UserLocalScoreJsonProperty = "UserLocalScore";
	private static readonly string UserVisitingScoreJsonProperty = "UserVisitorScore";

	private static readonly string VisitingScoreJsonProperty = "MatchScoreVisitor";

	private static readonly string VisitingTeamJsonProperty = "IDVisitorTeam";

	private static readonly string OddsDrawJsonProperty = "BetFactorDraw";

	private static readonly string OddsLocalTeamJsonProperty = "BetFactorLocal";

	private static readonly string OddsVisitingTeamJsonProperty = "BetFactorVisitor";

	private static readonly string BetAmountJsonProperty = "betAmount";

	private static readonly string WonAmountJsonProperty = "money";

	/// <summary>
	/// Static, so any change to these values affects every instance.
	/// </summary>
	protected static int GOALS_POINTS = 750;

	protected static int WINNER_POINTS = 1500;


	protected int _localScore;

	protected int _userLocalScore;

	protected int _userVisitingScore;

	protected int _visitingScore;

	public string BetUrl { get; set; }

	public int MatchNumber { get; set; }

	public float OddsDraw { get; set; }

	public float OddsLocalTeam { get; set; }

	public float OddsVisitingTeam { get; set; }

	public int LocalScore
	{
		get
		{
			return this._localScore;
		}
		set
		{
			// Values outside 0–99 are pinned to the nearest bound, for example -3 becomes 0 and
			// 120 becomes 99. The three other score setters do the same.
			this._localScore = Mathf.Clamp(value, 0, 99);
		}
	}

	public int LocalTeam { get; set; }

	public int UserLocalScore
	{
		get
		{
			return this._userLocalScore;
		}
		set
		{
			this._userLocalScore = Mathf.Clamp(value, 0, 99);
		}
	}

	public int UserVisitingScore
	{
		get
		{
			return this._userVisitingScore;
		}
		set
		{
			this._userVisitingScore = Mathf.Clamp(value, 0, 99);
		}
	}

	public int VisitingScore
	{
		get
		{
			return this._visitingScore;
		}
		set
		{
			this._visitingScore = Mathf.Clamp(value, 0, 99);
		}
	}

	public int VisitingTeam { get; set; }

	public int BonusPoints
	{
		get
		{
			return 0;
		}
	}

	public bool LocalScoreGuessed
	{
		get
		{
			return this.LocalScore == this.UserLocalScore;
		}
	}

	public int LocalScorePoints
	{
		get
		{
			return (!this.LocalScoreGuessed) ? 0 : ScorePredictionResult.GOALS_POINTS;
		}
	}

	public bool VisitingScoreGuessed
	{
		get
		{
			return this.VisitingScore == this.UserVisitingScore;
		}
	}

	public int VisitingScorePoints
	{
		get
		{
			return (!this.VisitingScoreGuessed) ? 0 : ScorePredictionResult.GOALS_POINTS;
		}
	}

	public int TotalPoints
	{
		get
		{
			// Example: the real result is 2–1 and the prediction is 2–0. The local score matches
			// (750), the visiting score does not (0), and both sides are home wins (1500), so the
			// total is 2250. An exact prediction gives 3000.
			return this.LocalScorePoints + this.VisitingScorePoints + this.WinnerGuessedPoints + this.BonusPoints;
		}
	}

	public bool WinnerGuessed
	{
		get
		{
			// Compares the sign of each result: home win, draw or away win. Int32.CompareTo
			// returns -1, 0 or 1, so equal outcomes match even when the scores differ.
			return this.LocalScore.CompareTo(this.VisitingScore) == this.UserLocalScore.CompareTo(this.UserVisitingScore);
		}
	}

	public int WinnerGuessedPoints
	{
		get
		{
			return (!this.WinnerGuessed) ? 0 : ScorePredictionResult.WINNER_POINTS;
		}
	}
	public int BetAmount { get; set; }

	public int WonAmount { get; set; }

	public ScorePredictionResult(string betUrl, int matchNumber, int localTeam, int visitingTeam, int localScore, int visitingScore, int userLocalScore, int userVisitingScore, float oddsDraw, float oddsLocalTeam, float oddsVisitingTeam, int betAmount, int wonAmount)
	{
		this.BetUrl = betUrl;
		this.MatchNumber = matchNumber;
		this.LocalTeam = localTeam;
		this.LocalScore = localScore;
		this.UserLocalScore = userLocalScore;
		this.VisitingTeam = visitingTeam;
		this.VisitingScore = visitingScore;
		this.UserVisitingScore = userVisitingScore;
		this.OddsDraw = oddsDraw;
		this.OddsLocalTeam = oddsLocalTeam;
		this.OddsVisitingTeam = oddsVisitingTeam;
		this.BetAmount = betAmount;
		this.WonAmount = wonAmount;
	}

	public static ScorePredictionResult FromJson(Dictionary<string, object> json)
	{
		if (json != null)
		{
			int matchNumber;
			try
			{
				// A missing or unparseable MatchNumber falls back to 0. This is the only field
				// with a fallback.
				matchNumber = int.Parse(json[ScorePredictionResult.MatchNumberJsonProperty].ToString());
			}
			catch
			{
				matchNumber = 0;
			}
			string betUrl = json[ScorePredictionResult.BetUrlJsonProperty].ToString();
			// Every other field is required: a missing key throws KeyNotFoundException and a bad
			// number throws FormatException. float.Parse uses the current culture's number format.
			int localTeam = int.Parse(json[ScorePredictionResult.LocalTeamJsonProperty].ToString());
			int visitingTeam = int.Parse(json[ScorePredictionResult.VisitingTeamJsonProperty].ToString());
			float oddsDraw = float.Parse(json[ScorePredictionResult.OddsDrawJsonProperty].ToString());
			float oddsLocalTeam = float.Parse(json[ScorePredictionResult.OddsLocalTeamJsonProperty].ToString());
			float oddsVisitingTeam = float.Parse(json[ScorePredictionResult.OddsVisitingTeamJsonProperty].ToString());
			int localScore = int.Parse(json[ScorePredictionResult.LocalScoreJsonProperty].ToString());
			int visitingScore = int.Parse(json[ScorePredictionResult.VisitingScoreJsonProperty].ToString());
			int userLocalScore = int.Parse(json[ScorePredictionResult.UserLocalScoreJsonProperty].ToString());
			int userVisitingScore = int.Parse(json[ScorePredictionResult.UserVisitingScoreJsonProperty].ToString());
			int betAmount = int.Parse(json[ScorePredictionResult.BetAmountJsonProperty].ToString());
			int wonAmount = int.Parse(json[ScorePredictionResult.WonAmountJsonProperty].ToString());
			return new ScorePredictionResult(betUrl, matchNumber, localTeam, visitingTeam, localScore, visitingScore, userLocalScore, userVisitingScore, oddsDraw, oddsLocalTeam, oddsVisitingTeam, betAmount, wonAmount);
		}
		// A null dictionary gives null rather than an exception.
		return null;
	}
}
