/*
 * Takes part in a settlement's initial build at priority 150. It queues each initial building of
 * the settlement type once, then asks the urban planner for enough houses per tier to hold the
 * current population.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
	public class UrbanAreaInitialBuilder : SettlementBehaviour, IInitialBuildParticipant
	{
		private ISettlementUrbanPlanner urbanPlanner
		{
			get
			{
				return base.settlement.urbanPlanner;
			}
		}

		public int priority
		{
			get
			{
				return 150;
			}
		}

		public void PerformInitialBuild(ActorBuildingQueue buildingQueue)
		{
			this.BuildInitialBuildings(buildingQueue);
			this.BuildHouses();
		}

		private void BuildInitialBuildings(ActorBuildingQueue buildingQueue)
		{
			List<Building> initialBuildings = base.settlement.type.initialBuildings;
			// A deterministic start offset rotates the order: with 3 buildings and offset 2, they
			// are requested as 2, 0, 1.
			int startOffset = World.instance.deterministicRandom.Next(0, initialBuildings.Count);
			for (int i = 0; i < initialBuildings.Count; i++)
			{
				Building toBuild = initialBuildings[(i + startOffset) % initialBuildings.Count];
				buildingQueue.RequestBuilding(toBuild, base.settlement.placementContext, null);
			}
		}

		private void BuildHouses()
		{
			List<SettlementTier> assets = GameData.instance.GetAssets<SettlementTier>(null);
			assets.Sort((SettlementTier x, SettlementTier y) => x.tierId.CompareTo(y.tierId));
			foreach (SettlementTier setTier in assets)
			{
				// Example: population 5000 with thresholds 0 and 3000 gives the first tier 3000
				// people and 3 houses at 1000 each. The next tier gets 5000 - 3000 = 2000, and
				// with averages of 1500 over 1000 each house adds 500, so it gets 4 houses.
				int tierThreshold = base.settlement.growth.GetTierThreshold(setTier);
				// When there is no next tier, the population is left uncapped.
				int nextThreshold = (!setTier.nextTier) ? int.MaxValue : base.settlement.growth.GetTierThreshold(setTier.nextTier);
				int tierPopulation = base.settlement.population;
				tierPopulation = Mathf.Min(tierPopulation, nextThreshold);
				tierPopulation -= tierThreshold;
				int average = base.settlement.type.GetAverageHouseCapacity(setTier);
				int capacityPerHouse = average;
				if (setTier.previousTier && setTier.houseCapacityPerTile > setTier.previousTier.houseCapacityPerTile)
				{
					int previousAverage = base.settlement.type.GetAverageHouseCapacity(setTier.previousTier);
					capacityPerHouse -= previousAverage;
				}
				int houseCount = Mathf.CeilToInt((float)tierPopulation / (float)capacityPerHouse);
				this.urbanPlanner.ExpandUrbanArea(houseCount, setTier);
				// Stops at the first tier whose upper threshold the population doesn't exceed.
				if (base.settlement.population <= nextThreshold)
				{
					break;
				}
			}
			ListPool<SettlementTier>.Return(assets);
		}
	}
}
