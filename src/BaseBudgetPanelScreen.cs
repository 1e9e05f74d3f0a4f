/*
 * Budget panel screens build named collections of chart entries and hand them to listeners through
 * UnityEvents. The base screen refreshes on Start (when marked visible), on re-enable and on Show:
 * it reloads through the subclass's LoadData when NeedsReload says so, then pushes the current
 * period into every entry so each one recomputes its data up to today. The product screen adds a
 * category, product and shop drill-down. Setting selected on a node rebuilds that node's child
 * list, and each selection replaces the single collection with one filtered by those products or
 * shops. Produced and consumed entries differ only in which recipe-user query they run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

namespace ProjectAutomata
{
   /// <summary>
   /// Subclasses fill _collections in LoadData; everything else here reuses that list and re-ranges
   /// its entries.
   /// </summary>
   public abstract class  BaseBudgetPanelScreen : MonoBehaviour
    {
        [Serializable]
        public class BudgetDataUpdatedEvent : UnityEvent<List<BudgetVMEntryCollection>>
        {

        }

        [Serializable]
        public class BudgetScreenVisibleEvent : UnityEvent
        {

        }

        /// <summary>
        /// ChangeSelection drives this flag, and in the product view models its setter also
        /// rebuilds the child list.
        /// </summary>
        public interface ISelectableEntry
        {
            bool selected { get; set; }
        }


        public abstract void LoadData();
        /// <summary>
        /// Show sets this to true and Hide sets it to false; Start and OnEnable read it to decide
        /// whether to refresh.
        /// </summary>
        public bool isVisible;
        protected List<BudgetVMEntryCollection> _collections = new List<BudgetVMEntryCollection>();
        /// <summary>
        /// Starts with zero length. SetDataPeriod compares only day counts, so a period of the same
        /// length as the current one is ignored even if its fields differ.
        /// </summary>
        protected GamePeriod currentPeriod = new GamePeriod(0, 0, 0);

        /// <summary>
        /// Unity calls OnEnable before Start on first activation, so this flag keeps that first
        /// enable from refreshing before Start's Show does.
        /// </summary>
        bool _initialized = false;

        /// <summary>
        /// Raised with the whole collection list after every refresh. Both events are invoked
        /// without a null check, so they must be assigned.
        /// </summary>
        public BudgetDataUpdatedEvent OnModelSelected;
        public BudgetScreenVisibleEvent OnScreenVisible;

        void OnEnable()
        {
            // A re-enabled screen that was already visible and started refreshes like Show but
            // does not raise OnScreenVisible.
            if (isVisible && _initialized)
            {
                if (NeedsReload())
                {
                    LoadData();
                }

                UpdateEntries();

                OnModelSelected.Invoke(_collections);
            }
        }

        void Start()
        {
            _initialized = true;

            if (isVisible)
            {
                Show();
            }
        }

        /// <summary>
        /// Data is loaded if needed before the period is applied, so the entries exist when
        /// SetPeriod reaches them. Listeners receive the data before the visibility event.
        /// </summary>
        public virtual void Show()
        {
            if (NeedsReload())
            {
                LoadData();
            }
            UpdateEntries();

            OnModelSelected.Invoke(_collections);
            OnScreenVisible.Invoke();
            // Set only after both events have been raised, so their handlers still see the
            // previous value.
            isVisible = true;
        }

        public virtual void Hide()
        {
            isVisible = false;
        }

        /// <summary>
        /// The default reloads only when nothing has been loaded yet.
        /// </summary>
        public virtual bool NeedsReload()
        {
            return _collections.Count == 0;
        }

        /// <summary>
        /// Only re-ranges the existing entries and never reloads. It does nothing when the new
        /// period has as many days as the current one.
        /// </summary>
        public void SetDataPeriod(GamePeriod period)
        {
            if (currentPeriod.CountDays() != period.CountDays())
            {
                currentPeriod = period;
                UpdateEntries();
                OnModelSelected.Invoke(_collections);
            }
        }

        /// <summary>
        /// Each entry receives the same period and computes a range ending today from it.
        /// </summary>
        public void UpdateEntries()
        {
            foreach (var col in _collections)
            {
                foreach (var entry in col.entries)
                {
                    entry.SetPeriod(currentPeriod);
                }
            }
        }
    }
		
    [Serializable]
    public abstract class BudgetViewModelEntry
    {

		public enum EntryType
		{
			Currency,
			Percentage,
			Amount
		}
        /// <summary>
        /// Raised by ToggleEnabled and ToggleHover with the state after the toggle.
        /// </summary>
        public Action<BudgetViewModelEntry, bool> OnEnabledChanged;
        public Action<BudgetViewModelEntry, bool> OnHoverChanged;
        public bool hovered;
        protected string _name = string.Empty;
        protected bool _enabled = true;
        protected double _aggregatedData;
        protected string _aggregatedDataString = string.Empty;
        protected Color _color;
        protected SVGImporter.SVGAsset _icon;
		protected EntryType _entryType;
        public abstract List<Vector2> historicalData { get; }

        public virtual bool enabled
        {
            get { return _enabled; }
            set { _enabled = value; }
        }
        public virtual string name
        {
            get { return _name; }
        }
        public virtual Color color
        {
            get { return _color; }
        }
        public virtual double aggregatedData
        {
            get { return _aggregatedData; }
        }
        public virtual SVGImporter.SVGAsset icon
        {
            get { return _icon; }
        }

        public virtual string aggregatedDataString
        {
            get { return _aggregatedDataString; }
        }

		public EntryType entryType { get {return _entryType; }}

        public virtual void SetPeriod(GamePeriod period)
        {
            // The range runs from the period before today up to today, so it always ends at the
            // current game date.
            SetDataRange(ManagerBehaviour<TimeManager>.instance.today - period, ManagerBehaviour<TimeManager>.instance.today);
        }

        public void ToggleEnabled()
        {
            // The value is read back through the virtual property, so an override's getter decides
            // what listeners receive.
            enabled = !enabled;
            OnEnabledChanged?.Invoke(this, enabled);
        }

        public void ToggleHover()
        {
            Debug.Log("Hovered Changed");
            hovered = !hovered;
            OnHoverChanged?.Invoke(this, hovered);
        }
        public abstract string FormatData(float data);
        public abstract void SetDataRange(GameDate fromDate, GameDate toDate);
    }


    [Serializable]
    public class BudgetVMEntryCollection
    {
        public List<BudgetViewModelEntry> entries = new List<BudgetViewModelEntry>();

        public BudgetVMEntryCollection(List<BudgetViewModelEntry> entries, string name)
        {
            // The given entries are copied into this object's own list, so later changes to the
            // caller's list do not reach it.
            this.entries.AddRange(entries);
            this.name = name;
        }

        public string name { get; private set; }

        public void AddEntry(BudgetViewModelEntry entry)
        {
            entries.Add(entry);
        }
    }

    public class BudgetProductInfoViewModel : BudgetProductScreenBase
    {
        /// <summary>
        /// Selecting a category creates product view models for its products; deselecting empties
        /// that list.
        /// </summary>
        public class BudgetProductCategoryViewModel : BaseBudgetPanelScreen.ISelectableEntry
        {
            ProductCategory _category;
            List<ProductDefinition> _products = new List<ProductDefinition>();
            List<SettlementBase> _settlements = new List<SettlementBase>();
            bool _selected;
            public bool selected
            {
                get
                {
                    return _selected;
                }

                set
                {
                    _selected = value;
                    // Deselecting leaves the list empty. Reselecting builds new view models, so
                    // any selection state on the old products is lost.
                    budgetProducts.Clear();

                    if (_selected)
                    {
                        // Every product model shares the same settlement list, which is searched
                        // when that product is selected.
                        budgetProducts = _products.Select(pr => new BudgetProductViewModel(pr, _settlements)).ToList();
                    }
                }
            }

            public BudgetProductCategoryViewModel(ProductCategory category, List<ProductDefinition> products, List<SettlementBase> settlements)
            {
                this._category = category;
                this._products = products;
                this._settlements = settlements;
                budgetProducts = new List<BudgetProductViewModel>();
            }

            public string name
            {
                get
                {
                    return _category?.categoryName;
                }
            }

            public SVGImporter.SVGAsset icon
            {
                get
                {
                    return _category?.svgIcon;
                }
            }

            public List<BudgetProductViewModel> budgetProducts { get; private set; }
        }

        public class BudgetProductViewModel : BaseBudgetPanelScreen.ISelectableEntry
        {
            ProductDefinition _definition;
            List<SettlementBase> _settlements;

            bool _selected;

            public BudgetProductViewModel(ProductDefinition definition, List<SettlementBase> settlements)
            {
                _definition = definition;
                _settlements = settlements;

                shops = new List<BudgetShopViewModel>();
            }

            public bool selected
            {
                get
                {
                    return _selected;
                }

                set
                {
                    _selected = value;
                    shops.Clear();

                    if (_selected)
                    {
                        // Gathers, from all settlements, the shops whose sold list contains this
                        // product, recomputed on each selection.
                        shops = _settlements.SelectMany(set => set.buildings.shops)
                            .Where(sh => sh.sold.Contains(_definition))
                            .Select(sh => new BudgetShopViewModel(sh)).ToList();
                    }
                }
            }

            public List<BudgetShopViewModel> shops { get; private set; }
            
            public string name
            {
                get
                {
                    return _definition?.productName;
                }
            }

            public SVGImporter.SVGAsset icon
            {
                get
                {
                    return _definition?.svgIcon;
                }
            }

            public ProductDefinition model
            {
                get
                {
                    return _definition;
                }
            }
        }

        public class BudgetShopViewModel : BaseBudgetPanelScreen.ISelectableEntry
        {
            Shop _shop;

            public BudgetShopViewModel(Shop shop)
            {
                _shop = shop;
            }

            public bool selected { get; set; }

            public string name
            {
                get
                {
                    // When _shop is null, both parts are null and the result is just ":".
                    return _shop?.settlement.settlementName + ":" + _shop?.buildingName;
                }
            }

            public SVGImporter.SVGAsset icon
            {
                get
                {
                    return _shop?.building.svgIcon;
                }
            }

            public Shop model
            {
                get
                {
                    return _shop;
                }
            }
        }


        /// <summary>
        /// Rebuilt by LoadData with one entry per product category asset.
        /// </summary>
        public List<BudgetProductCategoryViewModel> productCategories = new List<BudgetProductCategoryViewModel>();

        List<Shop> _shops = new List<Shop>();
        List<ProductDefinition> _products = new List<ProductDefinition>();

        /// <summary>
        /// These selections persist between calls so ChangeSelection can deselect the previous one.
        /// </summary>
        BudgetProductCategoryViewModel _selectedCategory;
        BudgetShopViewModel _selectedShop;
        BudgetProductViewModel _selectedProduct;
        /// <summary>
        /// Caches every shop in every settlement and every product, rebuilds the categories, then
        /// shows one collection covering all of them under mainCollectionName.
        /// </summary>
        public override void LoadData()
        {
            _shops = ManagerBehaviour<SettlementManager>.instance.settlements.SelectMany(s => s.buildings.shops).ToList();
            _products = GameData.instance.GetAssets<ProductDefinition>(null);

            productCategories.Clear();
            foreach (ProductCategory cat in GameData.instance.GetAssetsRO(typeof(DataCategory), "productCategories"))
            {
                productCategories.Add(new BudgetProductCategoryViewModel(cat, GameData.instance.GetAssets<ProductDefinition>((DataCategory)cat, null), ManagerBehaviour<SettlementManager>.instance.settlements));
            }

            LoadProductInfo(_shops, mainCollectionName, _products);
        }

        public void SelectCategory(BudgetProductCategoryViewModel productCategory)
        {
            // ChangeSelection marks the category selected, which fills budgetProducts before it is
            // read below. Passing null clears the selection and skips the refresh.
            _selectedCategory = ChangeSelection(_selectedCategory, productCategory) as BudgetProductCategoryViewModel;
            if (_selectedCategory != null)
            {
                _collections.Clear();
                // With mainCollectionName "Sales" and a category named "Food", the collection is
                // named "Sales:Food". All shops are kept, but only the category's products are
                // counted.
                LoadProductInfo(_shops, mainCollectionName + ":" + _selectedCategory.name, 
                    _selectedCategory.budgetProducts.Select(bp=>bp.model).ToList());
                UpdateEntries();
                OnModelSelected.Invoke(_collections);
            }
        }

        public void SelectProduct(BudgetProductViewModel product)
        {
            _selectedProduct = ChangeSelection(_selectedProduct, product) as BudgetProductViewModel;
            if (_selectedProduct != null)
            {

                _collections.Clear();
                // The argument's shops list was filled when ChangeSelection set it to selected
                // just above.
                var shops = product.shops.Select(bs => bs.model).ToList();
                var currCollName = mainCollectionName + ":" + _selectedProduct.name;
                LoadProductInfo(shops, currCollName, new List<ProductDefinition>() { _selectedProduct.model });
                UpdateEntries();
                OnModelSelected.Invoke(_collections);
            }
        }

        public void SelectShop(BudgetShopViewModel shop)
        {
            _selectedShop = ChangeSelection(_selectedShop, shop) as BudgetShopViewModel;
            // The shop selection is still recorded without a product, but the data only changes
            // when a product is selected as well.
            if (_selectedProduct != null && _selectedShop != null)
            {

                _collections.Clear();
                var shops = new List<Shop>() { shop.model };
                // Names have three parts, for example "Sales:Iron:Town:Shop".
                var currCollName = mainCollectionName + ":" + _selectedProduct.name + ":" + _selectedShop.name;
                LoadProductInfo(shops, currCollName, new List<ProductDefinition>() { _selectedProduct.model });
                UpdateEntries();
                OnModelSelected.Invoke(_collections);
            }
        }

        /// <summary>
        /// Also reloads when the number of shops across settlements differs from the cached list.
        /// Only the count is compared.
        /// </summary>
        public override bool NeedsReload()
        {
            return _collections.Count == 0 || _shops.Count != ManagerBehaviour<SettlementManager>.instance.settlements
                       .SelectMany(s => s.buildings.shops).Count();
        }       
    }

    public abstract class BudgetProductScreenBase : BaseBudgetPanelScreen
    {
        public string mainCollectionName;


        /// <summary>
        /// Loaded in Awake. Each LoadProductInfo call creates one entry per definition.
        /// </summary>
        protected List<TotalSalesEntryInfo> _totalSalesCategories = new List<TotalSalesEntryInfo>();

        protected virtual void Awake()
        {
            _totalSalesCategories = GameData.instance.GetAssets<TotalSalesEntryInfo>(null);
        }
    
        /// <summary>
        /// Replaces all collections with a single one. A null product list is passed on unchanged
        /// to the factory together with the shops.
        /// </summary>
        protected void LoadProductInfo(List<Shop> shops, string collectionName, List<ProductDefinition> products = null)
        {

            _collections.Clear();
            var col = new BudgetVMEntryCollection(new List<BudgetViewModelEntry>(), collectionName);
            foreach (var entryInfo in _totalSalesCategories)
            {
                col.AddEntry(BudgetEntryFactory.CreateBudgetEntry(entryInfo.entryType, entryInfo.entryName, entryInfo.color, entryInfo.icon, shops, products));
            }

            _collections.Add(col);

        }

        /// <summary>
        /// Deselects before selecting. When the same object is passed twice, it is switched off and
        /// on again, which rebuilds its child list.
        /// </summary>
        protected ISelectableEntry ChangeSelection(ISelectableEntry oldSelection, ISelectableEntry newSelection)
        {
            if (oldSelection != null)
            {
                oldSelection.selected = false;
            }
            if (newSelection != null)
            {
                newSelection.selected = true;
            }
            return newSelection;
        }
    }

    /// <summary>
    /// Counts amounts produced by each recipe user.
    /// </summary>
    public class ProducedAmountBudgetViewModelEntry : RecipeUserBudgetViewModelEntry
    {
        public ProducedAmountBudgetViewModelEntry(string name, Color color, SVGImporter.SVGAsset icon, List<ProductDefinition> products, List<Shop> shops)
            : base(name, color, icon, products, shops)
        {
        }

        protected override List<ProductInfoCollection.SaleInfo> GetInfo(RecipeUser recipeUser, ProductDefinition product, GameDate fromDate,
            GameDate toDate, List<ProductInfoCollection.SaleInfo> preAlloc = null)
        {
            return recipeUser.GetProducedRanged(product, fromDate, toDate, preAlloc);
        }
    }

    /// <summary>
    /// Counts amounts consumed by each recipe user.
    /// </summary>
    public class ConsumedAmountBudgetViewModelEntry : RecipeUserBudgetViewModelEntry
    {
        public ConsumedAmountBudgetViewModelEntry(string name, Color color, SVGImporter.SVGAsset icon, List<ProductDefinition> products, List<Shop> shops)
            : base(name, color, icon, products, shops)
        {
        }

        protected override List<ProductInfoCollection.SaleInfo> GetInfo(RecipeUser recipeUser, ProductDefinition product, GameDate fromDate,
            GameDate toDate, List<ProductInfoCollection.SaleInfo> preAlloc = null)
        {
            return recipeUser.GetConsumedRanged(product, fromDate, toDate, preAlloc);
        }
    }
}
