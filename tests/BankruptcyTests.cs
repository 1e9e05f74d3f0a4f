using System.Linq;
using ProjectAutomata;
using UnityEngine;
using Xunit;

namespace Tests
{
	/// <summary>
	/// A company that fails: the player's bankruptcy screen with its loan and its game over, a bankrupt rival's assets at auction, and
	/// the hostile takeover of the player's company.
	/// </summary>
	public class BankruptcyTests
	{
		static IMoneyAgent money => Player.localPlayer.money;

		static bool Shown(string name) => Object.FindObjectsOfType<Transform>(true).Any(t => t.name == name && t.gameObject.activeInHierarchy);

		// In the red until the month's end, when the bankruptcy screen shows (its toggles follow a moment later).
		static void GoBankrupt(IMoneyAgent agent, string shown, double balance = -1000)
		{
			MoneyManager.instance.SetBalance(agent, balance);
			GameStart.Click("Speed3");
			GameStart.RunUntil(() => Shown(shown), 3000);
			Assert.True(Shown(shown), shown);
		}

		[Fact]
		public void TheBankruptcyLoanLetsPlayGoOnAndGivingUpEndsTheGame()
		{
			try
			{
				GameStart.NewGame();
				GoBankrupt(money, "TakeLoan");
				EngineLoop.RunFrames(2);
				Assert.Equal(SpeedControls.PAUSE_SPEED_LEVEL, SpeedControls.instance.level);
				GameStart.Click("TakeLoan");
				Assert.Contains(Player.localPlayer.loans.loans, l => l.type == LoanType.BANKRUPTCY);
				Assert.True(MoneyManager.instance.GetBalance(money) > 0);
				Assert.False(Shown("Bankruptcy"));

				GoBankrupt(money, "GiveUp");
				GameStart.Click("GiveUp");
				GameStart.RunUntil(() => Shown("ReturnToMainMenu"), 300);
				Assert.False(Shown("TakeLoan"));
				GameStart.Click("ReturnToMainMenu");
				GameStart.RunUntil(() => MainMenu.IsShown, 300);
				Assert.True(MainMenu.IsShown);
			}
			finally
			{
				GameStart.Quit();
			}
		}

		[Fact]
		public void WithNoLoanSlotLeftTheBankruptcyLoanIsRefused()
		{
			try
			{
				GameStart.NewGame();
				// The starter loan and two town loans fill the three loan slots.
				GameStart.Click("Loans");
				for (int i = 0; i < 2; i++)
				{
					GameStart.Click("Offers");
					GameStart.Click("Offer1");
					GameStart.Click("TakeLoan");
				}
				GameStart.Click("Loans");
				Assert.Equal(3, Player.localPlayer.loans.loans.Count);
				GoBankrupt(money, "ReturnToMainMenu");
				Assert.False(Shown("TakeLoan"));
				double balance = MoneyManager.instance.GetBalance(money);
				Object.FindObjectOfType<BankruptcyUI>().TakeLoan();
				Assert.DoesNotContain(Player.localPlayer.loans.loans, l => l.type == LoanType.BANKRUPTCY);
				Assert.Equal(balance, MoneyManager.instance.GetBalance(money));
				Assert.True(Shown("Bankruptcy"));
			}
			finally
			{
				GameStart.Quit();
			}
		}

		[Fact]
		public void NothingLeftAtTheMonthsEndIsNoBankruptcy()
		{
			try
			{
				GameStart.NewGame();
				MoneyManager.instance.SetBalance(money, 0);
				GameStart.Click("Speed3");
				GameStart.RunUntil(() => TimeManager.instance.today.Month == 2, 3000);
				EngineLoop.RunFrames(60);
				Assert.Equal(2, TimeManager.instance.today.Month);
				Assert.False(Shown("Bankruptcy"));
			}
			finally
			{
				GameStart.Quit();
			}
		}

		/// <summary>A career game with a rival, whose headquarters stand once the player's do.</summary>
		internal static AiPlayer NewGameWithRival()
		{
			AiTests.NewGameWithRivals();
			PlaceHeadquarters();
			AiPlayer ai = AiPlayerManager.instance.aiPlayers.First();
			GameStart.RunUntil(() => ai.hqBuilt, 600);
			Assert.True(ai.hqBuilt);
			return ai;
		}

		static void PlaceHeadquarters()
		{
			int hq = Enumerable.Range(0, World.Size * World.Size).First(t => t % World.Size > 4 && t / World.Size > 4 && t % World.Size < World.Size - 4 && RegionManager.instance.GetRegionByTile(t)?.settlement != null
				&& Enumerable.Range(-2, 5).All(d => Start.BarCommands.Free(t + d) && Start.BarCommands.Free(t + d * World.Size)));
			Start.Program.PointAtTile(hq % World.Size, hq / World.Size);
			EngineLoop.RunFrames(3);
			GameStart.Press(KeyCode.Mouse0);
			GameStart.RunUntil(() => Player.localPlayer.hqBuilt, 120);
			Assert.True(Player.localPlayer.hqBuilt);
		}

		// The rival's headquarters are taken down; its region and any other building of its go to the auction's winner.
		[Fact]
		public void ABankruptRivalsAssetsAreWonAtAuction()
		{
			try
			{
				AiPlayer ai = NewGameWithRival();
				Region hqRegion = ai.hq.region;
				System.Collections.Generic.List<Building> assets = ai.buildings.Where(b => b != ai.hq).ToList();
				// Deep in the red, so that what its assets fetch does not pay it off.
				GoBankrupt(ai.money, "Auction", -1000000);
				Assert.DoesNotContain(ai, AiPlayerManager.instance.aiPlayers);
				AssetsAuctionInfoUI info = Object.FindObjectOfType<AssetsAuctionInfoUI>();
				Assert.Equal(ai.actorName, info.sellerName);
				Assert.Equal(1, info.regionCount);
				GameStart.Click("Bid");
				Assert.Same(Player.localPlayer, AuctionsManager.instance.currentAuction.highestBid.bidder);
				GameStart.RunUntil(() => AuctionsManager.instance.currentAuction == null, 600);
				Assert.Same(Player.localPlayer, PermitManager.instance.GetPermitOwner(hqRegion, PermitManager.instance.fullPermit));
				Assert.All(assets, b => Assert.Same(Player.localPlayer, b.GetOwner()));
				Assert.False(ai);
				// Gone with its company, its bankruptcy check no longer runs at the next month's end (it threw there, its headquarters
				// demolished), nor are its loans paid at the month's start (each payment logged that it could not be paid).
				string exception = null;
				Application.LogCallback log = (text, trace, type) => { if (type == LogType.Exception || text.StartsWith("Cannot pay bill")) exception = text; };
				Application.logMessageReceived += log;
				int month = TimeManager.instance.today.Month;
				GameStart.Click("Speed3");
				GameStart.RunUntil(() => TimeManager.instance.today.Month != month, 3000);
				EngineLoop.RunFrames(30);
				Application.logMessageReceived -= log;
				Assert.NotEqual(month, TimeManager.instance.today.Month);
				Assert.Null(exception);
			}
			finally
			{
				EngineLoop.RunFrames(60);
				GameStart.Quit();
			}
		}

		[Fact]
		public void ARivalWithAllTheSharesTakesTheCompanyOver()
		{
			try
			{
				AiPlayer ai = NewGameWithRival();
				for (int i = 0; i < 10; i++) Start.Scenes.Console("force_purchase_shares");
				EngineLoop.RunFrames(60);
				Assert.True(Shown("HostileTakeover"));
				GameStart.Click("ReturnToMainMenu");
				GameStart.RunUntil(() => MainMenu.IsShown, 300);
				Assert.True(MainMenu.IsShown);
			}
			finally
			{
				EngineLoop.RunFrames(60);
				GameStart.Quit();
			}
		}

		// A share bundle is not sold while its company has no headquarters, nor to a buyer who cannot pay for it.
		[Fact]
		public void SharesAreNotSoldWithoutHeadquartersOrToABuyerWithoutMoney()
		{
			try
			{
				AiTests.NewGameWithRivals();
				AiPlayer ai = AiPlayerManager.instance.aiPlayers.First();
				Start.Scenes.Console("force_purchase_shares");
				Assert.Equal(0, Player.localPlayer.Get<CompanySharesAgent>().CountBundlesOwnedByCompetition());
				PlaceHeadquarters();
				MoneyManager.instance.SetBalance(ai.money, 0);
				double balance = MoneyManager.instance.GetBalance(money);
				Start.Scenes.Console("force_purchase_shares");
				Assert.Equal(0, Player.localPlayer.Get<CompanySharesAgent>().CountBundlesOwnedByCompetition());
				Assert.Equal(balance, MoneyManager.instance.GetBalance(money));
			}
			finally
			{
				EngineLoop.RunFrames(60);
				GameStart.Quit();
			}
		}
	}
}
