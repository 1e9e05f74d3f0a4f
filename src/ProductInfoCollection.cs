/*
 * Records how much of each product was sold on which game date, answers range queries and totals,
 * and flattens the records for savegames. Each product keeps its own TimeTree keyed by date.
 * OnSavegameSerialize writes three parallel ushort arrays plus a '|'-joined list of product names.
 * AfterSavegameLoad rebuilds the trees from them, adding to whatever the dictionary already holds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ProjectAutomata
{
  [SavegameSpecialSerialized]
  public class ProductInfoCollection
  {
    private readonly Dictionary<ProductDefinition, TimeTree<SaleInfo>> _data =
      new Dictionary<ProductDefinition, TimeTree<SaleInfo>>();

    /// <summary>
    /// Parallel arrays: entry i holds a day count, an amount, and an index into the names in
    /// products.
    /// </summary>
    [SavegameSerialized] private ushort[] days;

    [SavegameSerialized] private ushort[] amounts;

    [SavegameSerialized] private ushort[] productIds;
    [SavegameSerialized] private string products;

    public struct SaleInfo
    {
      public GameDate date;
      public int amount;
    }

    public void Add(ProductDefinition product, int amount, GameDate date)
    {
      if (!this._data.TryGetValue(product, out var container))
      {
        container = new TimeTree<SaleInfo>();
        this._data[product] = container;
      }


      container.Add(date, new SaleInfo
      {
        amount = amount,
        date = date,
      });
    }

    public void Remove(ProductDefinition product, GameDate from, GameDate to)
    {
      if (!this._data.TryGetValue(product, out var container))
      {
        return;
      }


      container.RemoveRange(from, to);
    }

    public void Remove(GameDate from, GameDate to)
    {
      foreach (var container in this._data.Values)
      {
        container.RemoveRange(from, to);
      }
    }

    public int GetProductInfo(ProductDefinition product, GameDate fromDate, GameDate toDate)
    {
      if (!this._data.TryGetValue(product, out var container))
      {
        return 0;
      }

      var data = container.GetInRange(fromDate, toDate);
      int total = 0;
      foreach (var saleInfo in data)
      {
        total += saleInfo.amount;
      }

      // The list from GetInRange goes back to ListPool once it is summed; an unknown product gives
      // 0.
      ListPool<SaleInfo>.Return(data);

      return total;
    }

    public List<SaleInfo> GetInRange(ProductDefinition product, GameDate fromDate, GameDate toDate,
      List<SaleInfo> preAlloc = null)
    {
      if (!this._data.TryGetValue(product, out var container))
      {
        // An unknown product gives null rather than an empty list, so callers must check for it.
        return null;
      }

      return container.GetInRange(fromDate, toDate, preAlloc);
    }


    public void OnSavegameSerialize()
    {
      int totalEntryCount = 0;
      foreach (var pair in this._data)
      {
        totalEntryCount += pair.Value.count;
      }

      this.days = new ushort[totalEntryCount];
      this.amounts = new ushort[totalEntryCount];
      this.productIds = new ushort[totalEntryCount];

      // Ids follow dictionary enumeration order, and products is joined from Keys in that same
      // order, so each id indexes its product's name.
      ushort productId = 0;
      int entryIndex = 0;
      foreach (var pair in this._data)
      {
        var prefabId = SavegamePrefabIdentifier.Create(pair.Key);
        var container = pair.Value;
        foreach (var entry in container)
        {
          // Both casts keep only the low 16 bits, so values above 65535 wrap.
          this.days[entryIndex] = (ushort) entry.Key.CountDays();
          this.amounts[entryIndex] = (ushort) entry.Value.amount;
          this.productIds[entryIndex] = productId;

          ++entryIndex;
        }

        ++productId;
      }

      this.products = string.Join("|", this._data.Keys.Select(pd => pd.name));
    }

    public void AfterSavegameLoad()
    {
      // Only indices present in all three arrays are read.
      var count = Mathf.Min(this.days.Length, this.amounts.Length, this.productIds.Length);
      var productStrings = this.products.Split(new[] {"|"}, StringSplitOptions.RemoveEmptyEntries);

      for (int i = 0; i < count; ++i)
      {
        var productDef = GameData.instance.GetAsset<ProductDefinition>(productStrings[this.productIds[i]]);
        if (!this._data.TryGetValue(productDef, out var container))
        {
          container = new TimeTree<SaleInfo>();
          this._data[productDef] = container;
        }

        // Dates are rebuilt as GameDate.MIN_DATE plus the stored day count.
        var saleDate = GameDate.MIN_DATE.AddDays(this.days[i]);

        container.Add(saleDate, new SaleInfo
        {
          date = saleDate,
          amount = this.amounts[i],
        });
      }
    }
  }
}
