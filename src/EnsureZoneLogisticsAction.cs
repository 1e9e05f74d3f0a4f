/*
 * Makes sure the shared zone has a warehouse. While the zone's lastWarehouse is null, the task
 * returns Running and queues a warehouse build only if the queue holds no request for the prefab's
 * Building yet, so repeated updates do not queue duplicates. It succeeds once a warehouse is
 * present.
 */
using UnityEngine;

namespace ProjectAutomata {
	using BehaviorDesigner.Runtime.Tasks;

	[TaskCategory("Rise of Industry")]
	[TaskName("Ensure Zone Logistics")]
	public class EnsureZoneLogisticsAction : AiPlayerAction {
		public GameObject warehouse;
		public SharedRegionZone zone;

		protected override TaskStatus OnUpdate(BehaviourTreeAiPlayerBrainState state) {
			var buildingQueue = state.player.buildingQueue;
			if (ReferenceEquals(zone.Value.lastWarehouse, null)) {
				var building = warehouse.GetComponent<Building>();
				if (!buildingQueue.HasRequestForBuilding(building)) {
					buildingQueue.BuildWarehouse(zone.Value, null);
				}
				return TaskStatus.Running;
			}

			return TaskStatus.Success;
		}
	}
}
