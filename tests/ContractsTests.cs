/*
 * Follows contracts and auctions through a new game. OfferAndWin makes a town with a contract
 * target offer a contract for a product, bids on the resulting auction through the UI, waits for
 * the auction to close, and checks the contract is now the player's. The tests then follow one
 * contract to its reward and another to its penalty, follow a PR auction to its loan-interest
 * effect and back to normal, and check a bid the player cannot afford. Balance reads the local
 * player's money. Each test quits the game in its finally block.
 */
using System.Linq;
using ProjectAutomata;
using UnityEngine;
using Xunit;

namespace Tests
{
	public class ContractsTests
	{
		static double Balance() => MoneyManager.instance.GetBalance(Player.localPlayer.money);

		// A town offers a contract for the product (ore unless named); its offer goes to auction, and the player's bid wins it.
		static DeliveryContract OfferAndWin(out Settlement town, string product = "ore")
		{
			// OfType skips settlements of other kinds. The first one with a contract target is
			// used, and First throws if none has one.
			town = SettlementManager.instance.settlements.OfType<Settlement>().First(s => s.buildings.contractTarget);
			town.contracts.OfferNewContract(GameData.instance.GetAsset<ProductDefinition>(product));
			DeliveryContract contract = town.contracts.currentContract;
			GameStart.Click("Bid");
			// The auction may take up to 600 frames to close. Only then is the contract checked
			// among the player's active ones.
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
				IMoneyAgent money = Player.localPlayer.Get<IMoneyAgent>();
				// A contract for bread: a bakery beside the road nearest to the town center makes it, and its panel chooses the town center
				// among the contracts' destinations; its trucks carry the loaves there, and with all delivered before the end date the
				// town pays the reward.
				DeliveryContract paid = OfferAndWin(out Settlement town, "bread");
				Building center = town.buildings.contractTarget.building;
				Int2 at = Tile.GetCoordinates(center.tile);
				ConnectivityNetworkLayer roads = ConnectivityNetworks.Road.realityLayer;
				bool Free(int x, int y) => Tile.IsValid(x, y) && !World.Block.IsBlocked(Tile.GetIndex(x, y)) && !World.Water.IsWater(Tile.GetIndex(x, y));
				// Every tile index from 0 to Size*Size-1 is scanned. Road tiles are kept only if
				// the two tiles below them (y-1 and y-2) are free land, then ranked by Manhattan
				// distance to the center. For example, a road at (10,12) with the center at
				// (13,10) scores 3+2=5.
				Int2 road = Enumerable.Range(0, World.Size * World.Size).Where(t => roads.At(t)).Select(t => Tile.GetCoordinates(t))
					.Where(c => Free(c.x, c.y - 1) && Free(c.x, c.y - 2)).OrderBy(c => Mathf.Abs(c.x - at.x) + Mathf.Abs(c.y - at.y)).First();
				Building bakery = Building.Create(GameData.instance.GetAsset<Building>("bakery"), road.x, road.y - 1, Direction.South, Player.localPlayer);
				// The bakery is made with Building.Create, not the placement tool, so this line
				// sends OnBuilt to its callback receivers itself.
				Utils.Invoke<Building, IBuildingBuiltCallbackReceiver>(bakery, (r, b) => r.OnBuilt(b));
				GameStart.Click("Speed3");
				// The bakery's panel is opened only once it holds at least one unit of the
				// contract's product.
				GameStart.RunUntil(() => bakery.storage.Count(paid.product) > 0, 1000);
				// The clicks go in order, with 10 frames after each so the next button exists
				// before it is clicked.
				foreach (string name in new[] { "Bakery", "Storage", "ChooseDestination", "Group Contracts", "To " + center.buildingName })
				{
					GameStart.Click(name);
					EngineLoop.RunFrames(10);
				}
				Assert.Equal(center.logistics, bakery.manualDestinations.slots[0].destination);
				GameDate start = TimeManager.instance.today;
				// A contract leaves the active list once it ends, whether fulfilled or failed.
				GameStart.RunUntil(() => Player.localPlayer.contracts.activeContracts.count == 0, 1500);
				Assert.True(paid.fulfilled);
				// The reward must show up as income under the contracts category, counted from the
				// day deliveries began.
				Assert.Equal(paid.reward.money, money.GetIncome(start, TimeManager.instance.today, MoneyManager.instance.contracts), 0);

				// Nothing delivered: once its days run out it fails and the player pays the penalty.
				DeliveryContract failed = OfferAndWin(out town);
				start = TimeManager.instance.today;
				GameStart.RunUntil(() => Player.localPlayer.contracts.activeContracts.count == 0, 1500);
				Assert.True(failed.failed);
				// The penalty is booked as an expense under the same contracts category.
				Assert.Equal(failed.penalty.money, money.GetExpenses(start, TimeManager.instance.today, MoneyManager.instance.contracts), 0);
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
				// The auction is started straight from its asset, not from a town's offer.
				PrAndMarketingManager.instance.StartAuction(GameData.instance.GetAsset<PrAndMarketingAuctionDefinition>("prCampaign"));
				Auction auction = AuctionsManager.instance.currentAuction;
				double before = Balance();
				GameStart.Click("Bid");
				// One click on Bid makes the player the highest bidder at once.
				Assert.Equal(Player.localPlayer, auction.highestBid.bidder);
				GameStart.RunUntil(() => AuctionsManager.instance.currentAuction == null, 600);
				// The money taken equals startBid, the amount of the player's single bid.
				Assert.Equal(before - auction.startBid, Balance(), 0);

				Settlement town = (Settlement)auction.auctioner;
				PrAndMarketingEventSource campaign = town.GetComponent<PrAndMarketingEventSource>();
				Assert.Equal(Player.localPlayer, campaign.targetedActor);
				// The campaign lowers the player's loan-interest modifier for this town to 0.8,
				// compared to 3 decimal places. It is 1 again once the campaign's event ends.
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
				// A refused bid leaves no entry in the auction, no bid flag on the player, and the
				// balance unchanged.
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
