// Stand-in for the game's server: its players, what they did, and the seed data read from Data/.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace GameServerStandIn
{
	/// <summary>An account: a guest until an e-mail or Facebook is linked.</summary>
	public sealed class User
	{
		public int Id;
		public string SharedKey, Nickname, Avatar, Email, Password, FacebookId, Group;
		public int TeamId = -1;
		public bool Guest = true, Notifications = true;
		public int Coins, Games, PasswordResets;
		public DateTime GamesDay;
		/// <summary>DoubleGamesStatus number (0 none, 1 week, 2 season, 3 forever) and its end.</summary>
		public int DoubleState;
		public DateTime? DoubleUntil;
		public List<Quiz> Quizzes = new List<Quiz>();
		public List<Award> Awards = new List<Award>();
		public List<Prediction> Predictions = new List<Prediction>();
		public List<int> Posts = new List<int>();
		public HashSet<int> ShownAchievements = new HashSet<int>();
		/// <summary>Facebook ids of friends this player gave games to, with the time.</summary>
		public Dictionary<string, DateTime> GamesGiven = new Dictionary<string, DateTime>();
	}

	/// <summary>A quiz handed out by /questions/get; Saved once its score came back.</summary>
	public sealed class Quiz
	{
		public int Id;
		public DateTime Date;
		public List<int> Questions = new List<int>();
		public bool Saved;
		public int Correct, Points;
	}

	/// <summary>A bonus level reached, worth its award in the rankings.</summary>
	public sealed class Award
	{
		public DateTime Date;
		public int BonusId, Level, Points;
		public int? AchievementId;
	}

	public sealed class Prediction
	{
		public int MatchId, Local, Visitor;
		public bool Seen;
	}

	public sealed class QuestionData
	{
		public int ID, Type, Subtype;
		public string Text, Title;
		[JsonProperty("time_to_answer")] public double TimeToAnswer;
		/// <summary>The correct answer first.</summary>
		public List<string> Answers;
	}

	public sealed class TeamData
	{
		public int ID;
		public string Name;
	}

	public sealed class MatchData
	{
		public int ID, MatchNumber, LocalTeam, VisitorTeam, LocalScore, VisitorScore, BetAmount;
		public string BetId, BetUrl;
		public double DrawBet, LocalBet, VisitorBet;
		/// <summary>Kick-off relative to the server's start; the result counts from then on.</summary>
		public double StartsInMinutes;
		[JsonIgnore] public DateTime Date;
	}

	public sealed class BonusData
	{
		public int ID;
		public string Name, Description;
		/// <summary>What is counted: games, correct, perfect, days or posts.</summary>
		public string Kind;
		public List<BonusLevel> Levels;
	}

	public sealed class BonusLevel
	{
		public int Target, Award;
		public int? AchievementID;
	}

	public sealed class AchievementData
	{
		public int ID;
		public string Name, Description;
	}

	/// <summary>A rival already on the server when it starts.</summary>
	public sealed class PlayerData
	{
		public string Nickname, Group;
		public int Points;
	}

	/// <summary>An answer with a JsonStatus other than Ok.</summary>
	public sealed class ApiError : Exception
	{
		public readonly JsonStatus Status;

		public ApiError(JsonStatus status, string message) : base(message)
		{
			Status = status;
		}
	}
}
