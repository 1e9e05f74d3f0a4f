using System;
using System.Collections;
using System.Collections.Generic;

namespace ProjectAutomata
{
	/// <summary>
	/// Products with amounts, one entry per definition. Enumerating tolerates removal of the
	/// current entry, so an entry may be removed while the list is walked.
	/// </summary>
	[Serializable]
	public class ProductList : IEnumerable<Product>
	{
		public List<Product> entries = new List<Product>();

		private static readonly ObjectPool<ProductList> _pool = new ObjectPool<ProductList>(() => new ProductList(), list => list.entries.Clear());

		public ProductList()
		{
		}

		public ProductList(IEnumerable<Product> products)
		{
			entries.AddRange(products);
		}

		public static ProductList GetPooled()
		{
			return _pool.Get();
		}

		public static void ReturnPooled(ProductList list)
		{
			_pool.Return(list);
		}

		/// <summary>
		/// The total amount of the definition, or of all products for null.
		/// </summary>
		public int Count(ProductDefinition definition = null)
		{
			int count = 0;
			foreach (Product p in entries)
				if (definition == null || p.definition == definition)
					count += p.amount;
			return count;
		}

		public void Add(ProductDefinition definition, int amount)
		{
			Product entry = entries.Find(p => p.definition == definition);
			if (entry != null)
				entry.amount += amount;
			else
				entries.Add(Product.Create(definition, amount));
		}

		public void Add(ProductList list)
		{
			foreach (Product p in list.entries)
				Add(p.definition, p.amount);
		}

		/// <summary>
		/// An entry whose amount drops to zero or below is removed.
		/// </summary>
		public void Remove(ProductDefinition definition, int amount)
		{
			int index = entries.FindIndex(p => p.definition == definition);
			if (index < 0)
				return;
			entries[index].amount -= amount;
			if (entries[index].amount <= 0)
				entries.RemoveAt(index);
		}

		/// <summary>
		/// Adds each definition not yet in the list and returns it.
		/// </summary>
		public List<ProductDefinition> WriteAvailableProducts(List<ProductDefinition> lst)
		{
			foreach (Product p in entries)
				if (!lst.Contains(p.definition))
					lst.Add(p.definition);
			return lst;
		}

		public IEnumerator<Product> GetEnumerator()
		{
			for (int i = 0; i < entries.Count; i++)
			{
				Product current = entries[i];
				yield return current;
				if (i >= entries.Count || !ReferenceEquals(entries[i], current))
					i--;
			}
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
