/*
 * Looks up the zone that produces the goal's product in the region of the goal's destination
 * building and stores it in result. On failure the result is set to null, so later tasks do not
 * see a zone from an earlier run.
 */
using UnityEngine;
namespace ProjectAutomata {
	using BehaviorDesigner.Runtime.Tasks;


	[TaskCategory("Rise of Industry")]
	[TaskName("Get Product Goal Production Zone")]
	public class GetProductGoalProductionZoneAction : AiPlayerAction {

		public SharedAiProductGoal productGoal;
		public SharedRegionZone result;
		protected override TaskStatus OnUpdate(BehaviourTreeAiPlayerBrainState state) {
			var region = productGoal.Value.destination.building.region;
			var product = productGoal.Value.product;

			RegionZone zone;
			if (!state.player.zones.TryGetProductionZone(region, product, out zone)) {
				result.Value = null;
				return TaskStatus.Failure;
			}
			result.Value = zone;
			return TaskStatus.Success;
		}
	}
}
