/*
 * A harvester that can start only when it is idle, allowed to work and supplied with resources,
 * and that stops itself once progress reaches 1.
 */
using System;
using UnityEngine;
using ProductionStatus = ProjectAutomata.RecipeUser.ProductionStatus;

namespace ProjectAutomata
{
	[Serializable]
	public class DisconnectedHarvester : Harvester
	{
		public override bool CanStartWork()
		{
			if (!this.isWorking && this.building.IsStateFlagSet(BuildingStateFlags.CanWork))
			{
				return this.HasResources();
			}
			return false;
		}

		protected override ProductionStatus Produce(float timeDelta)
		{
			// When the building is not working or lacks the CanWork flag, a zero-work, incomplete
			// status is returned without advancing progress.
			ProductionStatus result = new ProductionStatus(0, false, false);
			if (!this.isWorking || !this.building.IsStateFlagSet(BuildingStateFlags.CanWork))
			{
				return result;
			}
			result.workAmount = 1;
			this.currentProgress += this.GetProductionDelta(timeDelta);
			result.complete = this.currentProgress >= 1f;
			if (result.complete)
			{
				this.StopWork();
			}
			return result;
		}
	}
}
