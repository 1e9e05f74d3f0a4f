/*
 * View model for one wholesaler buy request slot, where a null request means an empty slot that
 * the player fills by choosing a product. Read properties ask the wholesaler for the price, stock
 * and capacity of the request's product. The amount controls step, parse or clamp requestedAmount
 * against storageCapacity, and treat int.MaxValue as a special value at both ends of the range.
 */
using System.Collections.Generic;
using UnityEngine;
using SVGImporter;

namespace ProjectAutomata {
    public class BuyRequestViewModel
    {
        public BuyRequest request;

        public Wholesaler wholesaler;

        public ProductDefinition product => this.request == null ? null : this.request.product;

        public SVGAsset productIcon
        {
            get
            {
                ProductDefinition product = this.product;
                if (product == null)
                {
                    return null;
                }
                return product.svgIcon;
            }
        }

        public bool hasRequest => this.request != null;

        public bool hasProduct => product != null;


        /// <summary>
        /// Zero without a request; otherwise the wholesaler's current price for the product.
        /// </summary>
        public float price => this.request == null ? 0f : this.wholesaler.GetProductPrice(this.request.product);

        public string priceString => Currency.ToString(this.price, CurrencyFormat.AUTO);

        public float markup => this.wholesaler.GetMarkup();

        /// <summary>
        /// P2 formats the markup fraction as a percentage with two decimals, e.g. 0.125 becomes
        /// 12.50 % (spacing depends on culture).
        /// </summary>
        public string markupString => this.markup.ToString("P2");

        public string requestName
        {
            get
            {
                BuyRequest request = this.request;
                if (request == null)
                {
                    return null;
                }
                return request.product.productName;
            }
        }

        public int storedAmount => this.request == null ? 0 : this.wholesaler.GetStoredAmount(this.request.product);

        public int amountBeingMoved => this.request == null ? 0 : this.wholesaler.GetReservedInStorage(this.request.product);

        /// <summary>
        /// Reads 0 when there is no request, and writes are ignored in that case.
        /// </summary>
        public int requestedAmount
        {
            get
            {
                int? amount;
                if (this.request == null)
                {
                    amount = default(int?);
                }
                else
                {
                    BuyRequest request = this.request;
                    int? requestAmount = (request != null) ? new int?(request.amount) : null;
                    amount = requestAmount;
                }
                if (amount == null)
                {
                    return 0;
                }
                return amount.GetValueOrDefault();
            }
            set
            {
                BuyRequest request = this.request;
                if (request == null)
                {
                    return;
                }
                request.amount = value;
            }
        }

        public bool infiniteAmount
        {
            get
            {
                bool? infinite;
                if (this.request == null)
                {
                    infinite = default(bool?);
                }
                else
                {
                    BuyRequest request = this.request;
                    bool? requestInfinite = (request != null) ? new bool?(request.infinite) : null;
                    infinite = requestInfinite;
                }
                return infinite != null && infinite.Value;
            }
        }

        public int storageCapacity => this.wholesaler.storage.GetSlots(this.request.product);

        public void ToggleActive()
        {
            if (this.request != null)
            {
                this.request.active = !this.request.active;
            }
        }

        public bool isRequestActive
        {
            get
            {
                bool? active;
                if (this.request == null)
                {
                    active = default(bool?);
                }
                else
                {
                    BuyRequest request = this.request;
                    bool? requestActive = (request != null) ? new bool?(request.active) : null;
                    active = requestActive;
                }
                return active != null && active.Value;
            }
        }

        public List<ProductDefinition> selectableProducts => this.wholesaler?.logistics.acceptedProducts;

        /// <summary>
        /// A null or destroyed product cancels the request. With no request yet, the wholesaler
        /// creates one with amount 0; otherwise the product is swapped on the existing request and
        /// its amount kept.
        /// </summary>
        public void SetProduct(ProductDefinition product)
        {
            if (!product)
            {
                this.Clear();
                return;
            }
            if (this.request == null)
            {
                this.request = this.wholesaler.MakeRequest(product, 0);
                return;
            }
            this.request.product = product;
        }

        /// <summary>
        /// Cancels the request with the wholesaler before dropping it, which returns the slot to
        /// empty.
        /// </summary>
        public void Clear()
        {
            if (this.request == null)
            {
                return;
            }
            this.wholesaler.CancelRequest(this.request);
            this.request = null;
        }

        /// <summary>
        /// Steps down by amount, wrapping at the bottom. A result below zero jumps to int.MaxValue,
        /// and stepping down from int.MaxValue lands on storageCapacity. E.g. with capacity 100 and
        /// step 10, 5 becomes int.MaxValue, then 100, then 90.
        /// </summary>
        public void DecrementRequestAmount(int amount)
        {
            if (this.requestedAmount - amount < 0)
            {
                this.requestedAmount = int.MaxValue;
                return;
            }
            if (this.requestedAmount == int.MaxValue)
            {
                this.requestedAmount = this.storageCapacity;
                return;
            }
            this.requestedAmount -= amount;
        }

        /// <summary>
        /// Non-numeric input is ignored. Numbers are clamped to 0..storageCapacity, so "250" with
        /// capacity 100 stores 100 and "-5" stores 0.
        /// </summary>
        public void SetRequestedAmountFromInputString(string inputString)
        {
            int parsedAmount;
            if (int.TryParse(inputString, out parsedAmount))
            {
                this.requestedAmount = Mathf.Clamp(parsedAmount, 0, this.storageCapacity);
            }
        }

        /// <summary>
        /// Steps up by amount, wrapping at the top. Exceeding storageCapacity jumps to
        /// int.MaxValue, and the next step resets to 0. That reset happens because int.MaxValue
        /// plus a positive amount overflows to a negative value under default unchecked arithmetic,
        /// which fails the capacity test. E.g. with capacity 100 and step 10, 95 becomes
        /// int.MaxValue, then 0, then 10.
        /// </summary>
        public void IncrementRequestAmount(int amount)
        {
            if (this.requestedAmount + amount > this.storageCapacity)
            {
                this.requestedAmount = int.MaxValue;
                return;
            }
            if (this.requestedAmount == int.MaxValue)
            {
                this.requestedAmount = 0;
                return;
            }
            this.requestedAmount += amount;
        }
    }
}
