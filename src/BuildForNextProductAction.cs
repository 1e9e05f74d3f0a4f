/*
 * Builds what the shared variables name, then waits until the building queue reports it built. The
 * first update queues a gatherer, module or producer request with OnBuilt as the callback and
 * returns Running. Later updates keep returning Running while requests are pending. Once OnBuilt
 * has stored the building and set the flag, the next update clears the flag and succeeds.
 */
using UnityEngine;

namespace ProjectAutomata {
	using BehaviorDesigner.Runtime.Tasks;

	[TaskCategory("Rise of Industry")]
	[TaskName("Build For Next Product")]
	public class BuildForNextProductAction : AiPlayerAction {

		public BuildingCategory gathererCategory;
		public SharedBuilding whatToBuild;
		public SharedBuilding moduleOwner;
		public SharedRegionZone whereToBuild;
		public SharedBuilding building;

		/// <summary>
		/// Set by OnBuilt and cleared when success is reported, so the same task can run again for
		/// the next building.
		/// </summary>
		bool _built;

		protected override TaskStatus OnUpdate(BehaviourTreeAiPlayerBrainState state) {
			var buildingQueue = state.player.buildingQueue;
			// Checks the queue's whole pending count, so this also waits on requests queued
			// elsewhere.
			if (buildingQueue.pendingRequestCount > 0) {
				return TaskStatus.Running;
			}
			if (_built) {
				_built = false;
				return TaskStatus.Success;
			}
			var what = whatToBuild.Value;
			if (what.category.IsInCategory(gathererCategory)) {
				buildingQueue.BuildGatherer(whatToBuild.Value, whereToBuild.Value, null, OnBuilt);
			} else if (!ReferenceEquals(what.module, null)) {
				buildingQueue.BuildModule(moduleOwner.Value.moduleOwner, OnBuilt);
			} else {
				buildingQueue.BuildProducer(whatToBuild.Value, whereToBuild.Value, null, OnBuilt);
			}
			return TaskStatus.Running;
		}

		void OnBuilt(BuildingQueueRequestHandledDelegateArgs args) {
			building.Value = args.building;
			_built = true;
		}
	}
}
