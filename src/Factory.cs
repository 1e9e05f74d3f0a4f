/*
 * Runs a recipe in timed cycles. StartProducing consumes ingredients and reserves output space
 * when a cycle begins at zero progress, ProduceRoutine advances progress each tick, and
 * FinishProduction delivers the results and resets progress. The saved currentProgress lets a
 * part-finished cycle resume without consuming ingredients again. isProducing is stored as the
 * building's IsWorking flag, while the private isWorking tracks whether a cycle is mid-run.
 */
using UnityEngine;

namespace ProjectAutomata
{
	public class Factory : RecipeUser
	{
		[Header("DEBUG")]
		[SavegameSerialized]
		public float currentProgress;

		private bool isWorking;

		private ProductionUpdateDelegate productionUpdateDelegate;

		public override bool isProducing
		{
			get
			{
				return this.building.IsStateFlagSet(BuildingStateFlags.IsWorking);
			}
			set
			{
				this.building.SetStateFlag(BuildingStateFlags.IsWorking, value);
			}
		}

		protected override void NewRecipeWasSelected(Recipe oldRecipe)
		{
			this.currentProgress = 0f;
			this.isWorking = false;
			this.isProducing = false;
			base.NewRecipeWasSelected(oldRecipe);
		}

		public override void Awake()
		{
			base.Awake();
			// The delegate is created once, so StartProducing returns the same instance instead of
			// a new one per call.
			this.productionUpdateDelegate = this.ProduceRoutine;
		}

		protected override ProductionUpdateDelegate StartProducing()
		{
			this.isProducing = true;
			// Leftover progress of 1 or more counts as a finished cycle and restarts from 0.
			this.currentProgress = ((this.currentProgress >= 1f) ? 0f : this.currentProgress);
			if (this.currentProgress == 0f)
			{
				this.ConsumeIngredients(this.currentRecipe.ingredients);
				this.ReserveProductionResultSlots(this.currentRecipe.result);
			}
			if ((bool)ManagerBehaviour<AnalyticsManager>.instance && this.currentRecipe != null && this.currentRecipe == ManagerBehaviour<AnalyticsManager>.instance.carPrototypeRecipe)
			{
				ManagerBehaviour<AnalyticsManager>.instance.CarRecipeStarted(this.currentRecipe);
			}
			return this.productionUpdateDelegate;
		}

		protected override float GetProgress()
		{
			return this.currentProgress;
		}

		protected override bool CanStartProducing()
		{
			if (this.currentRecipe == null)
			{
				return false;
			}
			if (!this.building.IsStateFlagSet(BuildingStateFlags.CanWork))
			{
				return false;
			}
			// Partial progress skips the ingredient and space checks, since those were met when
			// the cycle began.
			return !this.isWorking && (this.currentProgress > 0f || (StorageHelper.ContainsAll(this.productStorage, this.currentRecipe.ingredients, true) && StorageHelper.CanReserveAll(this.productStorage, this.currentRecipe.result, StorageReservationType.PUT)));
		}

		private ProductionStatus ProduceRoutine(float timeDelta)
		{
			ProductionStatus result = new ProductionStatus(0, false, false);
			this.isWorking = false;
			if (this.building.IsStateFlagSet(BuildingStateFlags.CanWork))
			{
				// Example: speed 1 and realTime 10 with a 0.5 tick add 0.05, so a cycle takes 20
				// ticks; progress is clamped to the range 0 to 1.
				this.currentProgress = Mathf.Clamp01(this.currentProgress + timeDelta * (this.GetFinalProductionSpeed(ProductionSpeedModifierType.ALL) / this.currentRecipe.realTime));
				result.workAmount = 1;
				result.complete = this.currentProgress >= 1f;
			}
			this.isWorking = !result.complete;
			return result;
		}

		protected override void OnOwnerChanged(IActorOwned obj, IActor oldOwner, IActor newOwner)
		{
			base.OnOwnerChanged(obj, oldOwner, newOwner);
			this.isWorking = false;
		}

		protected override void FinishProduction()
		{
			base.FinishProduction();
			this.DeliverProductionResults(this.currentRecipe.result);
			this.currentProgress = 0f;
		}

		public override void AfterSavegameLoad()
		{
			base.AfterSavegameLoad();
			// Saved progress outside the range 0 to 1 is logged and reset to 0.
			if (!Mathf.Approximately(this.currentProgress, Mathf.Clamp01(this.currentProgress)))
			{
				IActor buildingOwner = this.building.buildingOwner;
				string ownerName = string.Empty;
				ownerName = ((buildingOwner == Player.localPlayer) ? "Local Player" : this.settlement.settlementName);
				Debug.LogErrorFormat("Factory '{0}' owned by '{1}' had invalid progress value on load: {2}. Resetting to 0.", this.buildingName, ownerName, this.currentProgress);
				this.currentProgress = 0f;
			}
		}
	}
}
