/*
 * Tracks a house's share of the settlement's population. OnBuilt fixes the tier and capacity, Kill
 * removes that capacity once and dispatches a death event, and Resurrect adds it back. The
 * demolish handler subscribed in OnCreated removes the capacity unless the house is already dead.
 * Before the house is placed, any buildings under its footprint are demolished.
 */
using System;
using System.Collections.Generic;
using ProjectAutomata.Events;

namespace ProjectAutomata
{
	[SavegameEntityComponent]
	public class ResidentialBuilding : BuildingBehaviour, IBuildingWillBeBuiltCallbackReceiver, IBuildingBuiltCallbackReceiver, IBuildingCreatedCallbackReceiver, IKillable
	{
		public bool isDead
		{
			get
			{
				return this._isDead;
			}
		}

		public SettlementTier tier
		{
			get
			{
				return this._tier;
			}
		}

		public void OnWillBeBuilt(IActor owner, Building prefab, int x, int y, Direction rotation)
		{
			List<IDemolishable> toDemolish = ListPool<IDemolishable>.Get();
			List<int> footprintTiles = ListPool<int>.Get();
			// Several tiles can belong to one multi-tile building, so each building is collected
			// only once before Demolish.All.
			this.building.topology.GetAffectedTiles(Tile.GetIndex(x, y), rotation, footprintTiles);
			foreach (int tile in footprintTiles)
			{
				Building existingBuilding;
				if (ManagerBehaviour<BuildingManager>.instance.TryGetBuilding(tile, out existingBuilding) && !toDemolish.Contains(existingBuilding))
				{
					toDemolish.Add(existingBuilding);
				}
			}
			Demolish.All(toDemolish, owner);
			ListPool<int>.Return(footprintTiles);
			ListPool<IDemolishable>.Return(toDemolish);
		}

		public void Kill()
		{
			if (this._isDead)
			{
				return;
			}
			base.settlement.growth.ChangePopulation(-this.capacity);
			this._isDead = true;
			ManagerBehaviour<EventDispatcher>.instance.DispatchEvent<ResidentialBuildingDeathEvent>(new ResidentialBuildingDeathEvent(this.building));
		}

		public void Resurrect()
		{
			this._isDead = false;
			base.settlement.growth.ChangePopulation(this.capacity);
		}

		public void OnBuilt(Building building)
		{
			this._tier = base.settlement.tier;
			// With the default houseCapacityPerTile of 1000 and a topology area of 4, capacity is
			// 4000.
			this.capacity = this._tier.houseCapacityPerTile * this.building.topology.area;
        }

		public void OnCreated(Building building)
		{
			building.onDemolish += new Action<Building, IActor, IActor>(this.BuildingDemolished);
		}

		private void BuildingDemolished(Building building, IActor actor, IActor owner)
		{
			if (this._isDead)
			{
				return;
			}
			// Recomputes the amount from the stored tier instead of reading capacity. The dead
			// check stops the population from being subtracted twice after Kill.
			base.settlement.growth.ChangePopulation(-this.tier.houseCapacityPerTile * building.topology.area);
		}

		private void OnDestroy()
		{
			this.building.onDemolish -= new Action<Building, IActor, IActor>(this.BuildingDemolished);
		}

		[SavegameSerialized]
		private SettlementTier _tier;

		[SavegameSerialized]
		private bool _isDead;

		[SavegameSerialized]
		public int capacity;
	}
}
