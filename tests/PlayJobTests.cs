using System;
using System.Linq;
using GameServerStandIn;
using UnityEngine;
using Xunit;

/// <summary>
/// The play jobs: choosing a team and nickname, the main menu, playing a quiz to its score, the
/// trophies and the bonus progress.
/// </summary>
[Collection("PlayerLoop")]
public class PlayJobTests
{
	/// <summary>
	/// Starts a quiz and taps the first answer of every question as soon as it listens, until the
	/// score screen shows; the animations run faster meanwhile.
	/// </summary>
	static void PlayQuiz(GameSession game)
	{
		PlayerLoop.ClockSpeed = 12;
		game.Do("call QuizManager GoToQuizLoadingPanel");
		game.Until(() => game.Active("QuizPanel"), "the quiz");
		game.Until(() =>
		{
			Commands.Execute("click QuizManager/QuizPanel/AnswerButtons0");
			return game.Active("ScorePanel");
		}, "the score screen");
		PlayerLoop.ClockSpeed = 4;
	}

	/// <summary>The menu's calendar day at that many days from today (a week starts on Monday).</summary>
	static string Day(int offset)
	{
		int index = ((int)DateTime.Now.AddDays(offset).DayOfWeek + 6) % 7;
		return "CalendarWeek/TweenScale" + (index > 0 ? "#" + (index + 1) : "") + "/TweenScale/DayPrefab(Clone)";
	}

	[Fact]
	public void TeamAndNicknameAreSavedOnTheServer()
	{
		using (GameSession game = new GameSession())
		{
			game.Do("call QuizManager GoToTeamSelection -1");
			game.Shown("TeamSelectionPanel");
			// OK does nothing until a team is chosen.
			game.Do("click QuizManager/TeamSelectionPanel/OkButton");
			game.Wait(1);
			Assert.True(game.Active("TeamSelectionPanel"));
			game.Do("click QuizManager/TeamSelectionPanel/m_TeamTweenPanel/m_ButtonPrefab(Clone)#3");
			game.Do("type QuizManager/TeamSelectionPanel/m_NameInput Striker");
			Assert.Contains("SelectedTeamName: Green Wolves", game.Screen);
			SkinManager.TeamInformation wolves = game.Game.m_SkinManager.m_TeamInfo.Single(t => t.m_TeamID == 3);
			Assert.Equal((Color)wolves.m_ColorPrimary, game.Game.TeamSelectionPanel.SelectedTeamColor1.color);
			Assert.Equal((Color)wolves.m_ColorSecondary, game.Game.TeamSelectionPanel.SelectedTeamColor2.color);

			// With the server away the update is an error; after it the team can be chosen and sent again.
			int port = new Uri(game.Url).Port;
			game.Server.Stop();
			game.Do("click QuizManager/TeamSelectionPanel/OkButton");
			game.Shown("DialogPanel", "the connection error");
			game.Server.Start(port);
			game.Do("click QuizManager/DialogPanel/CloseButton");
			game.Shown("TeamSelectionPanel");
			game.Do("click QuizManager/TeamSelectionPanel/m_TeamTweenPanel/m_ButtonPrefab(Clone)#3");
			game.Do("type QuizManager/TeamSelectionPanel/m_NameInput Striker");
			game.Do("click QuizManager/TeamSelectionPanel/OkButton");

			game.Until(() => game.Active("MenuPanel") && !game.Active("TeamSelectionPanel"), "the menu");
			User user = game.Server.Users.Last();
			Assert.Equal(3, user.TeamId);
			Assert.Equal("Striker", user.Nickname);
			game.Until(() => game.Screen.Contains("PlayerNicknameLabel: Striker"), "the new nickname in the menu");
		}
	}

	[Fact]
	public void TheMenuShowsTodaysPointsTheTopThreeAndTheNextBonusAndTodayStartsAQuiz()
	{
		using (GameSession game = new GameSession())
		{
			User user = game.Server.Users.Last();
			user.Quizzes.Add(new GameServerStandIn.Quiz { Date = DateTime.UtcNow, Saved = true, Points = 130 });
			// Twenty games complete the first bonus, which is then not the next one.
			for (int i = 1; i < 20; i++)
				user.Quizzes.Add(new GameServerStandIn.Quiz { Date = DateTime.UtcNow, Saved = true });
			game.Start();
			string screen = null;
			game.Until(() => (screen = game.Screen).Contains(Day(0) + "/PointsLabel: 130") && screen.Contains("NumberOfGamesLabel: 5"), "today's points and the games");
			Assert.Contains("Global_General: 4. Global_General", screen);
			Assert.Contains(": 1. Ana 420", screen);
			Assert.Contains(": 3. Lena 250", screen);
			Assert.DoesNotContain(". Tom ", screen);
			Assert.Contains("NextBonus: Regular", screen);

			game.Do("click QuizManager/MenuPanel/" + Day(0));
			game.Until(() => game.Active("QuizLoadingPanel"), "the quiz loading");
		}
	}

	[Fact]
	public void TheCalendarMarksAMatchOnAnotherDayAndOnlyTodayStartsAGame()
	{
		using (GameSession game = new GameSession())
		{
			// On a Sunday a week from Monday shows the Monday six days before first, and a click on it says so.
			DateTime sunday = DateTime.Now.Date.AddDays(-(int)DateTime.Now.DayOfWeek);
			DateTime clicked = default(DateTime);
			game.Game.MenuPanel.CalendarWeek.OnClick += (widget, date) => clicked = date;
			game.Game.MenuPanel.SetCalendarInformation(new CalendarInformation(sunday), DayOfWeek.Monday, null);
			Assert.Contains("CalendarWeek/TweenScale/TweenScale/DayPrefab(Clone)/DayLabel: " + sunday.AddDays(-6).Day + "\n", game.Screen);
			game.Do("click QuizManager/MenuPanel/CalendarWeek/TweenScale/TweenScale/DayPrefab(Clone)");
			Assert.Equal(sunday.AddDays(-6), clicked);

			int other = DateTime.Now.DayOfWeek == DayOfWeek.Monday ? 1 : -1;
			game.Game.MenuPanel.SetCalendarInformation(new CalendarInformation(DateTime.Now), DayOfWeek.Monday, DateTime.Now.AddDays(other));
			Assert.Contains(Day(other) + "/NoteLabel: MainMenu.Calendar.Match", game.Screen);
			Assert.DoesNotContain(Day(0) + "/NoteLabel", game.Screen);
			// The calendar's notes given back to it stay.
			UICalendarWeek week = game.Game.MenuPanel.CalendarWeek;
			week.Notes = week.Notes;
			Assert.Equal("MainMenu.Calendar.Match", week.GetNote(DateTime.Now.AddDays(other)));

			game.Do("click QuizManager/MenuPanel/" + Day(other));
			game.Wait(1);
			Assert.False(game.Active("QuizLoadingPanel"));
			game.Do("click QuizManager/MenuPanel/" + Day(0));
			game.Until(() => game.Active("QuizLoadingPanel"), "the quiz loading");
		}
	}

	[Fact]
	public void AQuizIsPlayedToItsScoreWhichTheServerKeepsAndPlayedAgain()
	{
		using (GameSession game = new GameSession())
		{
			User user = game.Server.Users.Last();
			PlayQuiz(game);
			GameServerStandIn.Quiz quiz = user.Quizzes.Single();
			Assert.True(quiz.Saved);
			// The total counts up to the quiz's points and the first game's bonus.
			int total = quiz.Points + user.Awards.Sum(a => a.Points);
			game.Until(() => game.Screen.Contains("TotalValue: " + total), "the total " + total);
			Assert.Contains("CorrectAnswersLabel: " + quiz.Correct, game.Screen);
			Assert.Contains("NameLabel: Daily Training", game.Screen);
			Assert.Equal(4, user.Games);

			// A guest's first game leads to the account screen; staying a guest plays again.
			game.Do("click QuizManager/ScorePanel/PlayAgainButton");
			game.Shown("LoginPanel");
			game.Do("click QuizManager/LoginPanel/m_RemainAsGuestButton");
			game.Until(() => game.Active("QuizPanel"), "the second quiz");
			Assert.Equal(3, user.Games);
		}
	}

	[Fact]
	public void WithNoGamesLeftTheMenuShowsTheGamesPopup()
	{
		using (GameSession game = new GameSession())
		{
			User user = game.Server.Users.Last();
			user.Games = 0;
			game.Do("call QuizManager GoToQuizLoadingPanel");
			game.Until(() => game.Active("m_GamesPopup"), "the games popup");
			game.Until(() => game.Active("MenuPanel"), "the menu");
			Assert.False(game.Active("QuizPanel"));
			Assert.Empty(user.Quizzes);
		}
	}

	[Fact]
	public void TheGamesBarCountsDownTheWholeWaitAndThePopupCrossesTheGamesNotHad()
	{
		using (GameSession game = new GameSession())
		{
			// The server's answer after one quiz: 4 games, the next in 1 h 21 min 57 s.
			game.Game.GetMoreGamesBar.UpdateAvailableGamesInformation(4, 4917, DoubleGamesStatus.Disabled, 0, false, false);
			game.Until(() => game.Screen.Contains("RemainingTimeLabel: 1:21:5"), "the whole wait on the bar");

			game.Do("call QuizManager ActivateGamesPopupTopBar");
			game.Until(() => game.Screen.Contains("m_Clock: 1:21:5"), "the wait on the popup");
			const string slots = "QuizManager/m_GamesPopup/m_SorterSimple/GamesPrefabController";
			for (int i = 1; i <= 5; i++)
			{
				GamesPrefabController slot = Commands.Find(slots + (i > 1 ? "#" + i : "")).GetComponent<GamesPrefabController>();
				Assert.Equal(i.ToString(), slot.m_GameIndex.text);
				Assert.Equal(i == 5, slot.m_CrossTexture.activeSelf);
			}
			Assert.False(game.Active("m_GamesPopup/m_SorterDouble"));
		}
	}

	[Fact]
	public void TheTrophyOfTheFirstQuizPopsUpAndOpensTheTrophyRoom()
	{
		using (GameSession game = new GameSession())
		{
			PlayQuiz(game);
			game.Wait(1);
			game.Do("click QuizManager/ScorePanel/NextButton");
			game.Shown("LoginPanel");
			game.Do("click QuizManager/LoginPanel/m_RemainAsGuestButton");

			game.Until(() => game.Active("MenuPanel/TrophiesPopup"), "the trophy popup");
			Assert.Contains("NameLabel: Kick-off", game.Screen);
			// The popup slides in, listens, and closes by itself 3 s later.
			game.Wait(2);
			game.Do("click QuizManager/MenuPanel/TrophiesPopup/OkButton");
			game.Until(() => game.Active("TrophiesRoomPanel") && game.Active("TrophiesRoomPanelPopUp"), "the trophy room and its detail");
			Assert.Contains("DescriptionLabel: Play your first quiz", game.Screen);
			Assert.Contains("Season ticket", game.Screen);

			game.Wait(1);
			game.Do("click QuizManager/TrophiesRoomPanelPopUp/CloseButton");
			game.Until(() => !game.Active("TrophiesRoomPanelPopUp"), "the detail closed");
			Assert.True(game.Active("TrophiesRoomPanel"));
		}
	}

	[Fact]
	public void TheBonusProgressListsTheBonusesAndACompletedOneIsSharedOnFacebook()
	{
		using (GameSession game = new GameSession())
		{
			// A player of an earlier session, with Facebook and five shares: the last bonus is complete.
			User user = game.Server.Users.Last();
			user.FacebookId = "1000";
			user.Guest = false;
			user.TeamId = 1;
			user.Posts.AddRange(Enumerable.Repeat(1, 5));
			game.Start();
			game.Until(() => game.Active("MenuPanel"), "the menu");

			game.Do("call QuizManager GoToBonusProgress");
			game.Shown("BonusProgressPanel");
			const string row = "QuizManager/BonusProgressPanel/BonusProgress/BonusProgressPrefab(Clone)#5";
			Assert.Contains("BonusProgressPrefab(Clone)#5/LevelLabel: BonusProgress.Completed", game.Screen);
			UIBonusProgress shared = Commands.Find(row).GetComponent<UIBonusProgress>();
			game.Do("call " + row + " FacebookBonusShare");
			game.Until(() => user.Posts.Count == 6, "the share on the server");
			// The list comes again from the server, the shared bonus with its button off.
			game.Until(() => Commands.Find(row).GetComponent<UIBonusProgress>() != shared, "the list reloaded");
			Assert.False(Commands.Find(row).GetComponent<UIBonusProgress>().m_FacebookShareButton.isEnabled);

			// Four rows at a time: the list scrolls down to its last bonus, and a shorter list starts at its top.
			UIBonusProgressList list = Commands.Find("QuizManager/BonusProgressPanel/BonusProgress").GetComponent<UIBonusProgressList>();
			Func<string[]> rows = () => list.GetComponentsInChildren<UIBonusProgress>().Where(r => r.BonusProgress != null).Select(r => r.BonusProgress.Name).ToArray();
			list.MaxResults = 4;
			list.SetFirstResult(5);
			game.Wait(0.1);
			Assert.Equal(new[] { "Sharpshooter", "Flawless", "Regular", "Socialite" }, rows());
			list.SetBonus(list.GetBonus().Take(2).ToList());
			game.Wait(0.1);
			Assert.Equal(new[] { "Daily Training", "Sharpshooter" }, rows());
		}
	}

	[Fact]
	public void SharingABonusWithoutFacebookOpensTheAccountScreen()
	{
		using (GameSession game = new GameSession())
		{
			game.Do("call QuizManager GoToBonusProgress");
			game.Shown("BonusProgressPanel");
			game.Do("call QuizManager/BonusProgressPanel/BonusProgress/BonusProgressPrefab(Clone) FacebookBonusShare");
			game.Until(() => game.Active("LoginPanel"), "the account screen");
			Assert.Empty(game.Server.Users.Last().Posts);
		}
	}
}
