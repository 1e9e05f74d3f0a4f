/*
 * Extension methods that apply a ProductList to any IProductStorage, checking the whole list
 * before pulling or putting each entry. The checks look at each entry on its own against the
 * storage's Count, FreeSpace or CanReserve.
 */
using System.Linq;

namespace ProjectAutomata
{
	public static class StorageHelper
	{
		/// <summary>
		/// All or nothing at the check: returns false before pulling anything if any entry is
		/// short. The amounts the individual Pull calls return are not checked.
		/// </summary>
		public static bool Pull(this IProductStorage storage, ProductList products, IActor deliverer = null)
		{
			if (!storage.ContainsAll(products))
				return false;
			
			foreach (Product p in products)
				storage.Pull(p.definition, p.amount, deliverer);

			return true;
		}

		/// <summary>
		/// With checkIfAllCanBePut false, each entry is put without a check, and the storage may
		/// take only part of it.
		/// </summary>
		public static bool Put(this IProductStorage storage, ProductList products, IActor deliverer = null, bool checkIfAllCanBePut = true)
		{
			if (checkIfAllCanBePut && !storage.CanStore(products))
				return false;
			
			foreach (Product p in products)
				storage.Put(p.definition, p.amount, deliverer);

			return true;
		}

		/// <summary>
		/// Each entry is compared with FreeSpace separately, so entries sharing the same free slots
		/// are not added together.
		/// </summary>
		public static bool CanStore(this IProductStorage storage, ProductList products)
		{
			foreach (Product p in products)
				if(storage.FreeSpace(p.definition) < p.amount)
					return false;
				
			return true;
		} 
		
		public static bool CanReserveAll(this IProductStorage storage, ProductList products, StorageReservationType reservationType)
		{
			foreach (Product p in products)
				if (!storage.CanReserve(p.definition, p.amount, reservationType))
					return false;

			return true;
		}	
			
		/// <summary>
		/// ignoreReservations is passed as Count's second argument; the first entry that falls
		/// short returns false.
		/// </summary>
		public static bool ContainsAll(this IProductStorage storage, ProductList products, bool ignoreReservations = true)
		{
			for (int i = 0; i < products.entries.Count; i++)
				if (storage.Count(products.entries[i].definition, ignoreReservations) < products.entries[i].amount)
					return false;
			
			return true;
		}
	}
}
