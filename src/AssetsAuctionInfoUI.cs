/*
 * Builds a summary of an assets auction for display. Initialize stores the auction and its reward,
 * and takes as seller whoever holds the full permit on the reward's first region. It then counts
 * the reward's buildings by kind and records how many regions the reward has.
 */
using UnityEngine;

namespace ProjectAutomata
{
	public class AssetsAuctionInfoUI : AuctionInfoUI
	{
		public int factoriesCount { get; private set; }

		public int gatherersCount { get; private set; }

		public int farmsCount { get; private set; }

		public int warehousesCount { get; private set; }

		public int regionCount { get; private set; }

		private Auction _auction;

		private AssetsAuctionReward _reward;

		private IActor _seller;

		public string sellerName
		{
			get
			{
				if (!string.IsNullOrEmpty(_seller.actorName))
				{
					return _seller.actorName;
				}
				return "Comptetitor";
			}
		}

		public override void Initialize(Auction auction)
		{
			_auction = auction;
			_reward = auction.reward as AssetsAuctionReward;
			// Relies on the reward being an AssetsAuctionReward with at least one region.
			_seller = ManagerBehaviour<PermitManager>.instance.GetPermitOwner(_reward.regions[0], ManagerBehaviour<PermitManager>.instance.fullPermit);
			ReadOnlyList<Building> buildings = _reward.buildings;
			foreach (Building val in buildings)
			{
				RecipeUser component = ((Component)val).GetComponent<RecipeUser>();
				if ((bool)component)
				{
					if (component is Farm)
					{
						farmsCount++;
					}
					else if (component is GathererHub)
					{
						gatherersCount++;
					}
					else
					{
						// Recipe users other than farms, gatherer hubs or factories are left out
						// of every count.
						if (!(component is Factory))
						{
							continue;
						}
						factoriesCount++;
					}
				}
				else if ((Object)(object)((Component)val).GetComponent<Warehouse>() != (Object)null)
				{
					// Reached only for buildings that have no RecipeUser but do have a Warehouse
					// component.
					warehousesCount++;
				}
			}
			regionCount = _reward.regions.count;
		}
	}
}
