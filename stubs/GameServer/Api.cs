// Stand-in for the game's server: the endpoints the game's backend client calls, answered from state.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameServerStandIn
{
	public sealed partial class GameServer
	{
		const int QuestionsPerQuiz = 5, GamesPerDay = 5, DoubleGamesPerDay = 10;

		List<QuestionData> _questions;
		List<TeamData> _teams;
		List<MatchData> _matches;
		List<BonusData> _bonuses;
		List<AchievementData> _achievements;
		List<JObject> _packs, _boosters;
		Dictionary<string, Func<User, JObject, object>> _handlers;

		static DateTime Now
		{
			get { return DateTime.UtcNow; }
		}

		static string Date(DateTime utc)
		{
			return utc.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
		}

		static List<T> Load<T>(string dir, string name)
		{
			return JsonConvert.DeserializeObject<List<T>>(File.ReadAllText(Path.Combine(dir, name)));
		}

		void LoadData(string dir)
		{
			_questions = Load<QuestionData>(dir, "questions.json");
			_teams = Load<TeamData>(dir, "teams.json");
			_matches = Load<MatchData>(dir, "matches.json");
			_matches.ForEach(m => m.Date = _start.AddMinutes(m.StartsInMinutes));
			_matches.Sort((a, b) => a.Date.CompareTo(b.Date));
			_bonuses = Load<BonusData>(dir, "bonuses.json");
			_achievements = Load<AchievementData>(dir, "achievements.json");
			_packs = Load<JObject>(dir, "packs.json");
			_boosters = Load<JObject>(dir, "boosters.json");
			foreach (PlayerData p in Load<PlayerData>(dir, "players.json"))
			{
				User rival = NewUser(Guid.NewGuid().ToString("N"));
				rival.Nickname = p.Nickname;
				rival.Group = p.Group;
				rival.Guest = false;
				rival.Quizzes.Add(new Quiz { Date = _start, Saved = true, Points = p.Points });
			}

			_handlers = new Dictionary<string, Func<User, JObject, object>>
			{
				{ "/register", Register },
				{ "/login", Login },
				{ "/register/link", Link },
				{ "/profile/setTeam", SetTeam },
				{ "/profile/optionsUser", (u, b) => new { avatarUrl = Me(u).Avatar, username = u.Nickname, email = u.Email ?? "", hasPassword = u.Password != null, hasFacebook = u.FacebookId != null, notificationsEnabled = u.Notifications } },
				{ "/profile/setUserNotifications", (u, b) => { Me(u).Notifications = bool.Parse(Str(b, "notifications")); return new { }; } },
				{ "/profile/changePasswordUser", (u, b) => { if (string.IsNullOrEmpty(Str(b, "password"))) throw new ApiError(JsonStatus.InvalidPassword, "InvalidPassword"); Me(u).Password = Str(b, "password"); return new { }; } },
				{ "/profile/resetPassword", (u, b) => { ByEmail(Str(b, "email")).PasswordResets++; return new { }; } },
				{ "/profile/setDeviceID", (u, b) => { Me(u); return new { }; } },
				{ "/firstconnection/dailyConnection", (u, b) => { Me(u); return new { }; } },
				{ "/questions/get", GetQuestions },
				{ "/questions/saveGameInfo", SaveGame },
				{ "/prognosisofmatches/getprognosis", GetMatch },
				{ "/prognosisofmatches/setprognosis", SetPrediction },
				{ "/profile/returnPuntuationPrognosis", PredictionResult },
				{ "/profile/getCalendar", (u, b) => new { ServerTime = Date(Now), Calendar = Me(u).Quizzes.Where(q => q.Saved).GroupBy(q => q.Date.Date).Select(g => new { Date = Date(g.Key), Score = g.Sum(q => q.Points) }) } },
				{ "/rankings/getUserAwards", UserAwards },
				{ "/rankings/getGeneralRanking", GeneralRanking },
				{ "/rankings/get_main_ranking", MainRanking },
				{ "/rankings/getRankingNormalized", MainRanking },
				{ "/rankings/getTag", SearchGroups },
				{ "/rankings/setUserInTag", (u, b) => { Me(u).Group = GroupNames().FirstOrDefault(g => Same(g, Str(b, "tag"))) ?? Str(b, "tag"); return new { }; } },
				{ "/rankings/deleteTagUser", (u, b) => { if (Same(Me(u).Group, Str(b, "tag"))) u.Group = null; return new { }; } },
				{ "/profile/getNumGames", (u, b) => new { numGames = Refresh(Me(u)).Games } },
				{ "/profile/getTimeToGame", (u, b) => new { time = Refresh(Me(u)).Games < MaxGames(u) ? (int)(Now.Date.AddDays(1) - Now).TotalSeconds + 1 : 0 } },
				{ "/profile/getDoubleGames", (u, b) => new { state = DoubleState(Me(u)), time = u.DoubleUntil.HasValue ? (long?)(u.DoubleUntil.Value - Now).TotalSeconds : null } },
				{ "/profile/addGames", (u, b) => { Refresh(Me(u)).Games = Math.Min(u.Games + Int(b, "numvidas"), MaxGames(u)); return new { numgames = u.Games }; } },
				{ "/profile/doubleGames", DoubleGames },
				{ "/profile/refundDoubleGames", (u, b) => { Refresh(Me(u)).DoubleState = 0; u.DoubleUntil = null; u.Games = Math.Min(u.Games, GamesPerDay); return new { nummaxgames = GamesPerDay }; } },
				{ "/profile/resetGames", (u, b) => { Refresh(Me(u)).Games = MaxGames(u); return new { }; } },
				{ "/profile/checkTimeBetweenPurchase", (u, b) => { DateTime given; bool gave = Me(u).GamesGiven.TryGetValue(Str(b, "facebookID") ?? "", out given); return new { time = gave ? Math.Max(0, (int)(given.AddDays(1) - Now).TotalSeconds) : 0 }; } },
				{ "/profile/exchangeGamesBetweenUsers", (u, b) => { Me(u).GamesGiven[Str(b, "fbUseridReceiver") ?? ""] = Now; return new { }; } },
				{ "/profile/setPost", (u, b) => { Me(u).Posts.Add(Int(b, "net")); NewAwards(u); return new { }; } },
				{ "/profile/getCoins", (u, b) => new { Coins_Total = Me(u).Coins } },
				{ "/pack/getAll", (u, b) => { Me(u); return new { Packs = _packs }; } },
				{ "/pack/setBuy", BuyPack },
				{ "/booster/getAll", (u, b) => new { Boosters = _boosters.Select(x => Booster(Me(u), x)) } },
				{ "/booster/setBuy", BuyBooster },
				{ "/welcome/favorsito", (u, b) => { Me(u); return new { }; } },
			};
		}

		static User Me(User user)
		{
			if (user == null)
				throw new ApiError(JsonStatus.UserInformationNotFound, "UserNotFound");
			return user;
		}

		static string Str(JObject body, string name)
		{
			JToken value = body[name];
			return value == null || value.Type == JTokenType.Null ? null : value.ToString();
		}

		static int Int(JObject body, string name)
		{
			return int.Parse(Str(body, name), CultureInfo.InvariantCulture);
		}

		static bool Same(string a, string b)
		{
			return a != null && b != null && string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
		}

		User NewUser(string key)
		{
			var user = new User { Id = _users.Count + 1, SharedKey = key };
			user.Nickname = "Player" + user.Id;
			_users.Add(user);
			return user;
		}

		User ByEmail(string email)
		{
			User user = _users.FirstOrDefault(u => Same(u.Email, email));
			if (user == null)
				throw new ApiError(JsonStatus.UserInformationNotFound, "UserNotFound");
			return user;
		}

		/// <summary>The Facebook user of a token, which the sign-in service makes as "user id|random".</summary>
		static string FacebookId(JObject body)
		{
			string token = Str(body, "fbtoken");
			if (string.IsNullOrEmpty(token))
				throw new ApiError(JsonStatus.InvalidFacebookToken, "InvalidFacebookToken");
			return token.Split('|')[0];
		}

		// Accounts

		object Register(User user, JObject body)
		{
			string key = Str(body, "secretkey");
			if (key == null || key.Length != 32)
				throw new ApiError(JsonStatus.UnknownError, "InvalidSecretKey");
			User created = NewUser(key);
			return new { userid = created.Id.ToString(), nickname = created.Nickname, avatar = created.Avatar };
		}

		object Login(User user, JObject body)
		{
			if (user == null && Str(body, "fbtoken") != null)
			{
				string facebookId = FacebookId(body);
				user = _users.FirstOrDefault(u => u.FacebookId == facebookId);
				if (user == null)
				{
					user = NewUser(Guid.NewGuid().ToString("N"));
					user.FacebookId = facebookId;
					user.Guest = false;
				}
			}
			else if (user == null)
			{
				user = ByEmail(Str(body, "email"));
				if (user.Password == null || user.Password != Str(body, "password"))
					throw new ApiError(JsonStatus.InvalidPassword, "InvalidPassword");
			}
			return new
			{
				userid = user.Id.ToString(),
				secretkey = user.SharedKey,
				nickname = user.Nickname,
				avatar = user.Avatar,
				teamID = user.TeamId,
				fb = user.FacebookId != null,
				notifications = user.Notifications ? 1 : 0,
				guest = user.Guest ? 1 : 0,
			};
		}

		/// <summary>Links an e-mail (with its password) or a Facebook token to the caller's account.</summary>
		object Link(User user, JObject body)
		{
			Me(user);
			string email = Str(body, "email");
			if (!string.IsNullOrEmpty(email))
			{
				User other = _users.FirstOrDefault(u => u != user && Same(u.Email, email));
				if (other != null)
					throw other.Password == null
						? new ApiError(JsonStatus.EmailAlreadyExistNoPasswordAssigned, "EmailAlreadyExistNoPasswordAssigned")
						: new ApiError(JsonStatus.UserAlreadyExist, "UserAlreadyExist");
				user.Email = email;
				user.Password = string.IsNullOrEmpty(Str(body, "password")) ? null : Str(body, "password");
				if (!string.IsNullOrEmpty(Str(body, "username")))
					user.Nickname = Str(body, "username");
			}
			else
			{
				string facebookId = FacebookId(body);
				// A guest moves to the account that has this Facebook user; a registered account cannot take it.
				if (_users.Any(u => u != user && u.FacebookId == facebookId))
				{
					if (!user.Guest)
						throw new ApiError(JsonStatus.UserAlreadyExist, "UserAlreadyExist");
					return new { is_already = 1 };
				}
				user.FacebookId = facebookId;
			}
			user.Guest = false;
			return new { username = user.Nickname, email = user.Email ?? "", avatarUrl = user.Avatar ?? "" };
		}

		object SetTeam(User user, JObject body)
		{
			Me(user);
			if (!_teams.Any(t => t.ID == Int(body, "teamID")))
				throw new ApiError(JsonStatus.UnknownError, "UnknownTeam");
			user.TeamId = Int(body, "teamID");
			if (!string.IsNullOrEmpty(Str(body, "username")))
				user.Nickname = Str(body, "username");
			return new { };
		}

		// Games

		int DoubleState(User user)
		{
			if (user.DoubleUntil.HasValue && user.DoubleUntil.Value <= Now)
			{
				user.DoubleState = 0;
				user.DoubleUntil = null;
			}
			return user.DoubleState;
		}

		int MaxGames(User user)
		{
			return DoubleState(user) == 0 ? GamesPerDay : DoubleGamesPerDay;
		}

		/// <summary>Gives the day's games back once a new (UTC) day has begun.</summary>
		User Refresh(User user)
		{
			if (user.GamesDay < Now.Date)
			{
				user.Games = Math.Max(user.Games, MaxGames(user));
				user.GamesDay = Now.Date;
			}
			return user;
		}

		object DoubleGames(User user, JObject body)
		{
			int period = Int(body, "season");
			bool had = DoubleState(Refresh(Me(user))) != 0;
			user.DoubleState = period + 1;
			user.DoubleUntil = period == 0 ? Now.AddDays(7) : period == 1 ? Now.AddDays(90) : (DateTime?)null;
			if (!had)
				user.Games = Math.Min(user.Games + DoubleGamesPerDay - GamesPerDay, DoubleGamesPerDay);
			return new { nummaxgames = DoubleGamesPerDay };
		}

		object GetQuestions(User user, JObject body)
		{
			if (Refresh(Me(user)).Games <= 0)
				throw new ApiError(JsonStatus.NoAvailableGames, "NoAvailableGames");
			user.Games--;
			var quiz = new Quiz { Id = _nextQuizId++, Date = Now };
			quiz.Questions = _questions.OrderBy(q => _random.Next()).Take(QuestionsPerQuiz).Select(q => q.ID).ToList();
			user.Quizzes.Add(quiz);
			return new
			{
				questions = new
				{
					IDGame = quiz.Id,
					questions = quiz.Questions.Select(id => _questions.First(q => q.ID == id)).Select(q => new
					{
						q.ID, q.Type, q.Subtype, q.Text, q.Title, time_to_answer = q.TimeToAnswer, Posibilities = q.Answers,
					}),
				},
			};
		}

		/// <summary>Scores a quiz: 20 points per answer that matches the question's correct one, plus the client's time bonus.</summary>
		object SaveGame(User user, JObject body)
		{
			int id = Int(body, "IDGame");
			Quiz quiz = Me(user).Quizzes.FirstOrDefault(q => q.Id == id && !q.Saved);
			if (quiz == null)
				throw new ApiError(JsonStatus.UnknownError, "UnknownGame");
			foreach (JObject answer in ((JArray)body["Answers"] ?? new JArray()).OfType<JObject>())
			{
				QuestionData question = _questions.FirstOrDefault(q => q.ID == Int(answer, "ID"));
				if (question != null && quiz.Questions.Contains(question.ID) && Str(answer, "Answer") == question.Answers[0])
					quiz.Correct++;
			}
			quiz.Points = 20 * quiz.Correct + Math.Max(0, Int(body, "Bonus"));
			quiz.Date = Now;
			quiz.Saved = true;
			List<object> bonus = NewAwards(user);

			List<User> ranking = Ranked(u => true, DateTime.MinValue);
			int index = ranking.IndexOf(user);
			var rows = new List<User> { user };
			if (ranking.Count > 1)
				rows.Add(ranking[index > 0 ? index - 1 : 1]);
			return new
			{
				bonus,
				rankingscore = new { ranking = rows.Select(u => new { Username = u.Nickname, Avatar = u.Avatar, Points = Points(u, DateTime.MinValue) }) },
			};
		}

		// Bonuses and trophies

		int Count(User user, string kind)
		{
			IEnumerable<Quiz> saved = user.Quizzes.Where(q => q.Saved);
			switch (kind)
			{
				case "games": return saved.Count();
				case "correct": return saved.Sum(q => q.Correct);
				case "perfect": return saved.Count(q => q.Correct == q.Questions.Count && q.Correct > 0);
				case "days": return saved.Select(q => q.Date.Date).Distinct().Count();
				case "posts": return user.Posts.Count;
				default: return 0;
			}
		}

		static Dictionary<string, object> BonusJson(BonusData bonus, int level, int award)
		{
			BonusLevel data = bonus.Levels[level - 1];
			var json = new Dictionary<string, object>
			{
				{ "ID", bonus.ID }, { "name", bonus.Name }, { "description", bonus.Description },
				{ "target", data.Target }, { "award", award }, { "level", level },
			};
			if (data.AchievementID.HasValue)
				json["achievementID"] = data.AchievementID.Value;
			return json;
		}

		/// <summary>Records the bonus levels reached since the last call and returns them as Bonus JSON.</summary>
		List<object> NewAwards(User user)
		{
			var reached = new List<object>();
			foreach (BonusData bonus in _bonuses)
			{
				int count = Count(user, bonus.Kind);
				for (int level = 1; level <= bonus.Levels.Count; level++)
				{
					BonusLevel data = bonus.Levels[level - 1];
					if (count >= data.Target && !user.Awards.Any(a => a.BonusId == bonus.ID && a.Level == level))
					{
						user.Awards.Add(new Award { Date = Now, BonusId = bonus.ID, Level = level, Points = data.Award, AchievementId = data.AchievementID });
						reached.Add(BonusJson(bonus, level, data.Award));
					}
				}
			}
			return reached;
		}

		/// <summary>Each bonus at its next level (award 0 once every level is done); trophies pop up once.</summary>
		object UserAwards(User user, JObject body)
		{
			Me(user);
			var bonuses = _bonuses.Select(bonus =>
			{
				int count = Count(user, bonus.Kind);
				int next = bonus.Levels.FindIndex(l => l.Target > count);
				Dictionary<string, object> json = next < 0
					? BonusJson(bonus, bonus.Levels.Count, 0)
					: BonusJson(bonus, next + 1, bonus.Levels[next].Award);
				json["done"] = count;
				return json;
			}).ToList();
			var achievements = _achievements.Select(a =>
			{
				bool achieved = user.Awards.Any(w => w.AchievementId == a.ID);
				bool popup = achieved && user.ShownAchievements.Add(a.ID);
				return new { a.ID, a.Name, a.Description, Achieved = achieved ? 1 : 0, Popup = popup ? 1 : 0 };
			}).ToList();
			return new { Bonus = bonuses, Achievements = achievements };
		}

		// Rankings and groups

		int Points(User user, DateTime since)
		{
			return user.Quizzes.Where(q => q.Saved && q.Date >= since).Sum(q => q.Points)
				+ user.Awards.Where(a => a.Date >= since).Sum(a => a.Points)
				+ user.Predictions.Select(p => new { p, m = MatchOf(p) })
					.Where(x => x.m.Date <= Now && x.m.Date >= since).Sum(x => PredictionPoints(x.m, x.p));
		}

		List<User> Ranked(Func<User, bool> member, DateTime since)
		{
			return _users.Where(member).OrderByDescending(u => Points(u, since)).ThenBy(u => u.Id).ToList();
		}

		/// <summary>A ranking's top three and the rows around the player.</summary>
		object Group(string tag, List<User> ranking, User user, DateTime since)
		{
			int position = ranking.IndexOf(user) + 1;
			return new
			{
				Tag = tag,
				Position = position,
				Points = Points(user, since),
				Ranking = ranking.Select((u, i) => new { u, Position = i + 1 })
					.Where(r => r.Position <= 3 || Math.Abs(r.Position - position) <= 2)
					.Select(r => new { Name = r.u.Nickname, Avatar = r.u.Avatar ?? "", Points = Points(r.u, since), r.Position }),
			};
		}

		object GeneralRanking(User user, JObject body)
		{
			Me(user);
			var groups = new List<object>();
			DateTime month = new DateTime(Now.Year, Now.Month, 1, 0, 0, 0, DateTimeKind.Utc);
			foreach (var period in new[] { new { Prefix = "Global_", Since = DateTime.MinValue }, new { Prefix = "Monthly_", Since = month } })
			{
				groups.Add(Group(period.Prefix + "General", Ranked(u => true, period.Since), user, period.Since));
				if (user.FacebookId != null)
					groups.Add(Group(period.Prefix + "Facebook", Ranked(u => u.FacebookId != null, period.Since), user, period.Since));
				if (user.Group != null)
					groups.Add(Group(period.Prefix + user.Group, Ranked(u => Same(u.Group, user.Group), period.Since), user, period.Since));
			}
			return new { ranking = groups };
		}

		object MainRanking(User user, JObject body)
		{
			return new { ranking = Group("Global_General", Ranked(u => true, DateTime.MinValue), Me(user), DateTime.MinValue) };
		}

		IEnumerable<string> GroupNames()
		{
			return _users.Where(u => u.Group != null).GroupBy(u => u.Group, StringComparer.OrdinalIgnoreCase).Select(g => g.First().Group);
		}

		object SearchGroups(User user, JObject body)
		{
			Me(user);
			string search = Str(body, "tagName") ?? "";
			int first = Int(body, "ini");
			var tags = GroupNames().Where(g => g.IndexOf(search, StringComparison.OrdinalIgnoreCase) >= 0).OrderBy(g => g)
				.Skip(first).Take(Int(body, "end") - first)
				.Select(g => new { tag = g, numusers = _users.Count(u => Same(u.Group, g)) });
			return new { tags };
		}

		// Matches and predictions

		MatchData MatchOf(Prediction p)
		{
			return _matches.First(m => m.ID == p.MatchId);
		}

		static int PredictionPoints(MatchData match, Prediction p)
		{
			return (match.LocalScore == p.Local ? 750 : 0) + (match.VisitorScore == p.Visitor ? 750 : 0)
				+ (match.LocalScore.CompareTo(match.VisitorScore) == p.Local.CompareTo(p.Visitor) ? 1500 : 0);
		}

		object GetMatch(User user, JObject body)
		{
			Me(user);
			MatchData match = _matches.FirstOrDefault(m => m.Date > Now) ?? _matches.Last();
			Prediction p = user.Predictions.FirstOrDefault(x => x.MatchId == match.ID);
			bool pending = user.Predictions.Any(x => !x.Seen && MatchOf(x).Date <= Now);
			return new
			{
				match.ID, match.MatchNumber,
				editable = match.Date > Now ? 1 : 2,
				IDMarcaApuestas = match.BetId,
				urlBanner = match.BetUrl,
				MatchDate = Date(match.Date),
				match.LocalTeam, match.VisitorTeam, match.DrawBet, match.LocalBet, match.VisitorBet,
				LocalScore = p == null ? (int?)null : p.Local,
				VisitorScore = p == null ? (int?)null : p.Visitor,
				pendingScore = pending ? 1 : 0,
			};
		}

		object SetPrediction(User user, JObject body)
		{
			Me(user);
			MatchData match = _matches.FirstOrDefault(m => m.BetId == Str(body, "IdMatch") && m.Date > Now);
			if (match == null)
				throw new ApiError(JsonStatus.UnknownError, "MatchClosed");
			user.Predictions.RemoveAll(p => p.MatchId == match.ID);
			user.Predictions.Add(new Prediction { MatchId = match.ID, Local = Int(body, "LocalScore"), Visitor = Int(body, "VisitorScore") });
			return new { };
		}

		/// <summary>The oldest result the player has not seen yet, else the latest one.</summary>
		object PredictionResult(User user, JObject body)
		{
			var played = Me(user).Predictions.Select(p => new { p, m = MatchOf(p) })
				.Where(x => x.m.Date <= Now).OrderBy(x => x.m.Date).ToList();
			var result = played.FirstOrDefault(x => !x.p.Seen) ?? played.LastOrDefault();
			if (result == null)
				throw new ApiError(JsonStatus.UnknownError, "NoPrediction");
			result.p.Seen = true;
			MatchData m = result.m;
			int outcome = m.LocalScore.CompareTo(m.VisitorScore);
			double odds = outcome > 0 ? m.LocalBet : outcome < 0 ? m.VisitorBet : m.DrawBet;
			bool won = outcome == result.p.Local.CompareTo(result.p.Visitor);
			return new
			{
				m.MatchNumber, urlBanner = m.BetUrl,
				IDHomeTeam = m.LocalTeam, IDVisitorTeam = m.VisitorTeam,
				BetFactorDraw = m.DrawBet, BetFactorLocal = m.LocalBet, BetFactorVisitor = m.VisitorBet,
				MatchScoreLocal = m.LocalScore, MatchScoreVisitor = m.VisitorScore,
				UserLocalScore = result.p.Local, UserVisitorScore = result.p.Visitor,
				betAmount = m.BetAmount, money = won ? (int)Math.Round(m.BetAmount * odds) : 0,
			};
		}

		// Coins and boosters

		object BuyPack(User user, JObject body)
		{
			JObject pack = _packs.FirstOrDefault(p => (string)p["Purchase_Id"] == Str(body, "Pack_Id"));
			if (pack == null || string.IsNullOrEmpty(Str(body, "Receipt")))
				throw new ApiError(JsonStatus.UnknownError, "InvalidPurchase");
			Me(user).Coins += (int)pack["Coins"];
			return new { Coins_Total = user.Coins };
		}

		/// <summary>A booster as the shop shows it: 1 refill, 2 week pass, 3 season pass.</summary>
		JObject Booster(User user, JObject booster)
		{
			var json = (JObject)booster.DeepClone();
			bool pass = (string)booster["Booster_Id"] != "1";
			json["Expiration"] = pass && DoubleState(user) != 0 && user.DoubleUntil.HasValue ? (user.DoubleUntil.Value - Now).TotalSeconds : 0.0;
			json["User_Available"] = pass ? (user.DoubleState == 3 ? 0 : 1) : (Refresh(user).Games < MaxGames(user) ? 1 : 0);
			return json;
		}

		object BuyBooster(User user, JObject body)
		{
			JObject booster = _boosters.Where(b => (string)b["Booster_Id"] == Str(body, "Booster_Id")).Select(b => Booster(Me(user), b)).FirstOrDefault();
			if (booster == null || (int)booster["User_Available"] == 0 || (double)booster["Expiration"] > 0)
				throw new ApiError(JsonStatus.UnknownError, "ProductNotAvailable");
			if (user.Coins < (int)booster["Price"])
				throw new ApiError(JsonStatus.UnknownError, "NotEnoughCoins");
			user.Coins -= (int)booster["Price"];
			return new { Coins_Total = user.Coins };
		}
	}
}
