using System.Linq;
using ProjectAutomata;
using UnityEngine;
using Xunit;

namespace Tests
{
	public class ContractsTests
	{
		static double Balance() => MoneyManager.instance.GetBalance(Player.localPlayer.money);

		// A town offers a contract for ore; its offer goes to auction, and the player's bid wins it.
		static DeliveryContract OfferAndWin(out Settlement town, string product = "ore")
		{
			town = SettlementManager.instance.settlements.OfType<Settlement>().First(s => s.buildings.contractTarget);
			town.contracts.OfferNewContract(GameData.instance.GetAsset<ProductDefinition>(product));
			DeliveryContract contract = town.contracts.currentContract;
			GameStart.Click("Bid");
			GameStart.RunUntil(() => AuctionsManager.instance.currentAuction == null, 600);
			Assert.Contains(contract, Player.localPlayer.contracts.activeContracts);
			return contract;
		}

		[Fact]
		public void ContractIsOfferedAcceptedAndPaidOrFailed()
		{
			try
			{
				GameStart.NewGame();
				// Delivered in full before the end date: the town pays the reward.
				DeliveryContract paid = OfferAndWin(out Settlement town);
				double before = Balance();
				town.buildings.contractTarget.storage.Put(paid.product, paid.amount, Player.localPlayer);
				GameStart.RunUntil(() => Player.localPlayer.contracts.activeContracts.count == 0, 600);
				Assert.True(paid.fulfilled);
				Assert.Equal(before + paid.reward.money, Balance(), 0);

				// Nothing delivered: once its days run out it fails and the player pays the penalty.
				DeliveryContract failed = OfferAndWin(out town);
				before = Balance();
				GameStart.RunUntil(() => Player.localPlayer.contracts.activeContracts.count == 0, 2400);
				Assert.True(failed.failed);
				Assert.Equal(before - failed.penalty.money, Balance(), 0);
			}
			finally
			{
				GameStart.Quit();
			}
		}

		[Fact]
		public void AuctionBidIsWonAndItsCampaignChangesLoanInterestUntilItEnds()
		{
			try
			{
				GameStart.NewGame();
				PrAndMarketingManager.instance.StartAuction(GameData.instance.GetAsset<PrAndMarketingAuctionDefinition>("prCampaign"));
				Auction auction = AuctionsManager.instance.currentAuction;
				double before = Balance();
				GameStart.Click("Bid");
				Assert.Equal(Player.localPlayer, auction.highestBid.bidder);
				GameStart.RunUntil(() => AuctionsManager.instance.currentAuction == null, 600);
				Assert.Equal(before - auction.startBid, Balance(), 0);

				Settlement town = (Settlement)auction.auctioner;
				PrAndMarketingEventSource campaign = town.GetComponent<PrAndMarketingEventSource>();
				Assert.Equal(Player.localPlayer, campaign.targetedActor);
				Assert.Equal(0.8f, Player.localPlayer.modifiers.GetLoanInterestModifier(town), 3);
				Time.timeScale = 8f;
				GameStart.RunUntil(() => !campaign.hasEvent, 3000);
				Assert.Equal(1f, Player.localPlayer.modifiers.GetLoanInterestModifier(town), 3);
			}
			finally
			{
				GameStart.Quit();
			}
		}

		[Fact]
		public void BidWithTooLittleMoneyIsRefused()
		{
			try
			{
				GameStart.NewGame();
				PrAndMarketingManager.instance.StartAuction(GameData.instance.GetAsset<PrAndMarketingAuctionDefinition>("prGala"));
				double before = Balance();
				GameStart.Click("Bid");
				Assert.Empty(AuctionsManager.instance.currentAuction.bids);
				Assert.False(Player.localPlayer.Get<AuctionsAgent>().hasBid);
				Assert.Equal(before, Balance(), 0);
			}
			finally
			{
				GameStart.Quit();
			}
		}
	}
}
