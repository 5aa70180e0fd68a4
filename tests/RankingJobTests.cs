using System;
using System.Linq;
using GameServerStandIn;
using UnityEngine;
using Xunit;

/// <summary>The match prediction and its result, the rankings, and the ranking groups.</summary>
[Collection("PlayerLoop")]
public class RankingJobTests
{
	/// <summary>
	/// Path prefixes for the prediction and rankings panels; child names are appended to them.
	/// </summary>
	const string Prediction = "QuizManager/ScorePredictionPanel/", Rankings = "QuizManager/RankingsPanel/";

	/// <summary>Makes the session's guest a registered player with a team, started again.</summary>
	static User Register(GameSession game)
	{
		// The session's own user is the last one on the server; it is changed in place before the
		// restart.
		User user = game.Server.Users.Last();
		user.Guest = false;
		user.Email = "fan@mail.example";
		user.TeamId = 1;
		// Starting again makes the client load the registered account rather than the guest it
		// began with.
		game.Start();
		game.Until(() => game.Active("MenuPanel"), "the main menu of the registered player");
		return user;
	}

	[Fact]
	public void AGuestIsSentToTheAccountScreenAndAPlayerPredictsTheNextMatch()
	{
		using (GameSession game = new GameSession())
		{
			// A guest cannot predict, so the call ends on the account screen.
			game.Do("call QuizManager GoToScorePrediction");
			game.Shown("LoginPanel", "the account screen");
			Assert.False(game.Active("ScorePredictionPanel"));

			User user = Register(game);
			// The sidebar entry opens the same prediction panel for the registered player.
			game.Do("call QuizManager GoToScorePredictionSidebar");
			game.Shown("ScorePredictionPanel", "the prediction panel");
			Assert.Contains("Team1: Green Wolves", game.Screen);
			Assert.Contains("OddsTeam1: 2.40", game.Screen);
			Assert.Contains("Team1Score/GoalsLabel: 0", game.Screen);

			// Goals stay between 0 and 6. Away goals: decreasing from 0 stays at 0 and one
			// increase gives 1. Home goals: eight increases from 0 stop at 6.
			game.Do("click " + Prediction + "Team2DecreaseScoreButton");
			for (int i = 0; i < 8; i++)
				game.Do("click " + Prediction + "Team1IncreaseScoreButton");
			game.Do("click " + Prediction + "Team2IncreaseScoreButton");
			Assert.Contains("Team1Score/GoalsLabel: 6", game.Screen);
			Assert.Contains("Team2Score/GoalsLabel: 1", game.Screen);

			// The bet provider button opens the page for the match being predicted, match 2.
			game.Do("click " + Prediction + "BetProviderButton");
			Assert.Contains("http://bets.example/match/2", PlayerLoop.OpenedUrls);

			game.Do("click " + Prediction + "OkButton");
			// The test waits for the stored prediction as well as the menu, since the server saves
			// it after the panel closes.
			game.Until(() => game.Active("MenuPanel") && user.Predictions.Count == 1, "the menu after the prediction");
			Assert.Contains("PredictionSent/Team1Score: 6", game.Screen);
			// The stored prediction holds match 2 with 6 home goals and 1 away goal.
			Assert.Equal(new[] { 2, 6, 1 }, new[] { user.Predictions[0].MatchId, user.Predictions[0].Local, user.Predictions[0].Visitor });
		}
	}

	[Fact]
	public void TheResultOfAFinishedMatchShowsItsPointsAndNoResultIsAnError()
	{
		using (GameSession game = new GameSession())
		{
			// The Facebook id is set before Register so the restarted client has a linked account
			// for sharing.
			game.Server.Users.Last().FacebookId = "1";
			User user = Register(game);
			// With no finished, unseen prediction, asking for the result shows an error dialog.
			game.Do("call QuizManager GoToScorePredictionResult");
			game.Shown("DialogPanel", "the error without a finished prediction");
			game.Do("click QuizManager/DialogPanel/CloseButton");
			game.Until(() => game.Active("MenuPanel"), "the menu after the error");

			// The first match ended 2-1: the home goals and the winner are right.
			user.Predictions.Add(new GameServerStandIn.Prediction { MatchId = 1, Local = 2, Visitor = 0 });
			// With an unseen finished prediction on the server, going to the menu shows the result
			// panel first.
			game.Do("call QuizManager GoToMenu");
			game.Shown("ScorePredictionResultPanel", "the result shown on the way to the menu");
			// Eight seconds let the point labels finish counting up before they are read.
			game.Wait(8);
			Assert.Contains("LocalLabel: 750", game.Screen);
			Assert.Contains("VisitingLabel: 0", game.Screen);
			Assert.Contains("TotalLabel: " + string.Format("{0:n0}", 2250), game.Screen);
			Assert.Contains("Team1Score: 2", game.Screen);
			Assert.Contains("GuessedPredictionsLabel: 2", game.Screen);
			// Bet 10 on the home win at 1.8: 18 won.
			Assert.Contains("BetMessageLabel: 10 2-1 18", game.Screen);
			// Showing the result marks the prediction seen on the server.
			Assert.True(user.Predictions[0].Seen);
			// The result keeps the bet page of its own match, match 1.
			Assert.Equal("http://bets.example/match/1", game.Game.ScorePredictionResultPanel.ScorePredictionResult.BetUrl);
			// A match reported unplayed (-1 to -1) is no home win.
			Assert.False(new ScorePredictionResult("", 1, 1, 2, -1, -1, 1, 0, 3f, 1.8f, 4f, 0, 0).WinnerGuessed);

			game.Do("click QuizManager/ScorePredictionResultPanel/FacebookButton");
			game.Until(() => GameSession.FacebookPosts().Any(p => (string)p["name"] == "ScorePredictionResult.FBTitle"), "the result shared");
			// The shared description is the total followed by the two team names.
			Assert.Equal("2250 Red Lions - Blue Eagles", GameSession.FacebookPosts().Last()["description"]);

			// The bet button on the result panel opens the page for match 2, the next match.
			game.Do("click QuizManager/ScorePredictionResultPanel/BetProviderButton");
			Assert.Contains("http://bets.example/match/2", PlayerLoop.OpenedUrls);
		}
	}

	[Fact]
	public void RankingsShowTheGeneralAndFacebookRankingsBySeasonAndMonth()
	{
		using (GameSession game = new GameSession())
		{
			// A quiz of 1000 points from 62 days ago raises this player to the top of the season
			// ranking with 1310, but it does not count in the month.
			game.Server.Users.First(u => u.Nickname == "Marco").Quizzes.Add(new GameServerStandIn.Quiz { Date = DateTime.UtcNow.AddDays(-62), Saved = true, Points = 1000 });
			game.Do("call QuizManager GoToRankings");
			game.Shown("RankingsPanel", "the rankings");
			Assert.Contains("Rankings0/NicknameLabel: Marco", game.Screen);
			Assert.Contains("Rankings0/PointsLabel: 1310pt", game.Screen);
			// The Facebook ranking button stays hidden while the account has no Facebook link.
			Assert.False(game.Active("RankingsPanel/FacebookRankingButton"));

			game.Do("click " + Rankings + "MonthButton");
			Assert.Contains("Rankings0/NicknameLabel: Ana", game.Screen);
			Assert.Contains("Rankings1/PointsLabel: 310pt", game.Screen);

			game.Do("call QuizManager GoToPopUpFBLogin");
			game.Shown("LoginPanel", "the account screen");
			// The age button is pressed before the Facebook account can be created.
			game.Do("click QuizManager/LoginPanel/m_AgeButton");
			game.Do("click QuizManager/LoginPanel/CreateAccountWithFacebookButton");
			game.Until(() => game.Server.Users.Last().FacebookId != null && !game.Active("LoginPanel"), "the account linked to Facebook");
			game.Do("call QuizManager GoToRankings");
			// The Facebook ranking lists only linked friends, so it starts with the player and
			// shows none of the other players.
			game.Shown("RankingsPanel/FacebookRankingButton", "the Facebook ranking");
			Assert.Contains("Rankings0/NicknameLabel: " + game.Server.Users.Last().Nickname, game.Screen);
			Assert.DoesNotContain("Ana", game.Screen);

			game.Do("click " + Rankings + "GeneralRankingButton");
			Assert.Contains("Rankings0/NicknameLabel: Marco", game.Screen);
		}
	}

	[Fact]
	public void AnUnreachableServerOffersToRetryTheRankings()
	{
		using (GameSession game = new GameSession())
		{
			// With the server stopped, the rankings fail and the error dialog offers a retry.
			game.Server.Stop();
			game.Do("call QuizManager GoToRankings");
			game.Shown("DialogPanel", "the error panel");
			Assert.True(game.Active("DialogPanel/RetryButton"));

			// The server comes back on the same port, so the retry reaches it.
			game.Server.Start(new Uri(game.Url).Port);
			game.Do("click QuizManager/DialogPanel/RetryButton");
			game.Shown("RankingsPanel", "the rankings after the retry");
			Assert.Contains("Rankings0/NicknameLabel: Ana", game.Screen);
		}
	}

	[Fact]
	public void APlayerFindsJoinsAndLeavesAGroup()
	{
		using (GameSession game = new GameSession())
		{
			User user = game.Server.Users.Last();
			game.Do("call QuizManager GoToRankings");
			game.Shown("RankingsPanel", "the rankings");
			game.Do("click " + Rankings + "SearchPanelButton");
			// The search returns the typed name as a new group first, then the existing group that
			// matches.
			game.Do("type " + Rankings + "SearchPanel/SearchGroupInput office league");
			game.Do("click " + Rankings + "SearchPanel/SearchGroupButton");
			game.Until(() => game.Active("RankingsPanel/SearchPanel/Groups1"), "the search results");
			// The typed name comes first as a new group, then the group found.
			Assert.Contains("Groups0/NameLabel: office league", game.Screen);
			Assert.Contains("Groups1/NameLabel: Office League", game.Screen);
			Assert.Contains("Groups1/MembersLabel: 2", game.Screen);

			// Joining stores the group's own name on the server and switches to the group ranking,
			// which shows its name in capitals.
			game.Do("click " + Rankings + "SearchPanel/Groups1/JoinButton");
			game.Until(() => game.Active("RankingsPanel/GroupRankingButton"), "the group ranking");
			Assert.Equal("Office League", user.Group);
			Assert.Contains("GroupNameLabel: OFFICE LEAGUE", game.Screen);
			Assert.Contains("Rankings1/NicknameLabel: Lena", game.Screen);

			// Answering No in the confirmation keeps the group; only Yes leaves it and clears the
			// user's group on the server.
			game.Do("click " + Rankings + "DisconnectFromGroupButton");
			game.Do("click " + Rankings + "DisconnectionConfirmationPopup/DisconnectFromGroupNoButton");
			Assert.True(game.Active("RankingsPanel/RankingPanel"));
			game.Do("click " + Rankings + "DisconnectFromGroupButton");
			game.Do("click " + Rankings + "DisconnectionConfirmationPopup/DisconnectFromGroupYesButton");
			game.Until(() => !game.Active("RankingsPanel/GroupRankingButton"), "the rankings without the group");
			Assert.Null(user.Group);
			Assert.Contains("Rankings1/NicknameLabel: Marco", game.Screen);
		}
	}
}
