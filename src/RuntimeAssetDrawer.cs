using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace ProjectAutomata {
    /// <summary>
    /// Displayer for drawing assets in a variety configurable ways.
    /// </summary>
    public class RuntimeAssetDrawer : MonoBehaviour {
        /// <summary>
        /// Type of drawer to draw an asset using.
        /// </summary>
        public enum DrawerType {
            // Generic unity object drawn using Unity UI.
            Texture,
            Sprite,
            Svg,

            /// <summary>
            /// An object drawn as a 3D model.
            /// </summary>
            GameObject,

            /// <summary>
            /// Simple placeholder for when there are no drawers assigned which compatible
            /// with the given type, or the type is not drawable.
            /// </summary>
            Empty,
        }

        /// <summary>
        /// Drawer that is used when there is not corresponding drawer in the mapping.
        /// </summary>
        private BaseRuntimeAssetDrawer _emptyDrawer;

        /// <summary>
        /// Mapping of type and drawer.
        /// </summary>
        private Dictionary<DrawerType, Type> _drawerMapping = new Dictionary<DrawerType, Type>() {
            {DrawerType.GameObject, typeof(GameObject)},
            {DrawerType.Sprite, typeof(Sprite)},
            {DrawerType.Svg, typeof(SVGImporter.SVGAsset)},
            {DrawerType.Texture, typeof(Texture2D)},
        };

        /// <summary>
        /// All instances of drawers available.
        /// </summary>
        private Dictionary<Type,BaseRuntimeAssetDrawer> _drawers = new Dictionary<Type, BaseRuntimeAssetDrawer>();

        private void Start() {
            // Fetch the drawers.
            BaseRuntimeAssetDrawer[] drawers = gameObject.GetComponentsInChildren<BaseRuntimeAssetDrawer>();

            foreach (BaseRuntimeAssetDrawer runtimeAssetDrawer in drawers) {
                if (runtimeAssetDrawer.drawerType != DrawerType.Empty) {
                    // Each drawer is keyed by the asset type mapped to its DrawerType; two drawers
                    // of the same kind make Add throw.
                    _drawers.Add(_drawerMapping[runtimeAssetDrawer.drawerType], runtimeAssetDrawer);
                }
                else {
                    _emptyDrawer = runtimeAssetDrawer;
                }
                // All drawers start hidden until an asset is drawn.
                runtimeAssetDrawer.gameObject.SetActive(false);
            }
        }

        public void DrawAsset(Object obj) {
            // Everything is hidden first so at most one drawer shows at a time.
            HideDrawers();
            BaseRuntimeAssetDrawer drawer = null;
            // Lookup uses the exact runtime type, so subclasses of a mapped type fall back to the
            // empty drawer.
            if (!_drawers.TryGetValue(obj.GetType(), out drawer)) {
                drawer = _emptyDrawer;
            }
            
            drawer.DrawAsset(obj);
        }

        public void HideDrawers() {
            foreach (KeyValuePair<Type,BaseRuntimeAssetDrawer> drawer in _drawers) {
                drawer.Value.Hide();
            }
            // Requires an empty drawer among the children.
            _emptyDrawer.Hide();
        }
    }
}
