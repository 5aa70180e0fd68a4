using System.Linq;
using GameServerStandIn;
using Xunit;

/// <summary>The shop jobs: coin packs bought through the store, boosters bought with coins.</summary>
[Collection("PlayerLoop")]
public class ShopJobTests
{
	const string Pack550 = "click QuizManager/GetCoinsPanel/m_Grid/m_CoinPrefab(Clone)#2/m_PurchaseButton";
	const string Refill = "click QuizManager/GetProductsPanel/m_Grid/m_ProductPrefab(Clone)/m_PurchaseButton";
	const string WeekPass = "click QuizManager/GetProductsPanel/m_Grid/m_ProductPrefab(Clone)#2/m_PurchaseButton";

	/// <summary>A guest at the mounted main menu, with these coins and games on the server, opens a shop.</summary>
	static GameSession OpenShop(string start, string shown, int coins = 0, int games = 5)
	{
		GameSession game = new GameSession();
		game.Until(() => !game.Game.MenuPanel.MountScreen, "the main menu mounted");
		game.Server.Users.Last().Coins = coins;
		game.Server.Users.Last().Games = games;
		game.Do("call QuizManager " + start);
		game.Until(() => game.Screen.Contains(shown), shown);
		return game;
	}

	[Fact]
	public void TheCoinShopListsTheStorePacksAndTheStoreTakesNoPayment()
	{
		using (GameSession game = OpenShop("GoToGetCoinsTopBar", "1200 coins"))
		{
			Assert.Contains("500 coins [FFFF00]+ 50 free", game.Screen);
			PurchasableCoin large = game.Game.m_PurchaseManager.m_PurchasableCoins.Single(p => p.m_Id == "coins.1200");
			Assert.Equal(new UnityEngine.Vector2(128, 96), large.m_SpriteDimensions);
			Assert.Equal(new UnityEngine.Vector2(4, 8), large.m_SpritePosition);
			// Four packs, three a column: the fourth heads the second column, and the list scrolls over the first column's three rows.
			UnityEngine.BoxCollider list = game.Game.GetCoinsPanel.m_Grid.GetComponent<UnityEngine.BoxCollider>();
			Assert.True(list.enabled);
			Assert.Equal(300, list.size.y);
			game.Do(Pack550);
			game.Until(() => game.Active("DialogPanel"), "the purchase error");
			Assert.Equal(0, game.Server.Users.Last().Coins);

			// With the server gone, the coin count reports its error.
			game.Server.Stop();
			JsonError failed = null;
			BRANOLIO.Extensions.UnityEngine.CoroutineExtensions.BeginCoroutine(game.Game.GetBackend().GetNumberOfCoins(coins => { }, error => failed = error));
			game.Until(() => failed != null, "the coin count's error");
		}
	}

	[Fact]
	public void APaidPackAddsItsCoinsOnTheServerAndOnTheLabel()
	{
		using (GameSession game = OpenShop("GoToGetCoins", "550 coins"))
		{
			Unibiller.CompleteNextPurchaseForTest = true;
			game.Do(Pack550);
			game.Until(() => game.Screen.Contains("m_CoinsLabel: 550"), "550 coins on the label");
			Assert.Equal(550, game.Server.Users.Last().Coins);
			Assert.False(game.Active("DialogPanel"));
		}
	}

	[Fact]
	public void ShortOfCoinsABoosterShowsTheNoCoinsPopUpAndIsNotBought()
	{
		using (GameSession game = OpenShop("GetMoreGames", "Season pass", 100, 0))
		{
			User user = game.Server.Users.Last();
			game.Do(WeekPass);
			game.Until(() => game.Active("m_NoCoinsPopUp"), "the no-coins popup");
			Assert.Equal(100, user.Coins);
			Assert.Equal(0, user.DoubleState);
			game.Do("key Escape");
			game.Until(() => !game.Active("m_NoCoinsPopUp"), "the popup closed");

			// The client counted 100 coins, enough for a refill; the server, which has none left, refuses it.
			user.Coins = 0;
			game.Do(Refill);
			game.Until(() => game.Active("m_NoCoinsPopUp"), "the no-coins popup after the server's refusal");
			Assert.Equal(0, user.Games);
		}
	}

	[Fact]
	public void BoughtWithCoinsTheRefillFillsTheGamesAndTheWeekPassDoublesThem()
	{
		using (GameSession game = OpenShop("GoToGetProductsLifesPopUp", "Week pass", 1000, 0))
		{
			User user = game.Server.Users.Last();
			game.Do(Refill);
			game.Until(() => game.Screen.Contains("NumberOfGamesLabel: 5") && game.Screen.Contains("m_CoinsLabel: 950"), "the games refilled");
			Assert.Equal(950, user.Coins);

			game.Do(WeekPass);
			game.Until(() => game.Screen.Contains("NumberOfGamesLabel: 10") && game.Screen.Contains("m_CoinsLabel: 800"), "ten games");
			Assert.Equal(800, user.Coins);
			Assert.Equal(1, user.DoubleState);
			game.Until(() => MonoBehaviourSingleton<AutoFade>.Instance.CurrentStatus == AutoFade.Status.Waiting, "the shop uncovered after the purchase");

			// The shop (reloaded while the pass was being applied) shows the pass's countdown when opened again.
			game.Do("call QuizManager GoToGetProducts");
			game.Until(() => game.Screen.Contains("GetProducts.Days") && game.Screen.Contains("Your games are full"), "the pass's countdown");
		}
	}
}
