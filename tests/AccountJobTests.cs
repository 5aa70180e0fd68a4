using System.Linq;
using Xunit;

/// <summary>The account jobs: the automatic guest account and the automatic login.</summary>
[Collection("PlayerLoop")]
public class AccountJobTests
{
	[Fact]
	public void FirstStartCreatesAGuestAndTheSecondLogsInWithTheStoredAccount()
	{
		using (GameSession game = new GameSession())
		{
			GameServerStandIn.User guest = game.Server.Users.Last();
			Assert.True(guest.Guest);
			Assert.Contains(guest.Nickname, game.Screen);

			game.Start();
			game.Until(() => game.Active("MenuPanel"), "the main menu after a second start");
			Assert.Equal(guest.Id, game.Server.Users.Last().Id);
		}
	}
}
