/*
 * Represents one selectable row in the asset list. Init stores the asset's name, runtime type and
 * category, styles the row from the UI skin and joins the shared toggle group. OnSelected raises
 * OnAssetSelected only when the toggle turns on, and recolours the label in both cases. Init must
 * run before OnSelected, because the skin is set only there.
 */
using System;
using RuntimeInspectorNamespace;
using UnityEngine;
using UnityEngine.UI;
using Toggle = UnityEngine.UI.Toggle;

namespace ProjectAutomata {
    public class RuntimeAssetItem : MonoBehaviour {

        [Serializable]
        public class RuntimeAssetSelectedEvent : UnityEngine.Events.UnityEvent<RuntimeAssetItem> { }

        public RuntimeAssetSelectedEvent OnAssetSelected;

        [SerializeField]
        private Text _text;
        [SerializeField]
        private Image _selectedBackground;
        [SerializeField]
        private Image _background;
        [SerializeField]
        private Toggle _toggle;

        public string assetName { get; private set; }
        public Type type { get; private set; }
        public RuntimeAssets.AssetType assetType { get; private set; }

        private RuntimeInspectorNamespace.UISkin _skin;
        
        public void Init(string name, Type type, RuntimeAssets.AssetType assetType, RuntimeInspectorNamespace.UISkin skin, ToggleGroup group) {
            _skin = skin;
            assetName = name;
            this.type = type;
            this.assetType = assetType;
            // Only the last dot-separated part of the type name is shown, so an asset "Tree" of
            // type UnityEngine.GameObject is labelled "Tree" with "(GameObject)" on the next line.
            var typeName = type.ToString().Split('.');
            _text.text  = assetName + "\n(" + typeName[typeName.Length - 1] + ")";
            _text.color = _skin.TextColor;
            _text.font = _skin.Font;
            _text.fontSize = _skin.FontSize;
            _selectedBackground.color = _skin.SelectedItemBackgroundColor;
            _background.color = _skin.BackgroundColor;
            _toggle.group = group;
        }

        public void OnSelected(bool selected) {
            if(selected)
                OnAssetSelected.Invoke(this);
            _text.color = selected ? _skin.SelectedItemTextColor : _skin.TextColor;
        }
    }
}
