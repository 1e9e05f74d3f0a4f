/*
 * Base for buildings that sell products. Prices come from the GlobalMarket price, scaled by
 * saleMarkup when selling and by purchaseMarkdown when buying, so a market price of 10 gives 12.5
 * and 7.5 with the defaults. When built, it puts initialProducts into storage and publishes them
 * to logistics. While sellEverythingInStorage is set, it republishes whatever storage holds every
 * frame.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectAutomata
{
  public abstract class ProductSeller : BuildingBehaviour, IBuildingBuiltCallbackReceiver, IProductSeller
  {
    public IProductStorage storage
    {
      get { return this._storage.Get(this); }
    }

    /// <summary>
    /// Resolved on first use through the storage property.
    /// </summary>
    protected LazyComponentRef<IProductStorage> _storage;

    [FormerlySerializedAs("soldProducts")]
    public ProductList initialProducts;

    public float saleMarkup = 1.25f;
    public float purchaseMarkdown = 0.75f;
    public bool sellEverythingInStorage = true;

    /// <summary>
    /// Scratch list reused for each logistics update and cleared after it, so each write starts
    /// from empty.
    /// </summary>
    private List<ProductDefinition> _products = new List<ProductDefinition>();


    public virtual float GetSalePrice(ProductDefinition product, IActor actor)
    {
      return ManagerBehaviour<GlobalMarket>.instance.GetFinalPrice(product, actor) * this.saleMarkup;
    }

    public virtual float GetPurchasePrice(ProductDefinition product, IActor actor)
    {
      return ManagerBehaviour<GlobalMarket>.instance.GetFinalPrice(product, actor) * this.purchaseMarkdown;
    }

    public virtual void OnBuilt(Building building)
    {
      this.InitializeSoldProducts();

      // With exactly one initial product, every slot of a ManualDestinationManager on the same
      // GameObject is set to that product.
      if (this.initialProducts.entries.Count == 1)
      {
        var progave = this.GetComponent<ManualDestinationManager>();
        if (progave)
        {
          foreach (var slot in progave.slots)
          {
            slot.product = this.initialProducts.entries[0].definition;
          }
        }
      }
    }

    public virtual void InitializeSoldProducts()
    {
      foreach (var product in this.initialProducts)
      {
        this.storage.Put(product.definition, product.amount, null);
      }

      this.initialProducts.WriteAvailableProducts(_products);
      this.logistics.UpdateLogistics(null, this._products);
      this._products.Clear();
    }

    protected virtual void Update()
    {
      if (this.sellEverythingInStorage)
      {
        this.UpdateOutgoingProductsFromStorage();
      }
    }

    private void UpdateOutgoingProductsFromStorage()
    {
      this.storage.WriteAvailableProducts(this._products);
      this.logistics.UpdateLogistics(null, this._products);
      this._products.Clear();
    }
  }
}
