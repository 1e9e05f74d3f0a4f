/*
 * A coroutine periodically queues delivery requests: products this storage holds that shops sell
 * but lack, and ingredients recipe users are short of. Each request pairs a product with a
 * destination. Callers take requests one at a time with GetRequest and can drop a destination's
 * requests with RemoveFromPendingDispatch. Missing ingredients are occasionally created in storage
 * as a single unit.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectAutomata
{
    public class WholesalerTradeFinder : BuildingBehaviour
    {
        /// <summary>
        /// Chance per check of adding one unit of a needed ingredient that storage lacks.
        /// </summary>
        [FormerlySerializedAs("_magicIngredientChance"), Range(0, 1)]
        public float magicIngredientChance = 0.05f;
        
        private IProductStorage _storage;

        private IProductStorage storage
        {
            get
            {
                if (_storage == null)
                {
                    _storage = GetComponent<IProductStorage>();
                }

                return _storage;
            }
        }

        /// <summary>
        /// A new scan starts only once this is empty.
        /// </summary>
        Queue<DispatchRequest> _dispatchQueue = new Queue<DispatchRequest>();
        List<ProductDefinition> _availableProducts = new List<ProductDefinition>();

        private void Start()
        {
            StartCoroutine(CreateRequestsAsync());
        }

        /// <summary>
        /// Each cycle waits 1 to 2 real seconds, unaffected by time scale, and skips the scan while
        /// requests remain. Yielding after each queued request spreads one scan over many frames.
        /// </summary>
        IEnumerator CreateRequestsAsync()
        {
            while (true)
            {
                yield return new WaitForSecondsRealtime(
                    // Random offset in order to avoid sync
                    1 + Random.value);

                if (_dispatchQueue.Count > 0)
                {
                    continue;
                }
                
                // A shop is served a product only if it sells it, holds none of it, and this
                // storage has some.
                _availableProducts.Clear();
                storage.WriteAvailableProducts(_availableProducts);
                
                foreach (var shop in settlement.buildings.shops)
                {
                    foreach (var product in _availableProducts)
                    {
                        if (shop.sold.Contains(product))
                        {
                            if (shop.storage.Count(product, false) == 0)
                            {
                                if (storage.Count(product) > 0)
                                {
                                    _dispatchQueue.Enqueue(new DispatchRequest(product, shop.logistics));

                                    if (_dispatchQueue.Count > 0)
                                    {
                                        yield return null;
                                    }
                                }
                            }
                        }
                    }
                }

                foreach (var user in settlement.buildings.recipeUsers)
                {
                    if (user.currentRecipe == null)
                    {
                        continue;
                    }
                    
                    // For example, a user holding 1 of a required 2 gets a request if this storage
                    // has any.
                    foreach (var ingredient in user.currentRecipe.ingredients)
                    {
                        if (user.productStorage.Count(ingredient.definition, false, false) < ingredient.amount)
                        {
                            // New magic property.
                            if (storage.Count(ingredient.definition) == 0 && Random.value < magicIngredientChance)
                            {
                                storage.Put(ingredient.definition, 1);
                            }
                            
                            if (storage.Count(ingredient.definition) > 0)
                            {
                                _dispatchQueue.Enqueue(new DispatchRequest(ingredient.definition, user.logistics));

                                if (_dispatchQueue.Count > 0)
                                {
                                    yield return null;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Dequeues each item once and re-enqueues those for other destinations, so the remaining
        /// order is kept.
        /// </summary>
        public void RemoveFromPendingDispatch(ILogisticsUser destination)
        {
            int count = _dispatchQueue.Count;
            for (int i = 0; i < count; i++)
            {
                var item = _dispatchQueue.Dequeue();
                if (item.destination != destination)
                {
                    _dispatchQueue.Enqueue(item);
                }
            }
        }

        /// <summary>
        /// Returns false with a default request when the queue is empty.
        /// </summary>
        public bool GetRequest(out DispatchRequest dispatchRequest)
        {
            dispatchRequest = default;
            
            if (_dispatchQueue.Count == 0)
            {
                return false;
            }

            dispatchRequest = _dispatchQueue.Dequeue();
            return true;
        }

        public struct DispatchRequest
        {
            public ProductDefinition product;
            public ILogisticsUser destination;

            public DispatchRequest(ProductDefinition product, ILogisticsUser destination)
            {
                this.product = product;
                this.destination = destination;
            }
        }
    }
}
