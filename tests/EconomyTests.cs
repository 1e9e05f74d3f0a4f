using System.Linq;
using ProjectAutomata;
using UnityEngine;
using Xunit;

namespace Tests
{
	public class EconomyTests
	{
		static IMoneyAgent money => Player.localPlayer.Get<IMoneyAgent>();

		[Fact]
		public void BreadDeliveredToATownsShopIsSoldAndTheTownGrows()
		{
			try
			{
				GameStart.NewGame();
				Shop shop = Object.FindObjectsOfType<Shop>().First();
				ProductDefinition bread = GameData.instance.GetAsset<ProductDefinition>("bread");
				Assert.Contains(bread, shop.sold);
				int population = shop.settlement.population;
				// A delivery by the player, as a truck's unloading puts it.
				Assert.Equal(10, shop.storage.Put(bread, 10, Player.localPlayer));
				GameStart.Click("Speed3");
				GameDate start = TimeManager.instance.today;
				GameStart.RunUntil(() => shop.storage.Count(bread) < 10 && shop.settlement.population > population, 3000);
				Assert.True(money.GetIncome(start, TimeManager.instance.today, MoneyManager.instance.productTradeCategory) > 0);
				Assert.True(shop.settlement.population > population);
			}
			finally
			{
				GameStart.Quit();
			}
		}

		[Fact]
		public void LoanTakenFromATownRepaidAndRefusedPastTheLimit()
		{
			try
			{
				GameStart.NewGame();
				ILoansAgent loans = Player.localPlayer.loans;
				Assert.Single(loans.loans);
				GameStart.Click("Loans");
				for (int i = 0; i < 3; i++)
				{
					GameStart.Click("Offers");
					GameStart.Click("Offer1");
					GameStart.Click("TakeLoan");
				}
				// The starter loan and two towns' fill the three slots; the third town's is refused.
				Assert.Equal(3, loans.loans.Count);
				double balance = MoneyManager.instance.GetBalance(money);
				Loan starter = loans.loans.OrderBy(l => l.apr).First();
				GameStart.Click("Repay1");
				Assert.Equal(2, loans.loans.Count);
				Assert.DoesNotContain(starter, loans.loans);
				Assert.Equal(balance - starter.amount, MoneyManager.instance.GetBalance(money), 0);
			}
			finally
			{
				GameStart.Quit();
			}
		}

		[Fact]
		public void RepayingWithTooLittleMoneyIsRefused()
		{
			try
			{
				GameStart.NewGame();
				MoneyManager.instance.SetBalance(money, 1000);
				GameStart.Click("Loans");
				GameStart.Click("Repay1");
				Assert.Single(Player.localPlayer.loans.loans);
				Assert.Equal(1000, MoneyManager.instance.GetBalance(money), 0);
			}
			finally
			{
				GameStart.Quit();
			}
		}

		[Fact]
		public void MoneyBelowZeroAtTheMonthsEndIsBankruptcy()
		{
			try
			{
				GameStart.NewGame();
				bool bankrupt = false;
				EventDispatcher.instance.AddReceiver<BankruptEvent>(this, e => bankrupt |= e.actor == Player.localPlayer);
				MoneyManager.instance.SetBalance(money, -1000);
				GameStart.Click("Speed3");
				GameStart.RunUntil(() => bankrupt, 3000);
				Assert.True(bankrupt);
			}
			finally
			{
				GameStart.Quit();
			}
		}
	}
}
