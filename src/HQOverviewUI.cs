/*
 * Backs the headquarters overview screen. It finds the local player's Headquarters and shows its
 * total assets and the world seed. On Awake it builds one entry per non-default visuals option.
 * Each entry keeps only a type, tier and icon and reads live state through the parent's hq, so
 * active, locked and cost follow later changes without rebuilding the list. Select asks the
 * headquarters to switch to that entry's visuals.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata {
    public class HQOverviewUIViewModel : MonoBehaviour {
        Headquarters _hq;
        List<HQOverviewVisualsEntryUIViewModel> _visualsEntries;
        /// <summary>
        /// Looked up on first use and cached once found; while the player has none, the lookup runs
        /// again on every access.
        /// </summary>
        public Headquarters hq => _hq ?? (_hq = Player.localPlayer.hq?.GetComponent<Headquarters>());
        public string totalAssets => Currency.ToString(hq?.totalAssets ?? 0);
        public int seed => World.seed;
        public List<HQOverviewVisualsEntryUIViewModel> visualsEntries => _visualsEntries;
        public void RelocateHq() {
            Player.localPlayer.hqRelocation.RelocateHq();
        }
        void UpdateVisualsEntries() {
            _visualsEntries = new List<HQOverviewVisualsEntryUIViewModel>();
            foreach (var entry in hq.visuals) {
                // DEFAULT visuals get no entry, so the list holds only the alternatives the player
                // can pick.
                if (entry.type == HeadquatersVisualsType.DEFAULT)
                    continue;
                _visualsEntries.Add(new HQOverviewVisualsEntryUIViewModel(this, entry.type, entry.tier, entry.icon));
            }
        }
        void Awake() {
            if (!hq) {
                // Without headquarters the entry list is never built, so visualsEntries stays
                // null.
                Debug.LogError("Player had no headquarters.");
                return;
            }

            UpdateVisualsEntries();
        }
    }
    public class HQOverviewVisualsEntryUIViewModel {
        readonly HQOverviewUIViewModel _parentViewModel;
        readonly HeadquatersVisualsType _visualsType;
        readonly int _visualsTier;
        public HQOverviewVisualsEntryUIViewModel(
            HQOverviewUIViewModel parentViewModel,
            HeadquatersVisualsType visualsType,
            int visualsTier,
            Sprite icon) {
            _parentViewModel = parentViewModel;
            _visualsType = visualsType;
            _visualsTier = visualsTier;
            this.icon = icon;
        }
        public Sprite icon { get; }
        public bool active => hq?.visualsType == _visualsType && hq?.visualsTier == _visualsTier;
        /// <summary>
        /// Null when there is no headquarters. N0 adds group separators and no decimals, e.g. 12500
        /// becomes 12,500 in an English culture.
        /// </summary>
        public string cost => hq?.GetVisualsCost(_visualsType, _visualsTier).ToString("N0");
        public bool locked => !hq || !hq.AreVisualsUnlocked(_visualsType, _visualsTier);
        public int requiredUnlocks => !hq ? 0 : hq.GetRequiredUnlocksForVisuals(_visualsType, _visualsTier);
        public string techTreeCategory => hq?.GetTechTreeCategory(_visualsType, _visualsTier).categoryName;
        Headquarters hq => _parentViewModel.hq;
        public void Select() {
            if (!hq.SetVisuals(_visualsType, _visualsTier))
                Debug.Log($"Could not set visuals {_visualsType} T{_visualsTier}.");
        }
    }
}
