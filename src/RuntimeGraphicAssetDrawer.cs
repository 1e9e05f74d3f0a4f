using UnityEngine;
using UI = UnityEngine.UI;

namespace ProjectAutomata {
    /// <summary>
    /// A type of drawer that uses the Unity UI system internally, and so can be used to
    /// draw anything that can be contained within an Image. 
    /// </summary>
    public abstract class RuntimeGraphicAssetDrawer : BaseRuntimeAssetDrawer {
        [SerializeField]
        protected UI::Graphic _graphic;
        [SerializeField]
        private UI::AspectRatioFitter _fitter;

        public override void DrawAsset(Object obj) {
            // The fitter keeps the graphic at the asset's width to height ratio; subclasses supply
            // the value.
            _fitter.aspectRatio = GetAspect(obj);
            gameObject.SetActive(true);
        }

        protected virtual float GetAspect(Object obj) {
            return 1f;
        }

        public override void Hide() {
            gameObject.SetActive(false);
        }
    }
}
