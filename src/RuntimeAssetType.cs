/*
 * Styles a category button from the UI skin at start, and on each SelectAssetType call raises
 * OnAssetTypeSelected and sets the label's text colour.
 */
using System;
using RuntimeInspectorNamespace;
using SVGImporter;
using TMPro;
using UnityEngine;
using UI = UnityEngine.UI;

namespace ProjectAutomata {
    public class RuntimeAssetType : MonoBehaviour
    {
        
        [SerializeField]
        private UISkin _uiSkin;
        [SerializeField]
        private SVGImage _backgournd;
        [SerializeField]
        private SVGImage _selectedBackground;
        [SerializeField]
        private TextMeshProUGUI _text;

        [Serializable]
        public class AssetTypeSelectedEvent : UnityEngine.Events.UnityEvent { }

        public AssetTypeSelectedEvent OnAssetTypeSelected;

        private void Start() {
            _text.color = _uiSkin.TextColor;
            _backgournd.color = _uiSkin.BackgroundColor;
            _selectedBackground.color = _uiSkin.SelectedItemBackgroundColor;
        }

        public void SelectAssetType(bool select) {
            // The event fires on both selection and deselection; only the text colour depends on
            // the flag.
            OnAssetTypeSelected.Invoke();
            _text.color = select ? _uiSkin.SelectedItemTextColor : _uiSkin.TextColor;
        }
    }
}
