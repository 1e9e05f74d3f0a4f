/*
 * Counts each need's interval down once per call. When no building requests are pending, it rolls
 * each need whose counter has reached zero against its chance. The counter is reset whether or not
 * the roll succeeded. Counters start at each need's interval when the world becomes ready, so they
 * are not saved.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
	public class SettlementNeedsFulfiller : SettlementBehaviour, ISettlementNeedsFulfiller
	{
		readonly IDictionary<SettlementNeed, int> _intervals = new Dictionary<SettlementNeed, int>();
		
		public void TryFulfillNeeds()
		{
			if (this.settlement.isDead)
				return;

			foreach (var need in this.config.needs)
			{
				this._intervals[need]--;
			}

			// While requests are pending, counters keep falling. Example: interval 3 blocked for
			// five calls leaves -2, and the need is due on the first call with an empty queue.
			if (this.settlement.buildingQueue.pendingRequestCount > 0)
				return;

			foreach (var need in this.config.needs)
			{
				// A skipped need keeps its counter, so it stays due.
				if (need.requiresProductionEnabled && !ManagerBehaviour<SettlementManager>.instance.productionEnabled)
					continue;

				if (this._intervals[need] > 0)
					continue;
				
				if (World.instance.deterministicRandom.NextDouble() < need.chance)
				{
					need.TryFulfill(this.settlement);
                }

				// The reset happens even when the chance roll fails, so a failed roll waits a full
				// interval.
				this._intervals[need] = need.interval;
			}
		}

		public override void OnWorldBecameReady(bool isLoadedFromSavegame)
		{
			base.OnWorldBecameReady(isLoadedFromSavegame);

			foreach (var need in config.needs)
			{
				this._intervals[need] = need.interval;
			}
		}
	}
}
