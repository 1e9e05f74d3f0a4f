using UnityEngine;

namespace ProjectAutomata {
    /// <summary>
    /// Used when the asset type cannot be drawn, or there are no drawers assigned for the drawer type.
    /// </summary>
    public class RuntimeEmptyAssetDrawer : BaseRuntimeAssetDrawer {
        public override RuntimeAssetDrawer.DrawerType drawerType => RuntimeAssetDrawer.DrawerType.Empty;

        /// <summary>
        /// Only shows the placeholder; the object itself is ignored.
        /// </summary>
        public override void DrawAsset(Object obj) {
            gameObject.SetActive(true);
        }

        public override void Hide() {
            gameObject.SetActive(false);
        }
    }
}
