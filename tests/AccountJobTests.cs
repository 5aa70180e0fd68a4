using System.Linq;
using GameServerStandIn;
using Xunit;

/// <summary>
/// The account jobs: the automatic guest account and login, the account screen, e-mail accounts
/// with their password screen, and Facebook.
/// </summary>
[Collection("PlayerLoop")]
public class AccountJobTests
{
	const string Email = "fan@mail.example";

	/// <summary>The account the game has stored on this device.</summary>
	static string StoredUserId
	{
		// Reads through the Analytics singleton's LocalStorage, so after StartOnNewDevice it gives
		// the new device's stored account, not the first one's.
		get { return MonoBehaviourSingleton<Analytics>.Instance.LocalStorage.GetUserId(); }
	}

	static void OpenAccountScreen(GameSession game)
	{
		// The account screen is opened by calling the QuizManager method directly, and Shown then
		// waits one more second so that the panel's buttons are hooked before anything is clicked.
		game.Do("call QuizManager GoToAccountLinkEditor");
		game.Shown("LoginPanel");
	}

	/// <summary>Gives the age consent on the account screen and links an e-mail to the current account.</summary>
	static void LinkEmail(GameSession game, string email)
	{
		OpenAccountScreen(game);
		game.Do("click QuizManager/LoginPanel/m_AgeButton");
		game.Do("click QuizManager/LoginPanel/CreateAccountEmailButton");
		game.Shown("AccountCreationPanel");
		game.Do("type QuizManager/AccountCreationPanel/EmailInput " + email);
		game.Do("click QuizManager/AccountCreationPanel/OkButton");
	}

	static void LinkFacebook(GameSession game)
	{
		OpenAccountScreen(game);
		game.Do("click QuizManager/LoginPanel/m_AgeButton");
		game.Do("click QuizManager/LoginPanel/CreateAccountWithFacebookButton");
	}

	/// <summary>
	/// One device registers the e-mail; a guest on a second device links the same e-mail and is asked
	/// for its password. Returns the e-mail's account.
	/// </summary>
	static User ToPasswordScreen(GameSession game)
	{
		LinkEmail(game, Email);
		// The server records the e-mail only after a request, so frames run until it appears;
		// Single then fails if more than one user has that e-mail.
		game.Until(() => game.Server.Users.Any(u => u.Email == Email), "the registered account");
		User owner = game.Server.Users.Single(u => u.Email == Email);

		// A new PlayerPrefs file makes the next start create another guest on the same server, so
		// that guest links an e-mail that already has an account.
		game.StartOnNewDevice();
		game.Until(() => game.Active("MenuPanel"), "the menu of a guest on a new device");
		LinkEmail(game, Email);
		game.Shown("ManualLoginPanel");
		return owner;
	}

	static void TypePassword(GameSession game, string password)
	{
		game.Do("type QuizManager/ManualLoginPanel/PasswordInput " + password);
		game.Wait(0.2);
		game.Do("click QuizManager/ManualLoginPanel/OkButton");
	}

	[Fact]
	public void FirstStartCreatesAGuestAndTheSecondLogsInWithTheStoredAccount()
	{
		using (GameSession game = new GameSession())
		{
			// The constructor has already run the first start to the menu, so the guest it created
			// is the server's last user and its nickname is on screen.
			User guest = game.Server.Users.Last();
			Assert.True(guest.Guest);
			Assert.Contains(guest.Nickname, game.Screen);

			// This start keeps the same PlayerPrefs file. The last user's id staying the same
			// shows that the stored account logged in and no second guest was made.
			game.Start();
			game.Until(() => game.Active("MenuPanel"), "the main menu after a second start");
			Assert.Equal(guest.Id, game.Server.Users.Last().Id);
		}
	}

	[Fact]
	public void AFirstStartWithoutTheServerShowsTheErrorWhoseCloseCreatesTheGuestOnceTheServerAnswers()
	{
		// Passing false skips waiting for the menu, so the server can be stopped while the first
		// start is still running. The port is kept so that the server can come back at the same
		// Url the game holds.
		using (GameSession game = new GameSession(false))
		{
			int port = new System.Uri(game.Url).Port, users = game.Server.Users.Count;
			game.Server.Stop();
			game.Shown("DialogPanel", "the connection error");
			game.Server.Start(port);
			game.Do("click QuizManager/DialogPanel/CloseButton");
			game.Until(() => game.Active("MenuPanel"), "the main menu");
			// Counting exactly one new guest shows that the guest was created only by the retry
			// after the restart, and only once.
			Assert.Equal(users + 1, game.Server.Users.Count);
			Assert.True(game.Server.Users.Last().Guest);
		}
	}

	[Fact]
	public void WithoutTheAgeConsentTheAccountScreenOnlyWarnsAndTheGuestMayStayOne()
	{
		using (GameSession game = new GameSession())
		{
			OpenAccountScreen(game);
			UITweener warning = game.Game.LoginPanel.m_Warning;
			// The warning tweener is enabled while it plays. Waiting until it is at rest means
			// that its being enabled after the click proves the click started it.
			game.Until(() => !warning.enabled, "the warning at rest");
			game.Do("click QuizManager/LoginPanel/CreateAccountEmailButton");
			Assert.True(warning.enabled);
			game.Until(() => !warning.enabled, "the warning played");
			game.Do("click QuizManager/LoginPanel/CreateAccountWithFacebookButton");
			Assert.True(warning.enabled);
			game.Wait(2);
			Assert.True(game.Active("LoginPanel"));
			Assert.False(game.Active("AccountCreationPanel"));
			Assert.True(game.Server.Users.Last().Guest);

			// The effect of the ads button is checked through the value LocalStorage stores, not
			// through the button itself.
			game.Do("click QuizManager/LoginPanel/m_AddsButton");
			Assert.True(MonoBehaviourSingleton<Analytics>.Instance.LocalStorage.GetAddsSettings());

			game.Do("click QuizManager/LoginPanel/m_RemainAsGuestButton");
			game.Until(() => game.Active("MenuPanel") && !game.Active("LoginPanel"), "the menu again");
		}
	}

	[Fact]
	public void AGuestLinksAnEmailAndBecomesARegisteredAccount()
	{
		using (GameSession game = new GameSession())
		{
			LinkEmail(game, Email);
			game.Until(() => game.Active("TeamSelectionPanel"), "the team selection of a registered account");
			User user = game.Server.Users.Last();
			Assert.Equal(Email, user.Email);
			// A fresh e-mail turns the guest itself into the registered account, with no password
			// until one is set, and the device keeps that account's id.
			Assert.False(user.Guest);
			Assert.Null(user.Password);
			Assert.Equal(user.Id.ToString(), StoredUserId);
		}
	}

	[Fact]
	public void AnEmailOfAnotherAccountAsksForItsPasswordAndAWrongOneIsShownAsAnError()
	{
		using (GameSession game = new GameSession())
		{
			User owner = ToPasswordScreen(game);
			// The owner has since set a password in the options.
			owner.Password = "secret1";

			// A wrong password leaves the device on the guest. The error's key appears on screen,
			// and closing the dialog returns to the password panel so that the player can retry.
			TypePassword(game, "1234");
			game.Shown("DialogPanel");
			Assert.Contains("InvalidPassword", game.Screen);
			game.Do("click QuizManager/DialogPanel/CloseButton");
			game.Shown("ManualLoginPanel");

			TypePassword(game, "secret1");
			game.Until(() => game.Active("TeamSelectionPanel"), "the e-mail's account");
			// The right password switches the stored account to the e-mail's owner, not the guest
			// of this device.
			Assert.Equal(owner.Id.ToString(), StoredUserId);
		}
	}

	[Fact]
	public void ThePasswordScreenSendsAPasswordReset()
	{
		using (GameSession game = new GameSession())
		{
			User owner = ToPasswordScreen(game);

			game.Do("click QuizManager/ManualLoginPanel/ForgottenPasswordButton");
			game.Until(() => game.Screen.Contains("ManualLogin.PasswordReset"), "the reset message");
			// The reset is counted on the owner's server record, so one click gives exactly one
			// reset.
			Assert.Equal(1, owner.PasswordResets);
		}
	}

	[Fact]
	public void FacebookLinksTheGuestAndLogsASecondDeviceIntoThatAccount()
	{
		using (GameSession game = new GameSession())
		{
			LinkFacebook(game);
			game.Until(() => game.Active("TeamSelectionPanel"), "the team selection of the Facebook account");
			User owner = game.Server.Users.Last();
			// The constructor logged Facebook out, so this link gives the guest the Facebook id
			// and makes it registered.
			Assert.NotNull(owner.FacebookId);
			Assert.False(owner.Guest);

			game.StartOnNewDevice();
			game.Until(() => game.Active("MenuPanel"), "the menu of a guest on a new device");
			LinkFacebook(game);
			// Both conditions are needed because the panel could show before the stored id
			// changes. The last user, the second device's guest, stays a guest; the device only
			// logs into the owner.
			game.Until(() => StoredUserId == owner.Id.ToString() && game.Active("TeamSelectionPanel"), "the Facebook account on the new device");
			Assert.True(game.Server.Users.Last().Guest);
		}
	}

	[Fact]
	public void AnEmailAccountLinksFacebookInThePopUpAndAFacebookOfAnotherAccountIsShownAsAnError()
	{
		using (GameSession game = new GameSession())
		{
			LinkEmail(game, Email);
			game.Until(() => game.Active("TeamSelectionPanel"), "the team selection of the e-mail account");
			game.Do("call QuizManager GoToPopUpFBLogin");
			game.Shown("PopUpFBLogIn");
			game.Do("call QuizManager/PopUpFBLogIn OnFacebookButton");
			game.Until(() => game.Active("TeamSelectionPanel") && !game.Active("PopUpFBLogIn"), "the panel before the pop-up");
			User user = game.Server.Users.Single(u => u.Email == Email);
			Assert.NotNull(user.FacebookId);

			// Meanwhile another account takes this Facebook user.
			game.Server.Users.First().FacebookId = user.FacebookId;
			// With the id moved to the first account, linking again from the pop-up finds it
			// taken. The e-mail account must stay without a Facebook id, and the pop-up must stay
			// open after the error.
			user.FacebookId = null;
			game.Do("call QuizManager GoToPopUpFBLogin");
			game.Shown("PopUpFBLogIn");
			game.Do("call QuizManager/PopUpFBLogIn OnFacebookButton");
			game.Shown("DialogPanel");
			Assert.Contains("UserAlreadyExist", game.Screen);
			game.Do("click QuizManager/DialogPanel/CloseButton");
			game.Until(() => game.Active("PopUpFBLogIn") && !game.Active("DialogPanel"), "the pop-up again");
			Assert.Null(user.FacebookId);
		}
	}
}
