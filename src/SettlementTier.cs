/*
 * Data asset for one settlement tier, holding its needed products, threshold, shop count and house
 * capacity per tile. When game data loads, the first callback sorts every tier by tierId into a
 * shared static list and links each tier to its neighbours.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
	[CreateAssetMenu(menuName = "Rise of Industry/Settlements/SettlementTier"), SavegameGameDataObject(gameDataType = "settlementTiers")]
	public class SettlementTier : ScriptableObject, IGameDataLoadedListener
	{
		public SettlementTier nextTier { get; private set; }

		public SettlementTier previousTier { get; private set; }

		public static ReadOnlyList<SettlementTier> sortedTiers
		{
			get
			{
				return new ReadOnlyList<SettlementTier>(SettlementTier._sortedTiers);
			}
		}

		public void OnGameDataLoaded()
		{
			// Every tier receives this callback, and the static guard makes the sort and linking
			// run only once.
			if (SettlementTier._sortedTiers != null)
			{
				return;
			}
			SettlementTier._sortedTiers = new List<SettlementTier>();
			GameData.instance.GetAssets<SettlementTier>(SettlementTier._sortedTiers);
			SettlementTier._sortedTiers.Sort((SettlementTier tier, SettlementTier otherTier) => tier.tierId.CompareTo(otherTier.tierId));
			// The lowest tier keeps a null previousTier and the highest keeps a null nextTier;
			// other code checks these to find the ends.
			for (int i = 0; i < SettlementTier._sortedTiers.Count - 1; i++)
			{
				SettlementTier settlementTier = SettlementTier._sortedTiers[i];
				SettlementTier nextSettlementTier = SettlementTier._sortedTiers[i + 1];
				settlementTier.nextTier = nextSettlementTier;
				nextSettlementTier.previousTier = settlementTier;
			}
		}

		private static List<SettlementTier> _sortedTiers;

		public string tierName;

		public int tierId;

		public SettlementTier.RandomProductAmount[] neededProducts;

		public RangedInt threshold;

		public int placedShopsCount = 1;

		public int houseCapacityPerTile = 1000;

		[Serializable]
		public class RandomProductAmount
		{
			[GameDataObjectProperty(typeof(ProductDefinition), null)]
			public ProductDefinition product;

			public RangedInt amountRange;
		}
	}
}
