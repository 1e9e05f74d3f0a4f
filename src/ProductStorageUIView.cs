/*
 * Presents a building's product storage in a panel: slot counts, fill ratio, one row model per
 * stored product, and actions to dump products, send them to the closest warehouse or route them
 * by hand. The products getter pools and reuses row models, and each row calls back into this view
 * for warehouse checks and destination selection. Storage and the send operation are looked up
 * through the building each time they are read.
 */
using System;
using System.Collections.Generic;

namespace ProjectAutomata
{
    public class ProductStorageUIView : BuildingPanelModuleViewModel
    {
        public class ProductUIViewModel
        {
            public ProductStorageUIView module { get; set; }
            public ProductDefinition product { get; set; }
            public IProductStorage storage { get; set; }
            public int amount { get; set; }
            /// <summary>
            /// For a given state, canSendToWarehouse and warehouseHasNoSpace are not both true;
            /// both stay false when closest-warehouse sending is unavailable.
            /// </summary>
            public bool canSendToWarehouse => module.canSendToClosestWarehouse && module.CanSend(product, amount);
            public bool warehouseHasNoSpace => module.canSendToClosestWarehouse && !module.CanSend(product, amount);

            public void BeginSelectingDestinationForProduct() => module.BeginSelectingDestinationForProduct(product);
        }
        
        [GameDataObjectProperty(typeof(BuildingPanelModule))]
        public BuildingPanelModule destinationsModule;
        public LazyComponentRef<SendToWarehouseOperation> _sendOperation;
        
        private ObjectPool<ProductUIViewModel> _productPool = new ObjectPool<ProductUIViewModel>(() => new ProductUIViewModel());
        
        public IProductStorage storage => building?.storage;
        public SendToWarehouseOperation sendOperation => _sendOperation.Get(building);

        private List<ProductUIViewModel> _products = new List<ProductUIViewModel>();
        public int slots => storage?.GetSlots() ?? 0;
        public int freeSlots => storage?.freeSlots ?? 0;
        public int occupiedSlots => storage?.occupiedSlots ?? 0;
        /// <summary>
        /// Fraction of occupied slots, e.g. 3 of 12 gives 0.25; a slot count of zero or less gives
        /// 0 instead of dividing.
        /// </summary>
        public float storedPercentage => slots <= 0 ? 0 : (float)occupiedSlots / slots;
        public bool showStorageSlotCount => !(storage is ProductSpecificProductStorage);
        public bool canSendToClosestWarehouse => sendOperation?.canSend ?? false;
        public bool isEmpty => storage?.isEmpty ?? true;

        public bool CanSend(ProductDefinition product, int amount) => sendOperation?.CanSend(product, amount) ?? false;

        public List<ProductUIViewModel> products
        {
            get
            {
                // With no storage, the same list instance is emptied and returned, so bindings
                // keep one list.
                if(storage == null)
                {
                    _products.Clear();
                    return _products;
                }
                
                var tempProducts = ListPool<ProductDefinition>.Get();
                
                storage.WriteAvailableProducts(tempProducts);
                
                // Trims surplus rows from the end back into the pool: going from 5 rows to 3
                // products returns rows 4 and 3 and keeps rows 0 to 2 for reuse.
                for(var i = _products.Count - 1; i >= tempProducts.Count; i--)
                {
                    _productPool.Return(_products[i]);
                    _products.RemoveAt(i);
                }

                // Sorting by name, ignoring case, keeps row order consistent between refreshes,
                // since rows are rebound by position.
                tempProducts.Sort((x, y) => String.Compare(x.productName, y.productName, StringComparison.OrdinalIgnoreCase));
                
                for(var i = 0; i < tempProducts.Count; i++)
                {
                    var product = tempProducts[i];
                    ProductUIViewModel productViewModel;
                    
                    // Existing rows are reused in place and only missing ones come from the pool;
                    // module is set only when a row is first taken.
                    if(i < _products.Count)
                    {
                        productViewModel = _products[i];
                    }
                    else
                    {
                        productViewModel = _productPool.Get();
                        productViewModel.module = this;
                        _products.Add(productViewModel);
                    }
                    
                    productViewModel.product = product;
                    productViewModel.storage = storage;
                    productViewModel.amount = storage.Count(tempProducts[i], true, true);
                }
                
                // The temporary list goes back to the shared pool here, so no reference to it may
                // be kept.
                ListPool<ProductDefinition>.Return(tempProducts);

                return _products;
            }
        }

        public void Dump(ProductDefinition definition) => storage.Clear(definition);
        public void DumpAll() => storage.Clear();

        public void SendToWarehouse(ProductDefinition product)
        {
            if(sendOperation == null)
                return;

            sendOperation.Send(product);
        }

        public void BeginSelectingDestinationForProduct(ProductDefinition product)
        {
            // Only the local player's own building can start manual routing, and only when it has
            // a slot without a destination.
            if(!building || building.GetOwner() != Player.localPlayer)
                return;

            var manualDestinationManager = building.GetComponent<ManualDestinationManager>();
            if(!manualDestinationManager)
                return;

            var slot = manualDestinationManager.GetSlotWithoutDestination();
            if(slot == null)
                return;

            ManagerBehaviour<TooltipManager>.instance.CloseProductTooltip();

            // If they have the primary auto destination option selected (bit value is 1/0 in LogisticsUserOptions, actual enum value is flags 1/2 to allow a split on/off UI), set it to off
            building.logistics.options &= ~LogisticsUserOptions.AUTO_WH;
            // The slot is unpaused and given the product before the destinations module opens, so
            // selection starts on a ready slot.
            slot.paused = false;
            
            slot.product = product;
            var destinationsPanel = buildingPanel.SelectModule(destinationsModule);
            var model = destinationsPanel.GetComponent<DestinationsPanelViewModel>();
            model.BeginDestinationSelection(slot);
        }
    }
}
