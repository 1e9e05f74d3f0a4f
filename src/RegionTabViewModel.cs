/*
 * Backs a region tab in a building panel: the region's tile count and visible resources, its
 * worth, and which permit actions the local player sees. These actions are starting an auction,
 * opening one, or buying the full permit from its owner. Visibility flags are getters built on one
 * another, and prices come from PermitManager or from the owner's CompanyStats and purchase agent.
 * The action methods call PermitManager, the auction panel, the camera or the owner's agent
 * directly.
 */
using System;
using System.Collections.Generic;
using UnityEngine.Serialization;

namespace ProjectAutomata
{
	[LocalizedType]
	public class RegionTabViewModel : BuildingPanelModuleViewModel
	{
		[GameDataObjectProperty(typeof(PermitType))]
		public PermitType fullPermit;

		[FormerlySerializedAs("_resourcesToHideInUI")]
		[GameDataObjectProperty(typeof(ProductDefinition))]
		public List<ProductDefinition> resourcesToHide;

		public Region region => building?.region;

		public int tileCount => region?.tiles.count ?? default(int);
		/// <summary>
		/// Built on the first read that has a region, then returned as is on later reads.
		/// </summary>
		private List<ProductDefinition> _availableResources;
		public List<ProductDefinition> availableResources {
			get {
				if (region == null) {
					return null;
				}

				if (_availableResources == null) {
					_availableResources = new List<ProductDefinition>();
					foreach (ProductDefinition product in region.availableResources.Keys) {
						// Resources listed in resourcesToHide are left out, and the rest are
						// sorted by name ignoring case.
						if (!resourcesToHide.Contains(product)) {
							_availableResources.Add(product);
                        }
                    }
					_availableResources.Sort((x, y) => {
					    return String.Compare(x.productName, y.productName, StringComparison.OrdinalIgnoreCase);
					});
                }

				return _availableResources;
            }
        }
		public bool localPlayerHqBuilt => Player.localPlayer.hqBuilt;
		
		public bool noHeadquartersUiVisible => !localPlayerHqBuilt;
		
		public bool ownsFullPermit => region != null && ManagerBehaviour<PermitManager>.instance.OwnsPermitForRegion(Player.localPlayer, region, fullPermit);
		
		/// <summary>
		/// Requires a built headquarters, so this and noHeadquartersUiVisible are never both true;
		/// cannotAuctionOrPurchasePermitUiVisible covers either case.
		/// </summary>
		public bool permitAlreadyOwnedUiVisible => !noHeadquartersUiVisible && ownsFullPermit;
		
		public bool cannotAuctionOrPurchasePermitUiVisible => noHeadquartersUiVisible || permitAlreadyOwnedUiVisible;
		
		/// <summary>
		/// Offered only while no one owns the full permit for this region.
		/// </summary>
		public bool startAuctionUiVisible => localPlayerHqBuilt && ManagerBehaviour<PermitManager>.instance.GetPermitOwner(region, fullPermit) == null;
		
		public bool permitAlreadyAuctionedUiVisible => ManagerBehaviour<AuctionsManager>.instance.HasPermitAuction(region, fullPermit);

		private float startingBid => region == null ? default : ManagerBehaviour<PermitManager>.instance.GetPermitCost(region, fullPermit);

		public string regionWorth {
			get {
                if (!region) {
                    return "0";
                }

                IActor owner = ManagerBehaviour<PermitManager>.instance.GetPermitOwner(region);
                if (owner != null) {
                    // Uses the owner's computed region value only when the owner has both
                    // CompanyStats and a RegionPurchaseAgent; otherwise, or with no owner, the
                    // permit cost is shown.
                    if (owner.Get<CompanyStats>() && owner.Get<RegionPurchaseAgent>()) { //this will compute the owner's region value
                        return Currency.ToString((float)owner.Get<CompanyStats>().ComputeRegionValue(region, owner.Get<RegionPurchaseAgent>().assetsValueMultiplier));
                    }
                }

                return Currency.ToString(ManagerBehaviour<PermitManager>.instance.GetPermitCost(region, fullPermit));
            }
        }
		public string startingBidCurrencyString => Currency.ToString(startingBid);
		public bool canAffordStartingBid => Player.localPlayer.money.CanPayWithoutGoingNegative(startingBid);
		
		public int permitAuctionCooldown => region == null ? default : region.permitAuctionCooldown;
		
		/// <summary>
		/// The cooldown note is hidden while an auction runs, and the cannot-afford note is hidden
		/// during an auction or a cooldown, so at most one of the three shows.
		/// </summary>
		public bool permitAuctionCooldownUiVisible => !permitAlreadyAuctionedUiVisible && permitAuctionCooldown > 0;
		
		public bool cannotAffordStartingBidUiVisible => !permitAlreadyAuctionedUiVisible && !permitAuctionCooldownUiVisible && !canAffordStartingBid;
		
		/// <summary>
		/// True only when the local headquarters is built and the full permit belongs to another
		/// player whose headquarters is built in a different region.
		/// </summary>
		public bool purchasePermitUiVisible {
			get {
				if (region == null) {
					return false;
                }

				if (!localPlayerHqBuilt) {
					return false;
                }

				IPlayer owner = ManagerBehaviour<PermitManager>.instance.GetPermitOwner(region, fullPermit) as IPlayer;
				if (owner == null) {
					return false;
                }

				if (!owner.hqBuilt) {
					return false;
                }

				if (owner.hq.region == region) {
					return false;
                }

				if (owner == Player.localPlayer) {
					return false;
                }

				return true;
            }
        }

		public float permitPurchaseCost {
			get {
                if (region == null) {
                    return 0f;
                }
                // Zero when there is no region or no owner; otherwise the owner's computed region
                // value.
                IActor owner = ManagerBehaviour<PermitManager>.instance.GetPermitOwner(region);
                if (owner == null) {
                    return 0f;
                }
                return owner.Get<CompanyStats>().ComputeRegionValue(region, owner.Get<RegionPurchaseAgent>().assetsValueMultiplier);
			}
		}
		public string permitPurchaseCostCurrencyString => Currency.ToString(permitPurchaseCost);
		
		public bool canAffordPurchaseCost => Player.localPlayer.money.CanPayWithoutGoingNegative(permitPurchaseCost);
		
		public int purchasePermitCooldown => region == null ? default : region.permitPurchaseCooldown;
		
		public bool purchasePermitCooldownUiVisible => purchasePermitCooldown > 0;
		
		public bool cannotAffordPurchaseCostUiVisible => !purchasePermitCooldownUiVisible && !canAffordPurchaseCost;
		
		public void LookAtResource(ProductDefinition product)
		{
			// The camera moves only if the region reports a closest resource for the product.
			if (region.TryGetClosestResource(product, out int index))
			{
				ManagerBehaviour<CameraManager>.instance.LookAt(index, LookAtMovementType.IMMEDIATE);
			}
		}
		
		public void AuctionPermit()
		{
			ManagerBehaviour<PermitManager>.instance.AuctionPermit(Player.localPlayer, region, fullPermit);
		}
		
		public void OpenAuction()
		{
			ManagerBehaviour<AuctionUIPanel>.instance.Open();
		}
		
		public void MakePermitPurchaseOffer()
		{
			if (region == null) {
				return;
			}

			IActor owner = ManagerBehaviour<PermitManager>.instance.GetPermitOwner(region);
			var agent = owner.Get<AiPlayerRegionPurchaseAgent>();
			// The price is derived the same way as permitPurchaseCost and passed to the owner's AI
			// purchase agent, which the owner must have.
			int price = owner.Get<CompanyStats>().ComputeRegionValue(region, agent.assetsValueMultiplier);
			agent.EvaluatePermitPurchaseOffer(region, Player.localPlayer, price);
		}
	}
}
