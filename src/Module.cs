/*
 * Base class for buildings attached to a ModuleOwner. Initialize links the owner, requires an
 * Upkeep on it and registers extra upkeep equal to buildingCostPercentage of this building's base
 * cost, so 0.25 of 400 gives 100. OnDestroy deregisters that upkeep and removes the module from
 * its owner.
 */
using System;
using UnityEngine;

namespace ProjectAutomata
{
	[Serializable]
	[SavegameEntityComponent]
	public abstract class Module : BuildingBehaviour
	{
		[Range(0f, 1f)]
		public float buildingCostPercentage = 0.25f;

		[SavegameSerialized]
		public float currentProgress;

		[SavegameSerialized]
		public ModuleOwner moduleOwner;

		/// <summary>
		/// Null when no owner is set, which OnDestroy tolerates.
		/// </summary>
		public Upkeep ownerUpkeep { get { return moduleOwner ? _ownerUpkeep.Get(this.moduleOwner) : null; } }

		public Recipe currentRecipe { get { return moduleOwner.currentRecipe; } }

		private LazyComponentRef<Upkeep> _ownerUpkeep;

		public virtual void Initialize(ModuleOwner owner) {
			if (owner == null) {
				throw new System.ArgumentNullException("owner");
			}

			this.moduleOwner = owner;

			if (!this.ownerUpkeep) {
				throw new System.InvalidOperationException(string.Format("No {0} component on module owner.", typeof(Upkeep).Name));
			}
			this.ownerUpkeep.RegisterAdditionalUpkeep(ModuleUpkeep);
		}

		public float ModuleUpkeep() {
			return this.building.baseCost * this.buildingCostPercentage;
		}

		private void OnDestroy() {
			this.ownerUpkeep?.DeregisterAdditionalUpkeep(ModuleUpkeep);

			// In case we were destroyed from the level
			this.moduleOwner?.Remove(this);
		}
	}
}
