/*
 * Sets the modifier index to initialIndex, which defaults to 3, once its building is built.
 */
using UnityEngine;

namespace ProjectAutomata {
	[SavegameEntityComponent]
	public class BuildingAoEModifier: UnlockableModifier, IBuildingBuiltCallbackReceiver {
		public int initialIndex = 3;

		public void OnBuilt(Building building) {
			SetIndex(initialIndex);
		}
	}
}
