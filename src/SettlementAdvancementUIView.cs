/*
 * Shows a settlement's advancement state in a building panel: its contracts, current and next tier
 * names, the shops that may be spawned, and an image chosen by tier and type. On enable it
 * subscribes to the advancement's update event and rebuilds everything at once. Each update
 * discards the previous views and clears the selected contract. Only views from the current list
 * can be selected as the contract, and shop selection is handed to the advancement component.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using Action = System.Action;

namespace ProjectAutomata
{
    public class SettlementAdvancementUIView : BuildingPanelModuleViewModel
    {
        private LazyComponentRef<SettlementAdvancement> _advancement;
        /// <summary>
        /// Resolved on the building's settlement rather than on the building itself.
        /// </summary>
        public SettlementAdvancement advancement => building == null ? null : _advancement.Get(building.settlement);

        public string settlementName => building.settlement.settlementName;

        private List<ContractUIView> _contracts = new List<ContractUIView>();
        public List<ContractUIView> contracts => _contracts;
        
        public bool hasContracts => _contracts.Count > 0;
        public ContractUIView selectedContract;
        /// <summary>
        /// Needs both a non-empty list and a selection.
        /// </summary>
        public bool showContract => _contracts.Count > 0 && selectedContract != null;

        public string currentTier => building.settlement.tier.tierName;
        public string nextTier => building.settlement.tier.nextTier.tierName;

        public bool canAccept => advancement?.canAccept ?? false;
        
        public List<ShopToSpawn> possibleShops { get; private set; } = new List<ShopToSpawn>();

        [System.Serializable]
        public class ShopToSpawn
        {
            private Shop _shop;
            private SettlementAdvancement _advancement;

            public ShopToSpawn(Shop shop, SettlementAdvancement advancement)
            {
                _shop = shop;
                _advancement = advancement;
            }

            /// <summary>
            /// Compares against the advancement's current selection on each read, so it follows
            /// SelectShop calls made elsewhere.
            /// </summary>
            public bool selected => _advancement.selectedShop == _shop;
			
            public SVGImporter.SVGAsset icon => _shop.building.svgIcon;
            public string name => _shop.building.buildingName;

            public void SelectShop() => _advancement.SelectShop(_shop);
        }
        
        public Shop selectedShop => advancement?.selectedShop;

        [System.Serializable]
        public class AdvancementImage
        {
            public Sprite image;
            [GameDataObjectProperty(typeof(SettlementTier))]
            public SettlementTier tier;
            [GameDataObjectProperty(typeof(SettlementType))]
            public SettlementType type;
        }

        [SerializeField]
        private AdvancementImage[] advancementImages;
        [SerializeField]
        private Sprite defaultAdvancementImage;
        private Sprite _advancementImage;
        public Sprite advancementImage => _advancementImage;

        private void OnEnable()
        {
            // Cleared before the check, so no stale contracts remain when the settlement has no
            // advancement.
            _contracts.Clear();

            if (advancement)
            {
                // Subscribes first and then builds once right away, so the view is filled without
                // waiting for the next update event.
                advancement.onAdvancementUpdated += UpdateUIView;
                UpdateUIView(advancement);
            }
        }

        private void OnDisable()
        {
            if (advancement)
            {
                advancement.onAdvancementUpdated -= UpdateUIView;
            }
        }

        private void UpdateUIView(SettlementAdvancement advancement)
        {
            _contracts.Clear();
            // The selection is reset because the old view objects no longer belong to the rebuilt
            // list.
            selectedContract = null;

            foreach (AdvancementContract contract in advancement.contracts)
            {
                _contracts.Add(new ContractUIView(contract));
            }

            // Takes the first image entry matching both the settlement's tier and its type, and
            // otherwise uses defaultAdvancementImage.
            _advancementImage = System.Array.Find(advancementImages, im => im.tier == advancement.settlement.tier && im.type == advancement.settlement.type)?.image ?? defaultAdvancementImage;
            
            possibleShops.Clear();
            foreach (var shop in advancement.possibleShops)
            {
                possibleShops.Add(new ShopToSpawn(shop, advancement));
            }
        }

        public void ShowContract(ContractUIView contractView)
        {
            // Ignores views not in the current list, such as one kept from before the last
            // rebuild.
            if (_contracts.Contains(contractView))
            {
                selectedContract = contractView;
            }
        }

        public void HideContract()
        {
            selectedContract = null;
        }

        public void CancelAdvancement()
        {
            advancement.CancelAdvancement();
        }
    }
}
