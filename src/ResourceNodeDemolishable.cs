/*
 * Resource node that is demolished when a harvester is built on it. Demolishing records a stat for
 * the local player, and its cost is reported as a negative refund, so a demolishCost of 100 gives
 * -100.
 */
using UnityEngine;

namespace ProjectAutomata {
	public class ResourceNodeDemolishable : ResourceNode, IDemolishable {
		[Header("Demolishable")]
		public Stat demolishStat;

		public double demolishCost = 100;
		public GameObject visualization => visuals.visualization;
		public bool requiresPopup => false;
		public double refundAmount => -demolishCost;
		public string demolishSound => "DemolishTree";
		
		private LazyComponentRef<StandardDemolishableRenderer> _demolishableRenderer;

		public override void HarvesterBuilt(Building building) {
			OnDemolish(building.buildingOwner);
		}

		public IDemolishableRenderer demolishableRenderer => visuals.staticlyBatchResource ? visuals : _demolishableRenderer.Get(this);

		public void OnDemolish(IActor demolisher) {
			if (demolisher == Player.localPlayer && demolishStat != null) {
				demolishStat.SetValue(1);
			}
			// Remove destroys the object; calling OnDestroy right away runs cleanup now, and the
			// isDestroyed guard makes Unity's later call skip the base cleanup.
			Remove(this);
			OnDestroy();
		}

		public void DestroyDemolishable() {
			demolishableRenderer.OnDisableHighlight();
		}

		Transform IDemolishable.transform => transform;
	}
}
