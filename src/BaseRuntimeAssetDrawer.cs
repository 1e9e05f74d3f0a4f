using UnityEngine;

namespace ProjectAutomata {
    /// <summary>
    /// A drawer reports its DrawerType so RuntimeAssetDrawer can map it to the asset type it draws.
    /// </summary>
    public abstract class BaseRuntimeAssetDrawer : MonoBehaviour {
        /// <summary>
        /// Returns the drawer type. 
        /// </summary>
        public abstract RuntimeAssetDrawer.DrawerType drawerType { get; }

        /// <summary>
        /// Draw the asset. This function does the core of the draw work.
        /// </summary>
        /// <param name="obj">Parameter to draw.</param>
        public abstract void DrawAsset(Object obj);

        /// <summary>
        /// Hide the currently displayed asset.
        /// </summary>
        public abstract void Hide();
    }
}
