/*
 * Shows production progress on a product icon as a fill image, swaps to a separate disabled fill
 * when not working, and uses the fill colour to mark stalled production.
 */
using SVGImporter;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectAutomata
{
    public class ProductIcon : OverlayIcon
    {
        [SerializeField] 
        private Color _producingColor;
        
        [SerializeField] 
        private Color _stalledColor;
        
        [SerializeField]
        private Image _progressFill;
        
        [SerializeField]
        private Image _disabledFill;

        public bool IsWorking
        {
            // Working state is the active state of the progress fill; setting it through this
            // property always leaves the disabled fill in the opposite state.
            get => _progressFill.gameObject.activeSelf;
            set
            {
                if (value != _progressFill.gameObject.activeSelf)
                {
                    _progressFill.gameObject.SetActive(value);
                    _disabledFill.gameObject.SetActive(!value);
                }
            }
        }

        public bool ProductionStalled
        {
            // Stalled is stored as the fill colour: setting it to true paints the stalled colour
            // and fills the bar completely.
            get => _progressFill.color ==_stalledColor;
            set
            {
                _progressFill.color = value ? _stalledColor : _producingColor;
                if (value)
                {
                    _progressFill.fillAmount = 1f;
                }
            }
        }

        public float Progress
        {
            get => _progressFill.fillAmount; 
            set
            {
                // Progress is ignored while stalled, so the bar stays full; other values are
                // clamped, so 1.4 becomes 1.
                if (!ProductionStalled)
                {
                    _progressFill.fillAmount = Mathf.Clamp01(value);
                }
            }
        }

        private bool isProducing = true;

        public void SetProductIcon(SVGAsset icon)
        {
            _icon.vectorGraphics = icon;

            // Replays the pop when the graphic changes on a visible icon.
            if (isVisible)
            {
                Popup();
            }
        }
    }
}
