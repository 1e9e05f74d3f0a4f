/*
 * Holds a map overlay's id, display name, toggle button and a visibility flag that Show sets and
 * Hide clears; Initialize is empty, so subclasses extend all three and call the base to keep the
 * flag current.
 */
using UnityEngine;

namespace ProjectAutomata
{
    [LocalizedType]
    public class MapOverlayBase : MonoBehaviour, IMapOverlay
    {
        [NonLocalizedField]
        public string overlayId;
        public string _displayName;
        protected bool _isVisible;
        [GameDataObjectProperty(typeof(InputButton))]
        [SerializeField]
        protected InputButton _toggleButton;

        public string id => overlayId;

        public bool isVisible => _isVisible;

        public string displayName => _displayName;

        public InputButton toggleButton => _toggleButton;

        public virtual void Initialize()
        {

        }

        public virtual void Show()
        {
            _isVisible = true;
        }

        public virtual void Hide()
        {
            _isVisible = false;
        }
    }
}
