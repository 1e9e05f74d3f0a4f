/*
 * Builds the asset browser list. Fill destroys the existing rows and creates one RuntimeAssetItem
 * for each art asset from the mod loader's asset loader and for each game data object, then shows
 * the game data category. Filter shows only rows of the current category whose names contain the
 * search text, ignoring case. Selecting a row clears the hierarchy's pseudo scenes and draws the
 * asset; a game object is then added to the hierarchy, and any other asset is opened in the
 * inspector.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SVGImporter;
using RuntimeInspectorNamespace;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Toggle = UnityEngine.UI.Toggle;

namespace ProjectAutomata {
    public class RuntimeAssets : MonoBehaviour {
      public enum AssetType {
            Art,
            GameData,
            
        }

        [SerializeField]
        private RectTransform _content;
        [SerializeField]
        private GameObject _elementPrefab;
        [SerializeField]
        private RuntimeHierarchy _runtimeHierarchy;
        [SerializeField]
        private RuntimeInspector _runtimeInspector;
        [SerializeField]
        private RuntimeAssetDrawer _runtimeDrawer;
        [SerializeField]
        private UISkin _uiSkin;
        [SerializeField]
        private UnityEngine.UI.Image _background;
        [SerializeField]
        private UnityEngine.UI.Image _scrolllbar;
        [SerializeField]
        private TMP_InputField _field;
        [SerializeField]
        private ToggleGroup _group;

        /// <summary>
        /// Holds the current category; Filter hides every row of the other category, so switching
        /// categories reapplies the current search text.
        /// </summary>
        private AssetType assetType = AssetType.GameData;

        private List<RuntimeAssetItem> _assetItems = new List<RuntimeAssetItem>();

        private void Start() {
            _background.color = _uiSkin.BackgroundColor;
            _scrolllbar.color = _uiSkin.ScrollbarColor;
            _field.textComponent.color = _uiSkin.InputFieldTextColor;
            _field.textComponent.fontSize = _uiSkin.FontSize;
            Fill();
        }

        public void Clear() {
            _assetItems.Clear();

            // Destroy takes effect only at the end of the frame, so childCount stays the same
            // during the loop and every child is visited.
            for (int i = 0; i < _content.childCount; i++)
            {
                Destroy(_content.GetChild(i).gameObject);
            }
        }

        public void Fill() {
            Clear();
            LoadData(AssetType.Art);
            LoadData(AssetType.GameData);

            ShowGameDataAssets();
        }

        public void ShowArtAssets() {
            assetType = AssetType.Art;
            Filter(_field.text);

        }

        public void ShowGameDataAssets() {
            assetType = AssetType.GameData;
            Filter(_field.text);
        }

        public void Filter(string text) {
            // For example, " Tree " becomes "tree" and matches an asset named "OakTree", and blank
            // or all-space text matches every row of the category.
            text = text.Trim().ToLower();
            bool all = text.Length == 0;
            foreach (RuntimeAssetItem item in _assetItems) {
                item.gameObject.SetActive(item.assetType == assetType && (all || item.assetName.ToLower().Contains(text)));
            }
        }

        private void LoadData(AssetType type) {
            var assetNames = GetAssetNames(type);
            foreach (string name in assetNames) {
                var assetItem = Instantiate(_elementPrefab, _content).GetComponent<RuntimeAssetItem>();
                // A prefab instance without a RuntimeAssetItem is left out of the item list and
                // gets no setup.
                if (!assetItem) continue;
                // The asset is looked up again by name to record its runtime type; for game data
                // the first object with that name is used.
                assetItem.Init(name, GetAsset(name, type).GetType(), type, _uiSkin, _group);
                assetItem.OnAssetSelected.AddListener(AssetSelected);
                _assetItems.Add(assetItem);
            }
        }

        private void AssetSelected(RuntimeAssetItem assetItem) {
            var asset = GetAsset(assetItem.assetName, assetItem.assetType); 
            _runtimeHierarchy.DeleteAllPseudoScenes();
            _runtimeDrawer.DrawAsset(asset);
            if (asset is GameObject) {
                _runtimeHierarchy.AddToPseudoScene(assetItem.assetName, (asset as GameObject).transform);
            }
            else {
                _runtimeInspector.Inspect(asset);
            }
        }

        private IEnumerable<string> GetAssetNames(AssetType type) {
            switch (type) {
                case AssetType.Art:
                    // Art names are the asset loader's dictionary keys and are unique; game data
                    // names come from the object list and can repeat, and in that case GetAsset
                    // returns the first match.
                    return ModLoader.instance.assets.assetNames.AsEnumerable();
                case AssetType.GameData:
                    return GameData.instance.objects.Select(asset => asset.name);
            }
            return default(IEnumerable<string>);
        }

        private UnityEngine.Object GetAsset(string name, AssetType type) {
            switch (type) {
                case AssetType.Art:
                    return ModLoader.instance.assets.GetObject<UnityEngine.Object>(name);
                case AssetType.GameData:
                    return GameData.instance.objects.Find((ob => ob.name == name));
            }
            return null;
        }
        
    }
}
