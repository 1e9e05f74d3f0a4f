/*
 * Marks an incoming or outgoing transport slot with a coloured background and an arrow that bobs
 * up and down.
 */
using SVGImporter;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectAutomata
{
    public class TransportIcon : OverlayIcon
    {
        public Color incomingColor;

        public Color outgoingColor;

        public SVGImage incomingArrow;
        public SVGImage outgoingArrow;

        public float wobbleSpeed;
        public float wobbleAmount;

        private Vector3 _incomingInitialPos;
        private Vector3 _outgoingInitialPos;

        private float offset;
        
        /// <summary>
        /// Incoming icons get priority 1, so IconContainer places them after outgoing ones.
        /// </summary>
        public override int priority => !_incoming ? 0 : 1;

        public bool Incoming => _incoming;

        private void Start()
        {
            // Random phase from 0 to 1 radian, so arrows on different icons move out of step.
            offset = UnityEngine.Random.value;
        }

        private bool _incoming = false;
        
        public void SetSlotInfo(SVGAsset icon, bool incoming, bool showArrows)
        {
            _incoming = incoming;
            
            _icon.vectorGraphics = icon;
            _iconBackground.color = !_incoming ? outgoingColor : incomingColor;

            // At most one arrow is shown, and none when showArrows is false.
            incomingArrow.gameObject.SetActive(showArrows && _incoming);
            outgoingArrow.gameObject.SetActive(showArrows && !_incoming);
            
            if (isVisible)
            {
                Popup();
            }
        }

        private void Update()
        {
            if (isVisible)
            {
                // Both arrows follow the same vertical sine in unscaled time, and only while the
                // visible flag is set; with wobbleAmount 5, y stays between -5 and 5.
                incomingArrow.rectTransform.anchoredPosition = Vector3.up * Mathf.Sin(offset + Time.unscaledTime * wobbleSpeed) * wobbleAmount;
                outgoingArrow.rectTransform.anchoredPosition = Vector3.up * Mathf.Sin(offset + Time.unscaledTime * wobbleSpeed) * wobbleAmount;
            }
        }
    }
}
