using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GameServerStandIn;
using UnityEngine;
using Xunit;

/// <summary>The options, messages and lives, sharing, static pages and debug jobs.</summary>
[Collection("PlayerLoop")]
public class OptionsJobTests
{
	/// <summary>
	/// Path prefix of the options panel; widget names are appended to it to address its buttons and
	/// inputs.
	/// </summary>
	const string Options = "QuizManager/OptionsPanel/";

	/// <summary>A session at the mounted main menu; the account is first changed on the server when asked.</summary>
	static GameSession AtMenu(Action<User> account = null)
	{
		// A new session runs as the guest the server created for it, which is the last user in the
		// server's list.
		GameSession game = new GameSession();
		if (account != null)
		{
			// The account is edited on the server record and then the session is started again, so
			// the client loads the changed, non-guest account with team 1.
			User user = game.Server.Users.Last();
			user.Guest = false;
			user.TeamId = 1;
			account(user);
			game.Start();
		}
		// Mounting is part of reaching the menu: until MountScreen is false the menu is not ready
		// to be used.
		game.Until(() => game.Active("MenuPanel") && !game.Game.MenuPanel.MountScreen, "the main menu mounted");
		return game;
	}

	static void OpenOptions(GameSession game)
	{
		// Options are opened by a direct call rather than a click, so no menu button has to be on
		// screen.
		game.Do("call QuizManager GoToOptions");
		game.Until(() => game.Active("OptionsPanel"), "the options");
		// Its buttons listen once the panel has slid in.
		game.Wait(2);
	}

	[Fact]
	public void MutedSoundsAndNotificationsTurnedOffStayOffAfterARestart()
	{
		using (GameSession game = AtMenu())
		{
			OpenOptions(game);
			// The options show the server's nickname for the account in the username field.
			Assert.Contains("UsernameInput/label: " + game.Server.Users.Last().Nickname, game.Screen);
			// One click each on music, sound effects and notifications turns them off; SendButton
			// then saves them and leaves the options.
			game.Do("click " + Options + "MusicButton");
			game.Do("click " + Options + "SoundEffectsButton");
			game.Do("click " + Options + "NotificationButton");
			game.Do("click " + Options + "SendButton");
			game.Until(() => game.Active("MenuPanel"), "the menu after the options");
			// The notification setting reaches the server before the restart.
			Assert.False(game.Server.Users.Last().Notifications);

			// After a restart the muted music and effects come back at volume zero, and push
			// notifications stay unregistered.
			game.Start();
			game.Until(() => game.Active("MenuPanel"), "the menu after a restart");
			Assert.Equal(0f, game.Game.Jukebox.audio.volume);
			Assert.Equal(0f, game.Game.audio.volume);
			Assert.False(game.Game.Push_Woosh_Manager.GetComponent<PushNotificationsAndroid>().Registered);
		}
	}

	[Fact]
	public void APasswordMustBeGivenTwiceTheSameBeforeItIsSavedAndLogoutNeedsOne()
	{
		using (GameSession game = AtMenu(u => u.Email = "fan@mail.example"))
		{
			OpenOptions(game);
			// Logout is refused while the account has no password, so after half a second the
			// options are still shown.
			game.Do("click " + Options + "LogoutButton");
			game.Wait(0.5);
			Assert.True(game.Active("OptionsPanel"));

			// Saving with both password fields empty brings up the InvalidPassword dialog; closing
			// it leaves the options, so they are opened again.
			game.Do("click " + Options + "PasswordRoot/SavePasswordButton");
			game.Until(() => game.Screen.Contains("Title: InvalidPassword"), "the empty password error");
			game.Do("click QuizManager/DialogPanel/CloseButton");
			OpenOptions(game);
			game.Do("type " + Options + "PasswordRoot/PasswordInput secret1");
			game.Do("type " + Options + "PasswordRoot/RepeatPasswordInput secret2");
			game.Do("click " + Options + "PasswordRoot/SavePasswordButton");
			// The passwords do not match, so nothing is saved and the server password stays null.
			game.Until(() => game.Screen.Contains("Title: PasswordsNotMatch"), "the mismatch error");
			Assert.Null(game.Server.Users.Last().Password);

			game.Do("click QuizManager/DialogPanel/CloseButton");
			OpenOptions(game);
			game.Do("type " + Options + "PasswordRoot/PasswordInput secret1");
			game.Do("type " + Options + "PasswordRoot/RepeatPasswordInput secret1");
			game.Do("click " + Options + "PasswordRoot/SavePasswordButton");
			// HasPassword turns true only once the server has taken the password.
			game.Until(() => game.Game.OptionsPanel.HasPassword, "the password saved");
			Assert.Equal("secret1", game.Server.Users.Last().Password);
			// With a password set, logout creates a new guest on the server, so the user count
			// rises by exactly one.
			int users = game.Server.Users.Count;
			game.Do("click " + Options + "LogoutButton");
			game.Until(() => game.Server.Users.Count == users + 1 && game.Active("MenuPanel"), "a new guest at the menu");
			Assert.True(game.Server.Users.Last().Guest);
		}
	}

	[Fact]
	public void FriendsAskedForGamesAreGivenThemOnceADayAndGamesGivenAreCollected()
	{
		using (GameSession game = AtMenu(u => u.FacebookId = "1"))
		{
			User user = game.Server.Users.Last();
			game.Do("call QuizManager ActivateGamesPopup");
			// The popup shows its full-games label while the player still has all their games.
			Assert.True(game.Game.m_GamesPopup.GetComponent<GamesPopUpController>().m_FullGamesLabel.activeSelf);
			// Asking friends sends a request that comes back in the player's own messages;
			// accepting it gives one game.
			game.Do("call QuizManager AskFriends");
			game.Do("call QuizManager DeactivateGamesPopup");
			game.Do("call QuizManager GoToMessages");
			game.Until(() => game.Screen.Contains("AskForGameElement(Clone)/Name"), "the request for games");
			game.Do("call QuizManager/MessagesPanel SelectAll");
			game.Do("call QuizManager/MessagesPanel Accept");
			game.Until(() => game.Active("MenuPanel") && user.GamesGiven.Count == 1, "the games given");

			// The friend has sent games back; asked again the same day, the friend has to wait.
			user.Games = 3;
			game.Do("call QuizManager AskFriends");
			game.Do("call QuizManager GoToMessages");
			// A second request the same day shows a countdown of just under a day, which means it
			// is locked.
			game.Until(() => game.Screen.Contains("GiveAGameElement(Clone)/Name") && game.Screen.Contains("Time: 23:59:"), "a gift and a locked request");
			game.Do("call QuizManager/MessagesPanel SelectAll");
			// SelectAll skips the locked request, so the asking element stays unselected.
			MessageGUIElement locked = game.Game.MessagesPanel.GetComponentsInChildren<MessageGUIElement>().Single(m => m.is_asking);
			Assert.False(locked.selected);
			game.Do("call QuizManager/MessagesPanel Accept");
			// Accepting collects the one gift, so the server's game count rises from 3 to 4.
			game.Until(() => user.Games == 4, "the game collected");
			// The Facebook stand-in outlives the session: the locked request goes.
			game.Do("call QuizManager/MessagesPanel DeleteRequest " + locked.request_id_user);
		}
	}

	[Fact]
	public void WithoutFacebookMessagesAndAskingFriendsLeadToTheAccountScreen()
	{
		using (GameSession game = AtMenu())
		{
			// Without a linked account, the messages open the account screen instead.
			game.Do("call QuizManager GoToMessages");
			game.Until(() => game.Active("LoginPanel"), "the account screen from the messages");
			game.Do("call QuizManager GoToMenu");
			game.Until(() => game.Active("MenuPanel"), "the menu");
			game.Do("call QuizManager ActivateGamesPopup");
			// Asking friends without an account also closes the games popup on its way to the
			// account screen.
			game.Do("call QuizManager AskFriends");
			game.Until(() => game.Active("LoginPanel"), "the account screen from the lives");
			Assert.False(game.Game.m_GamesPopup.activeSelf);
		}
	}

	[Fact]
	public void TheAppIsSharedThroughThePhoneAndAScoreOnFacebook()
	{
		using (GameSession game = AtMenu(u => u.FacebookId = "1"))
		{
			// Standard error is swapped for a writer so the device share call can be read; finally
			// puts the old stream back even if the command throws.
			TextWriter console = Console.Error;
			StringWriter device = new StringWriter();
			Console.SetError(device);
			try
			{
				game.Do("call QuizManager ShareText");
			}
			finally
			{
				Console.SetError(console);
			}
			Assert.Contains("com.quataza.SharingMenu.shareText(null, Share.Title, Share.Subject, Share.Message Share.Link, text/plain)", device.ToString());

			// A quiz left to time out, at a faster clock.
			game.Do("call QuizManager GoToQuizLoadingPanel");
			// At 40x the unanswered quiz times out quickly; the fade must be back in Waiting
			// before the score screen is used, and the speed then drops back to 4.
			PlayerLoop.ClockSpeed = 40;
			game.Until(() => game.Active("ScorePanel") && AutoFade.Instance.CurrentStatus == AutoFade.Status.Waiting, "the score");
			PlayerLoop.ClockSpeed = 4;
			game.Do("call QuizManager/ScorePanel FacebookShare");
			// The Facebook button is turned off once the share has gone through.
			game.Until(() => !game.Game.ScorePanel.m_FacebookButton.isEnabled, "the score shared");
			Assert.Contains((int)PostReason.ShareScoreInFacebook, game.Server.Users.Last().Posts);
			Dictionary<string, object> post = GameSession.FacebookPosts().Last();
			Assert.Equal("Score.FBTitle", post["name"]);
			// The posted description is the total the score panel counted up to.
			Assert.Equal(game.Game.ScorePanel.TotalValue.CurrentValue.ToString(), post["description"]);
		}
	}

	[Fact]
	public void PagesOpenAndTheBackKeyLeadsToTheMenuAndThenOut()
	{
		using (GameSession game = AtMenu())
		{
			// The side menu is open when a page is chosen; back at the menu its backdrop is clear again.
			UISideBarPanel sideBar = game.Game.m_SideBar;
			// The backdrop's tween is given clear and black ends, so a clear value afterwards
			// shows it has gone back to its start.
			sideBar.m_BlockColor.from = Color.clear;
			sideBar.m_BlockColor.to = Color.black;
			game.Do("call QuizManager/m_SideBar ActivateSidebar");
			game.Until(() => sideBar.m_IsShown, "the side menu");
			game.Do("call QuizManager GoToHelp");
			game.Until(() => game.Active("HelpPanel"), "the help");
			game.Do("call QuizManager GoToPrizes");
			game.Until(() => game.Active("Prizes_Panel"), "the prizes");
			Assert.True(game.Game.Prizes_Panel.GetComponent<PanelPrizesManager>().Sprite_EN.activeSelf);
			game.Do("call QuizManager GoToCredits");
			game.Until(() => game.Active("Credits_Panel"), "the credits");
			// Escape on the credits leads back to the menu.
			game.Do("key Escape");
			game.Until(() => game.Active("MenuPanel") && !game.Active("Credits_Panel"), "the menu");
			// Two seconds let the backdrop tween finish before its colour is checked.
			game.Wait(2);
			Assert.Equal(Color.clear, sideBar.m_BlockColor.value);
			// Each of the six page calls opens one URL; only the first three are compared, the
			// count covers all six.
			foreach (string page in new[] { "OpenPrizesInfo", "PrivacyPolicy", "OpenSupport", "OpenIOSStore", "OpenGooglePlayStore", "OpenWindowsPhoneStore" })
				game.Do("call QuizManager " + page);
			Assert.Equal(new[] { "http://triviahouse.example/prizes-marcaquiz/", "http://triviahouse.example/privacy-policy/",
				"mailto:support@triviahouse.example?subject=JALMETRAQuiz support" }, PlayerLoop.OpenedUrls.Take(3));
			Assert.Equal(6, PlayerLoop.OpenedUrls.Count);

			// Escape on the menu itself asks the app to quit.
			game.Do("key Escape");
			game.Until(() => PlayerLoop.QuitRequested, "the app closed");
		}
	}

	[Fact]
	public void InSpanishThePagesAndTheSupportMailAreSpanish()
	{
		// The language is static, so it is set back to English in finally for the tests that
		// follow.
		PlayerLoop.Language = SystemLanguage.Spanish;
		try
		{
			using (GameSession game = AtMenu())
			{
				game.Do("call QuizManager GoToCredits");
				game.Until(() => game.Active("Credits_Panel"), "the credits");
				Assert.True(game.Game.Credits_Panel.GetComponent<PanelCreditManager>().Sprite_ES.activeSelf);
				Assert.False(game.Game.Credits_Panel.GetComponent<PanelCreditManager>().Sprite_EN.activeSelf);
				game.Do("call QuizManager OpenSupport");
				game.Do("call QuizManager OpenPrizesInfo");
				// The list holds exactly these two entries, so no URL was recorded before them in
				// this session.
				Assert.Equal(new[] { "mailto:support@triviahouse.example?subject=Soporte de JALMETRAQuiz", "http://triviahouse.example/es/premios-marcaquiz/" }, PlayerLoop.OpenedUrls);
			}
		}
		finally
		{
			PlayerLoop.Language = SystemLanguage.English;
		}
	}

	[Fact]
	public void ADebugBuildLogsInOnlyOnceItsServerIsSetAndCanDeleteItsData()
	{
		// The debug flag is static and is cleared in finally.
		PlayerLoop.IsDebugBuild = true;
		try
		{
			// This session does not log in by itself: after three seconds the server still has the
			// same number of users.
			using (GameSession game = new GameSession(false))
			{
				int users = game.Server.Users.Count;
				game.Wait(3);
				Assert.Equal(users, game.Server.Users.Count);
				// Typing the server address and calling SetURL logs in, which creates one guest.
				game.Do("type QuizManager/m_DebugURLWrapper/m_DebugURLInput " + game.Url);
				game.Do("call QuizManager SetURL");
				game.Until(() => game.Active("MenuPanel"), "the menu");
				User guest = game.Server.Users.Last();

				// After a restart the input still holds the address, and SetURL logs the same
				// guest in again without adding a user.
				game.Start();
				Assert.Equal(game.Url, game.Game.m_DebugURLInput.value);
				game.Do("call QuizManager SetURL");
				game.Until(() => game.Active("MenuPanel"), "the menu of the same account");
				Assert.Equal(users + 1, game.Server.Users.Count);

				// DeleteData drops the stored account, so the next login creates a second guest
				// with a different Id.
				game.Do("call QuizManager DeleteData");
				game.Start();
				game.Do("call QuizManager SetURL");
				game.Until(() => game.Active("MenuPanel"), "the menu of a new guest");
				Assert.Equal(users + 2, game.Server.Users.Count);
				Assert.NotEqual(guest.Id, game.Server.Users.Last().Id);
			}
		}
		finally
		{
			PlayerLoop.IsDebugBuild = false;
		}
	}
}
