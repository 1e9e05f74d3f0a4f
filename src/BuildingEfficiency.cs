/*
 * Lets each building pick an efficiency step. The saved index selects both a base efficiency and
 * an upkeep multiplier from parallel arrays, starts at initialEfficiencyIndex on creation, and can
 * be gated per index by tech-tree unlocks. Reported efficiency multiplies the base value by the
 * owner's production-efficiency modifier, which is recomputed on every read. Preview methods give
 * the upkeep and production time for any index.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectAutomata
{
	[SavegameEntityComponent]
	public class BuildingEfficiency : BuildingBehaviour, IBuildingEfficiency, IBuildingCreatedCallbackReceiver, ICopyableSettings
	{
		[FormerlySerializedAs("efficiencyModifierValues")]
		public float[] basicEfficiencyModifierValues = new float[] { 0.25f, 0.5f, 0.75f, 1f, 1.25f, 1.5f, 2f };

		public float[] upkeepModifierValues = new float[] { 0f, 0.4f, 0.6f, 0.8f, 1f, 1.5f, 2f };

		public int initialEfficiencyIndex = 4;

		[GameDataObjectProperty(typeof(TechTreeUnlock))]
		public TechTreeUnlock[] unlocks;

		[SavegameSerialized]
		private int _efficiencyIndex;

		private float _efficiencyMultiplier = 1f;

		private LazyComponentRef<Upkeep> _upkeep;

		private LazyComponentRef<RecipeUser> _recipeUser;

		public event Action<BuildingEfficiency, float, float> onEfficiencyChanged;

		public int efficiencyIndex => this._efficiencyIndex;

		public float efficiencyMultiplier
		{
			get
			{
				this._efficiencyMultiplier = this.CalculateEfficiencyMultiplier();
				return this._efficiencyMultiplier;
			}
		}

		public float efficiency
		{
			get
			{
				this._efficiencyMultiplier = this.CalculateEfficiencyMultiplier();
				// Example: index 4 with an owner modifier of 0.8 gives 1.25 × 0.8 = 1.0.
				return this.basicEfficiencyModifierValues[this._efficiencyIndex] * this._efficiencyMultiplier;
			}
		}

		public float upkeepModifier => this.upkeepModifierValues[this._efficiencyIndex];

		private Upkeep upkeep => this._upkeep.Get(this);

		private RecipeUser recipeUser => this._recipeUser.Get(this);

		private float CalculateEfficiencyMultiplier()
		{
			if (this.building)
			{
				return this.building.buildingOwner.modifiers.GetProductionEfficiencyModifier(this.building);
			}
			return 1f;
		}

		public float GetBasicEfficiencyAtIndex(int index)
		{
			if (index > this.basicEfficiencyModifierValues.Length - 1)
			{
				return 0f;
			}
			return this.basicEfficiencyModifierValues[index];
		}

		/// <summary>
		/// Efficiency is read before and after the change so listeners get the old and new values;
		/// a refused index changes nothing and fires no event.
		/// </summary>
		public bool SetEfficiencyIndex(int efficiencyIndex)
		{
			if (!this.CanSetEfficiencyModifier(efficiencyIndex))
			{
				return false;
			}
			float oldValue = this.efficiency;
			this._efficiencyIndex = efficiencyIndex;
			this.onEfficiencyChanged?.Invoke(this, oldValue, this.efficiency);
			return true;
		}

		/// <summary>
		/// Indices beyond unlocks, or with a null entry, are free; otherwise the owner's tech-tree
		/// agent decides, and an owner without one is refused.
		/// </summary>
		public bool CanSetEfficiencyModifier(int efficiencyIndex)
		{
			if (efficiencyIndex >= this.unlocks.Length)
			{
				return true;
			}
			TechTreeUnlock techTreeUnlock = this.unlocks[efficiencyIndex];
			if (!techTreeUnlock)
			{
				return true;
			}
			bool? unlocked = this.building.GetOwner().Get<ITechTreeAgent>()?.IsUnlocked(techTreeUnlock);
			if (unlocked != null)
			{
				return unlocked.Value;
			}
			return false;
		}

		public float GetUpkeepForIndex(int index)
		{
			if (!this.upkeep)
			{
				return 0f;
			}
			UpkeepModifierType upkeepModifierType = UpkeepModifierType.DIFFICULTY | UpkeepModifierType.ACTOR_MODIFIERS;
			// Example: upkeep 100, modifier 1 and index 2 give 100 × 1 × 0.6 = 60.
			return this.upkeep.totalMonthlyUpkeepWithoutModifiers * this.upkeep.GetUpkeepModifier(upkeepModifierType) * this.upkeepModifierValues[index];
		}

		public float GetProductionTimeFor(int index)
		{
			if (!this.recipeUser)
			{
				return float.PositiveInfinity;
			}
			Recipe currentRecipe = this.recipeUser.currentRecipe;
			if (!currentRecipe)
			{
				return float.PositiveInfinity;
			}
			ProductionSpeedModifierType productionSpeedModifierType = ProductionSpeedModifierType.ACTOR_MODIFIERS;
			// Example: a 10-day recipe, speed modifier 1 and index 1 give 10 / 1 / 0.5 = 20 days.
			return currentRecipe.gameDays / this.recipeUser.GetProductionSpeedModifier(productionSpeedModifierType) / this.basicEfficiencyModifierValues[index];
		}

		public void OnCreated(Building building)
		{
			this.SetEfficiencyIndex(this.initialEfficiencyIndex);
		}

		public void WriteMySettingsTo(object other)
		{
			BuildingEfficiency buildingEfficiency = (BuildingEfficiency)other;
			// Only the index is copied; no unlock check runs and no event fires.
			buildingEfficiency._efficiencyIndex = this._efficiencyIndex;
		}
	}
}
