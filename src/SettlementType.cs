/*
 * Describes a kind of settlement as a game data asset: which regions suit it, its town center and
 * initial buildings, its decorations and its sounds. After game data loads, it builds two lookups,
 * from tier to house prefabs and from tier to shop components, which the getters read. A region is
 * valid only when every configured check passes, or when there are no checks.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectAutomata
{
	[CreateAssetMenu(fileName = "New Settlement Type", menuName = "Rise of Industry/Settlements/Settlement Type")]
	[SavegameGameDataObject(gameDataType = "settlementTypes")]
	public class SettlementType : ScriptableObject, IGameDataLoadedListener
	{
		public bool ValidateRegion(Region region)
		{
			// A missing region throws rather than failing validation.
			if (!region)
			{
				throw new ArgumentNullException("region");
			}
			if (this.regionValidation.Length == 0)
			{
				return true;
			}
			foreach (SettlementTypeRegionValidationConfig settlementTypeRegionValidationConfig in this.regionValidation)
			{
				if (!settlementTypeRegionValidationConfig.ValidateRegion(region))
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Returns the stored list itself, shared with this lookup, or null for a tier without
		/// houses.
		/// </summary>
		public List<Building> GetHousePrefabs(SettlementTier tier)
		{
			List<Building> result;
			if (this._tierToPrefabs.TryGetValue(tier, out result))
			{
				return result;
			}
			return null;
		}

		public int GetAverageHouseCapacity(SettlementTier tier)
		{
			List<Building> housePrefabs = this.GetHousePrefabs(tier);
			if (housePrefabs == null)
			{
				return 0;
			}
			int totalCapacity = 0;
			foreach (Building building in housePrefabs)
			{
				// Example: two prefabs of area 4 and 6 at 100 capacity per tile sum to 1000, which
				// averages to 500.
				totalCapacity += tier.houseCapacityPerTile * building.topology.area;
			}
			return Mathf.RoundToInt((float)totalCapacity / (float)housePrefabs.Count);
		}

		public List<Shop> GetShops(SettlementTier tier, List<Shop> preAlloc = null)
		{
			// A pooled list is used when none is passed; a caller's list is appended to, not
			// cleared.
			ListPool<Shop>.GetIfNull(ref preAlloc);
			List<Shop> list;
			if (!this._tierToShops.TryGetValue(tier, out list))
			{
				return preAlloc;
			}
			foreach (Shop item in list)
			{
				preAlloc.Add(item);
			}
			return preAlloc;
		}

		public void OnGameDataLoaded()
		{
			// Both lookups are rebuilt on every game data load.
			this.InitializeHousePrefabs();
			this.InitializeShops();
		}

		private void InitializeHousePrefabs()
		{
			this._tierToPrefabs.Clear();
			List<SettlementResidentialPrefabCollection> assets = GameData.instance.GetAssets<SettlementResidentialPrefabCollection>(null);
			SettlementTier highestTier = null;
			foreach (SettlementResidentialPrefabCollection settlementResidentialPrefabCollection in assets)
			{
				// Only collections whose type is this settlement type are used, and prefabs from
				// several collections for one tier are merged.
				if (!(settlementResidentialPrefabCollection.type != this))
				{
					foreach (SettlementTier tier in settlementResidentialPrefabCollection.tiers)
					{
						this._tierToPrefabs.GetSafe(tier, null).AddRange(settlementResidentialPrefabCollection.prefabs);
						if (highestTier == null || tier.tierId > highestTier.tierId)
						{
							highestTier = tier;
						}
					}
				}
			}
			ListPool<SettlementResidentialPrefabCollection>.Return(assets);
			// Throws if no collection matches this type, since highestTier stays null.
			List<Building> highestTierPrefabs = this._tierToPrefabs[highestTier];
			// Tiers without a collection above the highest covered tier copy its prefabs.
			// Uncovered tiers at or below it are logged as missing, shown as tierId + 1.
			foreach (SettlementTier tier in GameData.instance.GetAssetsRO(typeof(SettlementTier)))
			{
				if (!this._tierToPrefabs.ContainsKey(tier))
				{
					if (tier.tierId <= highestTier.tierId)
					{
						Debug.LogError(string.Format("Collection for {0} tier ID {1} not found.", this.settlementTypeName, tier.tierId + 1));
					}
					else
					{
						// A fresh copy is made, so later changes to one tier's list leave the
						// other unchanged.
						this._tierToPrefabs[tier] = new List<Building>(highestTierPrefabs);
					}
				}
			}
		}

		/// <summary>
		/// Maps each tier to shop components of buildings that list this type. The table is
		/// cleared first, so a repeat load rebuilds it.
		/// </summary>
		private void InitializeShops()
		{
			this._tierToShops.Clear();
			foreach (Building building in GameData.instance.GetAssetsRO(typeof(Building)))
			{
				Shop component = building.GetComponent<Shop>();
				if (!(component == null) && component.settlementTypes.Contains(this))
				{
					foreach (SettlementTier key in component.settlementTiers)
					{
						this._tierToShops.GetSafe(key, null).Add(component);
					}
				}
			}
		}

		[FormerlySerializedAs("_priority")]
		public int priority;

		[FormerlySerializedAs("_regionValidation")]
		public SettlementTypeRegionValidationConfig[] regionValidation;

		[FormerlySerializedAs("_settlementTypeName")]
		public string settlementTypeName;

		[GameDataObjectProperty(typeof(Building), null)]
		[FormerlySerializedAs("_tradingCenterPrefab")]
		public Building townCenterPrefab;

		[GameDataObjectProperty(typeof(Building), null)]
		public List<Building> initialBuildings;

		[FormerlySerializedAs("_decorations")]
		public SettlementDecorationConfig[] decorations;

		public AudioEvent settlementAmbianceSounds;

		[FormerlySerializedAs("_plantTreeChance")]
		[Range(0f, 1f)]
		public float plantTreeChance = 0.5f;

		private Dictionary<SettlementTier, List<Building>> _tierToPrefabs = new Dictionary<SettlementTier, List<Building>>();

		private Dictionary<SettlementTier, List<Shop>> _tierToShops = new Dictionary<SettlementTier, List<Shop>>();
	}
}
