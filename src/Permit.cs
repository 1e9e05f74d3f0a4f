/*
 * Tracks which actor holds each permit type in each region, and adds auctions for unowned permits,
 * permit costs and per-tile action checks. Permits live in a map from region to a map from type to
 * permit, and each region and type pair has at most one Permit, which grants and loads reuse or
 * add. Auctioning checks ownership, any running auction, funds and the region cooldown, then
 * queues an auction with the caller's opening bid. Permit changes raise onRegionPermitChangeEvent.
 * Saving flattens the map into serializable records, and loading rebuilds it, storing actor id 0
 * or less as no owner.
 */
using System;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

namespace ProjectAutomata
{
	public class Permit
	{
		public Permit(Region region, PermitType type)
		{
			this.region = region;
			this.type = type;
		}

		public Region region { get; }
		public PermitType type { get; set; }
		public IActor owner { get; set; }

		/// <summary>
		/// These flags read from type each time, so reassigning type changes what the permit
		/// allows.
		/// </summary>
		public bool canBuildNetworks => type.canBuildNetworks;
		public bool canDemolishNetworks => type.canDemolishNetworks;
		public bool canTerraform => type.canTerraform;

		public int amountPaid { get; set; }
	}

	[SavegameManagerObject]
	public class PermitManager : ManagerBehaviour<PermitManager>, IWorldReadyListener
	{
		[GameDataObjectProperty(typeof(PermitType))]
		public PermitType fullPermit;
		[GameDataObjectProperty(typeof(AuctionDefinition))]
		public AuctionDefinition permitAuction;
		/// <summary>
		/// AuctionPermit copies this value into the region's own cooldown, and CanAuctionPermit
		/// refuses while that value is above zero.
		/// </summary>
		public int permitAuctionCooldown = 360;

		/// <summary>
		/// Permits keyed by region and then by type, so an actor's permits are found by scanning
		/// the inner map of a region.
		/// </summary>
		private readonly System.Collections.Generic.Dictionary<Region, System.Collections.Generic.Dictionary<PermitType, Permit>> _permits =
			new System.Collections.Generic.Dictionary<Region, System.Collections.Generic.Dictionary<PermitType, Permit>>();

		[SavegameSerialized]
		private bool _permitManagementEnabled;
		[SavegameSerialized]
		private System.Collections.Generic.List<Region> _auctionedRegions = new System.Collections.Generic.List<Region>();
		[SerializeField]
		private float _emptyRegionCostModifier = 0.75f;

		public bool permitManagementEnabled
		{
			get => _permitManagementEnabled;
			set => _permitManagementEnabled = value;
		}

		public event Action<Region> onRegionPermitChangeEvent;

		public void GrantAllPermitsToPlayer()
		{
			foreach (Region region in RegionManager.instance.regions)
			{
				GrantOrUpgradePermit(Player.localPlayer, region, fullPermit, 0);
			}
		}

		public void GrantPermitToActor(Region region, PermitType permitType, IActor actor)
		{
			// A null type means the full permit, as in the other query methods.
			permitType = permitType == null ? fullPermit : permitType;
			GrantOrUpgradePermit(actor, region, permitType, 0);
			// AI players also record the region in their own list, while other actors only get the
			// permit.
			AiPlayer player = actor as AiPlayer;
			if (player != null)
			{
				player.AddRegion(region);
			}
		}

		/// <summary>
		/// Checks in order that the permit is unowned, not already in an auction, affordable
		/// without going negative, and off cooldown. Any one failure refuses the auction.
		/// </summary>
		public bool CanAuctionPermit(IActor actor, Region region, PermitType permitType = null)
		{
			if (permitType == null)
			{
				permitType = fullPermit;
			}
			if (GetPermitOwner(region, permitType) != null)
				return false;

			// Already in an auction? Don't allow auction
			if (AuctionsManager.instance.HasPermitAuction(region, permitType))
				return false;

			int permitCost = PermitManager.instance.GetPermitCost(region, permitType);
			if (!actor.money.CanPayWithoutGoingNegative(permitCost))
				return false;
			if (region.permitAuctionCooldown > 0)
				return false;

			return true;
		}

		public bool AuctionPermit(IActor actor, Region region, PermitType permitType = null)
		{
			if (permitType == null)
			{
				permitType = fullPermit;
			}
			if (!CanAuctionPermit(actor, region, permitType))
				return false;

			var rewardGenerator = permitAuction.GetRewardGenerator<AssetRewardGenerator>();
			rewardGenerator.ResetGenerator();
			rewardGenerator.AddRegion(region);

			_auctionedRegions.Add(region);

			var auction = permitAuction.GenerateAuction(State.instance, rewardGenerator.GenerateReward());
			auction.SetDescription(region.settlement ? region.settlement.settlementName : region.name);
			// The requesting actor opens the auction at its start bid, so the affordability check
			// in CanAuctionPermit applies to that actor.
			auction.MakeBid(new Bid(actor, auction.startBid));
			AuctionsManager.instance.EnqueueAuction(auction);

			region.permitAuctionCooldown = permitAuctionCooldown;

			return true;
		}

		public void ResetAuctionedRegion(Region permitRegion)
		{
			_auctionedRegions.Remove(permitRegion);
		}

		public bool IsPermitTaken(Region region, PermitType permitType = null)
		{
			// ReferenceEquals tests only for a real null, so a destroyed PermitType reference is
			// kept rather than replaced by fullPermit, unlike the Unity == check used elsewhere.
			permitType = !ReferenceEquals(permitType, null) ? permitType : fullPermit;
			Permit permit;
			return TryGetPermit(region, permitType, out permit) && permit.owner != null;
		}

		public bool OwnsPermitForRegion(IActor actor, Region region, PermitType permitType = null)
		{
			permitType = !ReferenceEquals(permitType, null) ? permitType : fullPermit;
			Permit permit;
			return TryGetPermit(region, permitType, out permit) && permit.owner == actor;
		}

		public bool OwnsPermitForTile(IActor actor, int tile, PermitType permitType)
		{
			Region region = RegionManager.instance.GetRegionByTile(tile);
			return OwnsPermitForRegion(actor, region, permitType);
		}

		public bool OwnsPermitForAllTiles(IActor actor, System.Collections.Generic.IEnumerable<int> tiles, PermitType permitType)
		{
			foreach (int tile in tiles)
			{
				if (!OwnsPermitForTile(actor, tile, permitType))
					return false;
			}

			return true;
		}

		public bool TryGetPermit(Region region, PermitType permitType, out Permit permit)
		{
			permit = null;
			// Unity's bool conversion treats both a null region and a destroyed region as false.
			if (!region)
			{
				return false;
			}

			System.Collections.Generic.Dictionary<PermitType, Permit> permitsInRegion = _permits.GetSafe(region);
			if (!permitsInRegion.TryGetValue(permitType, out permit))
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Reuses the permit if one exists for this region and type, so an upgrade overwrites its
		/// owner and amount paid instead of adding a second record. The region is also dropped from
		/// the auctioned list.
		/// </summary>
		private void GrantOrUpgradePermit(IActor actor, Region region, PermitType permitType, int amountPaid)
		{
			ResetAuctionedRegion(region);
			Permit permit;

			System.Collections.Generic.Dictionary<PermitType, Permit> permitsInRegion = _permits.GetSafe(region);
			if (!permitsInRegion.TryGetValue(permitType, out permit))
			{
				permit = new Permit(region, permitType);
				permitsInRegion.Add(permitType, permit);
			}

			permit.owner = actor;
			permit.amountPaid = amountPaid;

			onRegionPermitChangeEvent?.Invoke(region);
		}

		public IActor GetPermitOwner(Region region, PermitType permitType = null)
		{
			permitType = !ReferenceEquals(permitType, null) ? permitType : fullPermit;
			Permit permit;
			if (TryGetPermit(region, permitType, out permit))
			{
				return permit.owner;
			}

			return null;
		}

		public int GetPermitCost(Region region, PermitType permitType = null)
		{
			if (permitType == null)
			{
				permitType = fullPermit;
			}
			System.Collections.Generic.Dictionary<PermitType, Permit> permitsInRegion = _permits.GetSafe(region);
			// The per-tile rate comes from the root of the type's parent chain. For example, with
			// 100 tiles, a root rate of 10, a modifier of 1.5 and no settlement, the cost is 100 ×
			// 10 × 1.5 × 0.75 = 1125.
			float permitCost = region.tiles.count * permitType.topLevelParent.costPerTile;
			permitCost *= permitType.costModifier;

			if (!region.settlement)
			{
				permitCost *= _emptyRegionCostModifier;
			}

			return Mathf.RoundToInt(permitCost);
		}

		public bool HasAnyPermits(IActor actor, PermitType permitType)
		{
			// Scans every region, so the cost grows with the number of regions that have permit
			// entries.
			foreach (System.Collections.Generic.KeyValuePair<Region, System.Collections.Generic.Dictionary<PermitType, Permit>> keyValue in _permits)
			{
				if (keyValue.Value.TryGetValue(permitType, out Permit permit) && permit.owner == actor)
				{
					return true;
				}
			}

			return false;
		}

		public bool CanTerraformAt(IActor actor, int tile)
		{
			return CanPerformActionAt(actor, tile, (Permit permit) => permit.canTerraform);
		}

		/// <summary>
		/// Tiles outside any region are always allowed. Otherwise the action is allowed if any
		/// permit the actor owns in that region passes the validator, whatever its type.
		/// </summary>
		private bool CanPerformActionAt(IActor actor, int tile, Func<Permit, bool> validator)
		{
			Region region = RegionManager.instance.GetRegionByTile(tile);
			if (!region)
				return true;

			System.Collections.Generic.Dictionary<PermitType, Permit> permitsInRegion = _permits.GetSafe(region);
			foreach (System.Collections.Generic.KeyValuePair<PermitType, Permit> pair in permitsInRegion)
			{
				if (pair.Value.owner != actor)
					continue;

				if (validator(pair.Value))
					return true;
			}
			return false;
		}

		public void TransferPermit(Region region, IActor actor, PermitType permitType = null)
		{
			if (permitType == null)
			{
				permitType = fullPermit;
			}
			// Only an existing permit record can change hands. amountPaid stays as it was, and the
			// event fires only on success.
			if (!TryGetPermit(region, permitType, out Permit permit))
			{
				Debug.LogError("Attempted to transfer permit for region with no owner!");
				return;
			}

			permit.owner = actor;

			onRegionPermitChangeEvent?.Invoke(region);
		}

		/// <summary>
		/// Savegames restore permits themselves, so the default grants run only for new worlds.
		/// With permit management off, the local player gets the full permit for every region at no
		/// cost.
		/// </summary>
		public void OnWorldBecameReady(bool isLoadedFromSavegame)
		{
			if (isLoadedFromSavegame)
				return;

			if (!permitManagementEnabled)
				GrantAllPermitsToPlayer();
		}

		[Serializable]
		private class SavegamePermit
		{
			public int actor;
			public System.Guid regionId;
			public SavegamePrefabIdentifier permitType;
			public int amountPaid;

			public SavegamePermit(Permit permit)
			{
				this.regionId = permit.region.id;
				this.permitType = SavegamePrefabIdentifier.Create(permit.type);
				this.amountPaid = permit.amountPaid;
				// An unowned permit is saved with actor 0, which AfterSavegameLoad reads back as
				// no owner because it treats any id of 0 or less that way.
				this.actor = permit.owner?.id ?? 0;
			}
		}

		[SavegameSerialized]
		private System.Collections.Generic.List<SavegamePermit> _savegamePermits;

		public void OnSavegameSerialize()
		{
			// Flattens every region's permits into one list just before saving.
			_savegamePermits = _permits.Values.SelectMany(v => v.Values).Select(x => new SavegamePermit(x)).ToList();
		}

		public void AfterSavegameLoad()
		{
			foreach (SavegamePermit savegamePermit in _savegamePermits)
			{
				Region region = RegionManager.instance.GetRegionById(savegamePermit.regionId);
				PermitType permitType = (PermitType)savegamePermit.permitType.GetPrefab();
				IActor actor = savegamePermit.actor <= 0 ? null : ActorManager.instance.GetActor(savegamePermit.actor);

				// Dictionary.Add throws on a repeated key, so each region and type pair may appear
				// only once in the saved list.
				_permits.GetSafe(region).Add(permitType, new Permit(region, permitType)
				{
					owner = actor,
					amountPaid = savegamePermit.amountPaid
				});
			}

			// Clears the loaded records so they are only applied once and not kept in memory.
			_savegamePermits = null;
		}
	}
}
