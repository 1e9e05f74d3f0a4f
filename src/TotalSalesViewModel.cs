/*
 * Builds the sales budget screen as a drill-down from settlements, to their shops, to the products
 * each shop sells. LoadData wraps every settlement, sorts them by name and records the total shop
 * count that NeedsReload compares against. It then loads product info for all shops and adds a
 * settlement breakdown. Each Select method swaps in product info for the chosen scope, plus a
 * breakdown of the next level down. Settlement and shop view models build their child lists only
 * when selected is set to true, and drop them when it is set to false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

namespace ProjectAutomata
{
    [LocalizedType]
    public class TotalSalesViewModel : BudgetProductScreenBase
    {
        public class BudgetProductViewModel : ISelectableEntry
        {
            private ProductDefinition _product;

            public BudgetProductViewModel(ProductDefinition product)
            {
                this._product = product;
            }

            public string productName
            {
                get { return this._product?.productName; }
            }

            public SVGImporter.SVGAsset productIcon
            {
                get { return this._product?.svgIcon; }
            }

            public bool selected { get; set; }

            public ProductDefinition model
            {
                get
                {
                    return this._product;
                }
            }
        }

        public class BudgetShopViewModel : ISelectableEntry
        {
            private Shop _shop;
            private bool _selected;
            private List<BudgetProductViewModel> _productViewModels = new List<BudgetProductViewModel>();

            public BudgetShopViewModel(Shop shop)
            {
                this._shop = shop;
                // Goes through the setter, which clears the product list; nothing is built until
                // the shop is selected.
                this.selected = false;
            }

            public bool selected
            {
                get { return _selected; }
                // Every assignment rebuilds the list from the shop's sold products. Deselecting
                // empties it, and selecting again creates fresh product view models whose selected
                // flags are cleared.
                set
                {
                    _selected = value;
                    this._productViewModels.Clear();
                    if (this._selected)
                    {
                        foreach (var product in this._shop.sold)
                        {
                            this._productViewModels.Add(new BudgetProductViewModel(product));
                        }
                    }
                }
            }

            public string shopName
            {
                get { return this._shop?.buildingName; }
            }

            public List<BudgetProductViewModel> productsSold
            {
                get { return this._productViewModels; }
            }

            public SVGImporter.SVGAsset icon
            {
                // Only the shop itself is null-checked; a shop whose building is null throws here.
                get { return this._shop?.building.svgIcon; }
            }

            public Shop model
            {
                get
                {
                    return this._shop;
                }
            }
        }

        public class BudgetSettlementViewModel : ISelectableEntry
        {
            private SettlementBase _settlement;
            private SVGImporter.SVGAsset _icon;
            private bool _selected;
            

            private List<BudgetShopViewModel> _shopViewModels = new List<BudgetShopViewModel>();

            /// <summary>
            /// Does not go through the selected setter; the shop list starts empty because
            /// _selected defaults to false.
            /// </summary>
            public BudgetSettlementViewModel(SettlementBase settlement, SVGImporter.SVGAsset icon)
            {
                this._settlement = settlement;
                this._icon = icon;
            }

            public bool selected
            {
                get { return _selected; }
                // Uses the same pattern as the shop setter: shop view models exist only while the
                // settlement is selected, built from its buildings.shops.
                set
                {
                    _selected = value;
                    this._shopViewModels.Clear();
                    if (this._selected)
                    {
                        foreach (var shop in this._settlement.buildings.shops)
                        {
                            this._shopViewModels.Add(new BudgetShopViewModel(shop));
                        }
                    }
                }
            }

            public string settlementName
            {
                get { return this._settlement?.settlementName; }
            }

            public List<BudgetShopViewModel> shops
            {
                get { return this._shopViewModels; }
            }

            public SettlementBase model
            {
                get
                {
                    return this._settlement;
                }
            }
            
            public SVGImporter.SVGAsset icon
            {
                get { return this._icon; }
            }
        }

        [Serializable]
        public class CategoryInfo
        {
            public string name;
            public Color color;
            public SVGImporter.SVGAsset icon;

            public BudgetEntryType type;
        }

        public SVGImporter.SVGAsset settlementIcon;

        [Header("Secondary Collections")]
        public Color[] secondaryCollectionColors;
        public string SettlementCollectionName;
        public string ShopCollectionName;
        public string ProductCollectionName;

        private List<BudgetSettlementViewModel> _settlements = new List<BudgetSettlementViewModel>();

        private BudgetSettlementViewModel _selectedSettlement;
        private BudgetShopViewModel _selectedShop;
        private BudgetProductViewModel _selectedProduct;

        /// <summary>
        /// Total number of shops across all settlements at the last LoadData, compared by
        /// NeedsReload.
        /// </summary>
        private int _shopCount = 0;

        public TotalSalesViewModel() { }

        public List<BudgetSettlementViewModel> settlements
        {
            get { return this._settlements; }
        }

        public override void LoadData()
        {
            _settlements.Clear();
            foreach (var set in ManagerBehaviour<SettlementManager>.instance.settlements)
            {
                _settlements.Add(new BudgetSettlementViewModel(set, this.settlementIcon));
            }

            // string.Compare is culture-sensitive and sorts null names first. This order also
            // fixes which colors ShowSettlementData assigns.
            _settlements.Sort((lhs, rhs) => string.Compare(lhs.settlementName, rhs.settlementName));

            // Shops are gathered from the same settlements NeedsReload later sums, so the counts
            // match while nothing has changed.
            List<Shop> allShops = this._settlements.Select(s => s.model).SelectMany(set => set.buildings.shops).ToList();
            this._shopCount = allShops.Count;
            this.LoadProductInfo(allShops, this.mainCollectionName);
            this.ShowSettlementData();
        }

        public override bool NeedsReload()
        {
            // Reloads when nothing is shown yet, or when the total shop count across all
            // settlements differs from the one LoadData recorded.
            if (_collections.Count == 0) return true;

            return _shopCount != ManagerBehaviour<SettlementManager>.instance.settlements.SelectMany(s => s.buildings.shops).Count();
        }

        public void SelectSettlement(BudgetSettlementViewModel budgetSettlement)
        {
            // The value ChangeSelection returns, cast with as, becomes the new selection; if it is
            // null, the display is left unchanged.
            this._selectedSettlement = this.ChangeSelection(this._selectedSettlement, budgetSettlement) as BudgetSettlementViewModel;
            if (this._selectedSettlement != null)
            {
                this._collections.Clear();

                // For example, a mainCollectionName of "Sales" and a settlement named "Northfield"
                // give the title "Sales : Northfield".
                this.LoadProductInfo(this._selectedSettlement.model.buildings.shops, this.mainCollectionName + " : " + this._selectedSettlement.model.settlementName);
                // The breakdown reads the settlement model's shops directly, not the view model's
                // shops list.
                this.ShowSettlementShopData();

                this.UpdateEntries();
                this.OnModelSelected.Invoke(this._collections);
            }
        }

        /// <summary>
        /// Shows product info for the one selected shop, plus a per-product breakdown of what it
        /// sells.
        /// </summary>
        public void SelectShop(BudgetShopViewModel budgetShop)
        {
            this._selectedShop = this.ChangeSelection(this._selectedShop, budgetShop) as BudgetShopViewModel;
            if (this._selectedShop != null)
            {
                this._collections.Clear();

                List<Shop> singleShopList = new List<Shop>() { this._selectedShop.model };
                this.LoadProductInfo(singleShopList, mainCollectionName + " : " + this._selectedShop.model.buildingName);
                this.ShowShopProductData();

                this.UpdateEntries();
                this.OnModelSelected.Invoke(this._collections);
            }
        }

        /// <summary>
        /// Requires a shop to be selected first, because _selectedShop.model is passed as the only
        /// shop; with no shop selected this throws. No breakdown collection is added at this level.
        /// </summary>
        public void SelectProduct(BudgetProductViewModel product)
        {
            _selectedProduct = this.ChangeSelection(this._selectedProduct, product) as BudgetProductViewModel;
            if (this._selectedProduct != null)
            {
                List<ProductDefinition> definitions = new List<ProductDefinition>() { this._selectedProduct.model };
                this._collections.Clear();
                List<Shop> singleShopList = new List<Shop>() { this._selectedShop.model };
                // Passes the product as a one-item definition list, together with the selected
                // shop.
                this.LoadProductInfo(singleShopList, mainCollectionName + " : " + this._selectedProduct.model.productName, definitions);

                this.UpdateEntries();
                this.OnModelSelected.Invoke(this._collections);
            }
        }

        /// <summary>
        /// Adds one SALES entry per product in the shop's sold list, each limited to this shop and
        /// that single product, and colored by its index.
        /// </summary>
        void ShowShopProductData()
        {
            var vmCollection = new BudgetVMEntryCollection(new List<BudgetViewModelEntry>(), this.ProductCollectionName);
            List<Shop> list = new List<Shop>() { this._selectedShop.model };
            for (int i = 0; i < this._selectedShop.model.sold.Count; i++)
            {
                var product = this._selectedShop.model.sold[i];
                vmCollection.AddEntry(BudgetEntryFactory.CreateBudgetEntry(BudgetEntryType.SALES, product.productName, secondaryCollectionColors[i % secondaryCollectionColors.Length], product.svgIcon, list,  new List<ProductDefinition> { product }));
            }
            this._collections.Add(vmCollection);
        }

        /// <summary>
        /// Adds one SALES entry per shop in the selected settlement, each covering only that shop,
        /// with no product list (null).
        /// </summary>
        void ShowSettlementShopData()
        {
            var vmCollection = new BudgetVMEntryCollection(new List<BudgetViewModelEntry>(), this.ShopCollectionName);
            for (int i = 0; i < this._selectedSettlement.model.buildings.shops.Count; i++)
            {
                var shop = this._selectedSettlement.model.buildings.shops[i];
                vmCollection.AddEntry(BudgetEntryFactory.CreateBudgetEntry(BudgetEntryType.SALES, shop.buildingName, secondaryCollectionColors[i % secondaryCollectionColors.Length], shop.building.svgIcon, new List<Shop> { shop }, null));
            }
            this._collections.Add(vmCollection);
        }

        /// <summary>
        /// Adds one SALES entry per settlement, in the name-sorted order from LoadData. Each entry
        /// covers all of that settlement's shops and uses the shared settlementIcon.
        /// </summary>
        void ShowSettlementData()
        {
            var vmCollection = new BudgetVMEntryCollection(new List<BudgetViewModelEntry>(), SettlementCollectionName);
            for (int i = 0; i < this._settlements.Count; i++)
            {
                vmCollection.AddEntry(BudgetEntryFactory.CreateBudgetEntry(BudgetEntryType.SALES, this._settlements[i].settlementName, secondaryCollectionColors[i % secondaryCollectionColors.Length], this.settlementIcon, this._settlements[i].model.buildings.shops, null));
            }
            this._collections.Add(vmCollection);
        }
    }
}
