/*
 * Buys products from other actors. Buy requests decide which deliveries CanAccept lets in, and
 * each storage put pays the deliverer out of the building owner's money at the global market price
 * scaled by the markup. Awake attaches the storage handler and OnDestroy detaches it, so payment
 * happens only while it is attached. Stock counts include the linked warehouse's storage when
 * there is one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
namespace ProjectAutomata
{
    [Serializable]
    public class BuyRequest
    {
        public bool active;
        public ProductDefinition product;
        public int amount;
        /// <summary>
        /// An amount of int.MaxValue marks a request that never fills.
        /// </summary>
        public bool infinite { get { return amount >= int.MaxValue; } }
    }
    public class Wholesaler : BuildingBehaviour, ILogisticsAcceptControl, IBuildingPanelModuleValidator
    {
        private LazyComponentRef<IWarehouseClient> _warehouseClient;
        public IWarehouseClient warehouseClient { get { return _warehouseClient.Get(this); } }
        [GameDataObjectProperty(typeof(BuildingPanelModule))]
        public BuildingPanelModule destinationModule;
        [SavegameSerialized]
        public List<BuyRequest> requests;
        [GameDataObjectProperty(typeof(MoneyBillCategory))]
        public MoneyBillCategory buyBillCategory;
        /// <summary>
        /// Price paid by the buyer in comparison to market price
        /// </summary>
        public float saleMarkup = 1.25f;
        [GameDataObjectProperty(typeof(BuildingPanelModule))]
        public BuildingPanelModule wholesalerModule;
        void Awake()
        {
            storage.onPut += OnStoragePut;
        }
        void OnDestroy()
        {
            storage.onPut -= OnStoragePut;
        }
        void OnStoragePut(ProductDefinition product, int amount, IActor deliverer)
        {
            // Every delivery pays the unit price times the amount delivered, from the
            // owner's money to the deliverer's.
            ManagerBehaviour<MoneyManager>.instance.EasyMoneySend(building.GetOwner().money, deliverer.money, GetProductPrice(product) * amount, buyBillCategory, transform.position);
        }
        public float GetMarkup()
        {
            return saleMarkup;
        }
        public float GetProductPrice(ProductDefinition productDefinition)
        {
            // With a market price of 10 and the default markup of 1.25, each unit costs 12.5, so
            // four delivered units pay 50.
            return ManagerBehaviour<GlobalMarket>.instance.GetFinalPrice(productDefinition) * GetMarkup();
        }
        public float GetRequestedAmount(ProductDefinition productDefinition)
        {
            // Sums every request for the product, whether it is active or not.
            return requests.Where(r => r.product == productDefinition).Sum(r => r.amount);
        }
        public bool HasRequestForProduct(ProductDefinition productDefinition)
        {
            return requests.Any(r => r.product == productDefinition);
        }
        public int GetStoredAmount(ProductDefinition product)
        {
            // Both this building's count and the warehouse's are taken with the false argument,
            // the same count GetReservedInStorage treats as the total.
            var amount = storage.Count(product, false);
            if (warehouseClient.warehouse)
            {
                amount += warehouseClient.warehouse.storage.Count(product, false);
            }
            return amount;
        }
        public int GetReservedInStorage(ProductDefinition product)
        {
            var total = storage.Count(product, false);
            var available = storage.Count(product);
            // The reserved amount is the gap between the total and available counts. For example,
            // 10 total and 7 available gives 3, and a negative gap is clamped to zero.
            var reserved = total - available;
            return Mathf.Max(0, reserved);
        }
        public void CancelRequest(BuyRequest request)
        {
            requests.Remove(request);
        }
        /// <summary>
        /// New requests start active and are appended, so several requests for the same product can
        /// exist; CanAccept allows delivery as soon as any one of them still wants stock.
        /// </summary>
        public BuyRequest MakeRequest(ProductDefinition product, int amount)
        {
            var r = new BuyRequest
            {
                active = true,
                amount = amount,
                product = product
            };
            requests.Add(r);
            return r;
        }
        public bool CanAccept(IActor actor, ProductDefinition product)
        {
            // The building's own owner can never deliver into it, so the owner never pays itself.
            if (actor == building.GetOwner()) return false;
            foreach (var r in requests)
            {
                // An active request for the product allows delivery while stock is below its
                // amount, or always when the request is endless.
                if (r.product == product && r.active && (r.infinite || GetStoredAmount(product) < r.amount))
                {
                    return true;
                }
            }
            return false;
        }
        public bool IsValidatorForModule(BuildingPanelModule module)
        {
            return module == wholesalerModule;
        }
        public bool ValidateModule(BuildingPanelModule module)
        {
            // The wholesaler panel module validates only for buildings the local player does not
            // own.
            return building.GetOwner() != Player.localPlayer;
        }
    }
}
