/*
 * Groups building prefabs for a settlement type and its tiers, and hands out one of them uniformly
 * at random.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
	[CreateAssetMenu(menuName = "Rise of Industry/Settlements/Settlement Residential Prefab Collection")]
	public class SettlementResidentialPrefabCollection : ScriptableObject
	{
		public Building GetRandomPrefab()
		{
			// Returns null when no prefabs are set. The upper bound of Range is exclusive, so
			// every index can be picked.
			if (this.prefabs == null || this.prefabs.Count == 0)
			{
				return null;
			}
			return this.prefabs[UnityEngine.Random.Range(0, this.prefabs.Count)];
		}

		[GameDataObjectProperty(typeof(SettlementType), null)]
		public SettlementType type;

		[GameDataObjectProperty(typeof(SettlementTier), null)]
		public List<SettlementTier> tiers;

		[GameDataObjectProperty(typeof(Building), null)]
		public List<Building> prefabs;
	}
}
