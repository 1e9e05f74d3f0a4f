/*
 * Buffers products that could not be stored and, on every frame, pushes them into the
 * IProductStorage on the same GameObject, removing from the buffer whatever amount the storage
 * accepts.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public class StorageOverflow : MonoBehaviour
    {
        private IProductStorage _productStorage;
        public ProductList productList;

        public IProductStorage productStorage
        {
            get
            {
                // Fetched lazily on first use and cached after that.
                if (_productStorage == null)
                {
                    _productStorage = GetComponent<IProductStorage>();
                }
                return _productStorage;
            }
        }

        public bool isEmpty {
            get
            {
                return this.productList.entries.Count <= 0;
            }
        }

        public void Awake()
        {
            this.productList = new ProductList();
        }

        public void Put(ProductList list)
        {
            this.productList.Add(list);
        }

        public void Update()
        {
            if (this.productList.Count() <= 0) return;

            foreach (Product product in this.productList)
            {
                // Put returns the amount accepted; anything left over stays in productList and is
                // tried again next frame.
                int stored = this.productStorage.Put(product.definition, product.amount);
                this.productList.Remove(product.definition, stored);
            }
        }
    }
}
