/*
 * A gatherer hub that reserves output slots only when a cycle starts from zero progress, and
 * delivers the recipe result when production finishes.
 */
using UnityEngine;

namespace ProjectAutomata
{
	public class DisconnectedGathererHub : GathererHub
	{
		protected override void FinishProduction()
		{
			base.FinishProduction();
			this.DeliverProductionResults(this.currentRecipe.result);
		}

		protected override void InitializeWork(float progress)
		{
			base.InitializeWork(progress);
			if (progress == 0f)
			{
				this.ReserveProductionResultSlots(this.currentRecipe.result);
			}
		}
	}
}
