/*
 * Extends ModuleOwner with several module prefabs, each capped by its own maxCount, and acts as an
 * area of effect sized by radius. StartBuildNode enters build mode only when it is not already
 * active, and it sets isEnabled, which OnStopBuildingInBuildMode clears again.
 */
using System;
using System.Linq;
using UnityEngine;

namespace ProjectAutomata
{
	[SavegameEntityComponent]
	public class MultiModuleOwner : ModuleOwner, IAreaOfEffectProvider
	{
		[Serializable]
		public class ModulePrefab
		{
			[GameDataObjectProperty(typeof(Building))]
			[SerializeField]
			public Building prefab;

			public int maxCount;
		}

		public ModulePrefab[] prefabs;

		public bool CanBuild(ModulePrefab prefab) {
			// Counts only modules built from this prefab, so a maxCount of 2 allows two of this
			// kind however many others exist. A null entry is rejected.
			return prefab != null && modules.Where(m => m.building.prefab == prefab.prefab).Count() < prefab.maxCount;
		}

		public void StartBuildNode(ModulePrefab prefab) {
			if (!CanBuild(prefab)) {
				return;
			}

			if (!BuildBuildingMode.instance.isActiveAndEnabled) {
				BuildBuildingMode.instance.PrepareAndStart(prefab.prefab, null, null, gameObject);
				this.isEnabled = true;

				if (moduleCount > 0) {
					BuildBuildingMode.instance.rotation = (Direction)Tile.GetDirection (modules [moduleCount - 1].building.transform.rotation);
				}

				var outline = GetComponent<BuildingOutline> ();
				if (outline) {
					outline.ToggleHighlight (true, true);
				}
			}
		}

		#region AOE

		public int aoePriority {
			get {
				return 0;
			}
		}

		public float aoeRadius {
			get {
				return radius;
			}
		}

		public bool isEnabled { get; set; }

		#endregion

		#region MonoBehaviour functions

		private void OnStopBuildingInBuildMode ()
		{
			this.isEnabled = false;
		}

		#endregion
	}
}
