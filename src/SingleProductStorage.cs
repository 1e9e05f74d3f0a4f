/*
 * Stores one product type at a time in a fixed number of slots, tracking the product and an
 * occupied count that are saved with the game. The product is set by the first Put and cleared
 * when a Pull empties the slots or Clear runs. Any product may be put while the storage holds
 * none, and after that only the same one. Reservation members log an error and refuse, leaving
 * ReservableSingleProductStorage to override them. Pull and Put raise onPull and onPut, and the
 * protected Notify helpers let subclasses raise the reservation events.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;

namespace ProjectAutomata
{
	[SavegameEntityComponent]
	public class SingleProductStorage : MonoBehaviour, IProductStorage
	{
		/// <summary>
		/// Total capacity; freeSlots is this minus the occupied count.
		/// </summary>
		public int slots;
		
		[SavegameSerialized] 
		protected int _occupied;
		[SavegameSerialized]
		protected int _maxAccepted;

		[SavegameSerialized(isGameDataEntity = true)]
		protected ProductDefinition _product;

		public virtual int occupiedSlots
		{
			get { return _occupied; }
		}
		
		public int freeSlots
		{
			get { return slots - _occupied; }
		}

		/// <summary>
		/// Emptiness follows the stored product, not the occupied count.
		/// </summary>
		public bool isEmpty
		{
			get { return ReferenceEquals(_product, null); }
		}

		public event StorageEvent onPull;

		public event StorageEvent onPut;
		
		public event ReservationEvent onReserved;

		public event ReservationEvent onReservationReleased;

		public virtual bool CanTake(ProductDefinition definition, int amount)
		{
			return definition == _product && amount <= _occupied;
		}
		
		/// <summary>
		/// The product argument is ignored; everything is cleared.
		/// </summary>
		public virtual void Clear(ProductDefinition product = null)
		{
			_occupied = 0;
			_product = null;
		}

		/// <summary>
		/// The reservation flags are ignored here; a null definition counts whatever is stored.
		/// </summary>
		public virtual int Count(ProductDefinition definition = null, bool ignorePutReservations = true, bool ignorePullReservations = false)
		{
			if (ReferenceEquals(definition, null) || definition == _product)
				return _occupied;
			else
				return 0;
		}

		public virtual int Count(ProductDefinition definition = null)
		{
			return Count(definition, true, false);
		} 

		/// <summary>
		/// A matching product, a null definition or an empty storage all get every free slot; a
		/// different product gets 0.
		/// </summary>
		public int FreeSpace(ProductDefinition definition = null, bool ignorePutReservations = false, bool ignorePullReservations = true, IActor reserver = null)
		{
			if (ReferenceEquals(definition, null) || ProductIsCorrect(definition))
				return freeSlots;
			else
				return 0;
		}

		/// <summary>
		/// One value shared by all products; the product argument is ignored, as it is in
		/// SetMaxAccepted.
		/// </summary>
		public int GetMaxAccepted(ProductDefinition product)
		{
			return _maxAccepted;
		}

		public int GetSlots(ProductDefinition definition = null)
		{
			return slots;
		}

		/// <summary>
		/// Pulls at most what is stored: with 4 held and 6 asked, 4 come out and the product is
		/// cleared. The event is passed the requested amount.
		/// </summary>
		public int Pull(ProductDefinition definition, int amount, IActor puller = null)
		{
			if (definition == _product)
			{
				int pulled = Mathf.Min(amount, _occupied);
				_occupied -= pulled;

				if (_occupied == 0)
					_product = null;
				
				onPull?.Invoke(definition, amount, puller);
				return pulled;
			}
			else
			{
				Debug.LogError($"Trying to pull the wrong product {definition} from storage {this}");
				return 0;
			}
		}

		public virtual int Pull(StorageReservationHandle reservation)
		{
			return Pull(reservation.definition, reservation.amount, reservation.reserver);
		}

		/// <summary>
		/// Fills at most the free slots: with 10 slots, 7 occupied and 5 offered, 3 go in. The
		/// product is set even when nothing fits.
		/// </summary>
		public int Put(ProductDefinition definition, int amount, IActor putter = null)
		{
			if (!ProductIsCorrect(definition))
			{
				Debug.LogError($"Trying to put the wrong product {definition} from storage {this}");
				return 0;
			}
			else
			{
				int put = Mathf.Min(slots - _occupied, amount);
				_occupied += put;
				_product = definition;
				
				onPut?.Invoke(definition, amount, putter);
				return put;
			}
		}

		public virtual int Put(StorageReservationHandle reservation)
		{
			return Put(reservation.definition, reservation.amount, reservation.reserver);
		}

		public bool HasReservation(StorageReservationHandle storageReservation)
		{
			return false;
		}

		public virtual bool CanReserve(ProductDefinition product, int amount, StorageReservationType type, IActor reserver = null)
		{
			Debug.LogError("Using reservations with non-reservable storage");
			return false;
		}

		public virtual void ReleaseReservation(StorageReservationHandle reservation)
		{
			Debug.LogError("Using reservations with non-reservable storage");
		}

		public virtual void ReleaseReservations(StorageReservationType type)
		{
			Debug.LogError("Using reservations with non-reservable storage");
		}

		public virtual bool Reserve(ProductDefinition product, int amount, StorageReservationType type, IActor actor, out StorageReservationHandle reservation)
		{
			Debug.LogError("Using reservations with non-reservable storage");
			reservation = StorageReservationHandle.EMPTY;
			
			return false;
		}

		public void SetMaxAccepted(ProductDefinition product, int value)
		{
			_maxAccepted = value;
		}

		public void ResetMaxAccepted()
		{
			_maxAccepted = 0;
		}

		/// <summary>
		/// Appends to the caller's list and returns it, so results can build up across several
		/// storages.
		/// </summary>
		public List<ProductDefinition> WriteAvailableProducts(List<ProductDefinition> lst)
		{
			if (!ReferenceEquals(_product, null))
				lst.Add(_product);
			
			return lst;
		}
		
		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		/// <summary>
		/// Yields nothing when empty and otherwise one Product holding the whole stock.
		/// </summary>
		public IEnumerator<Product> GetEnumerator()
		{
			if (ReferenceEquals(_product, null))
				yield break;
			
			yield return Product.Create(_product, _occupied);
		}
		
		protected void NotifyReserved(StorageReservationHandle storageReservation)
		{
			onReserved?.Invoke(storageReservation);
		}

		protected void NotifyReservationReleased(StorageReservationHandle storageReservation)
		{
			onReservationReleased?.Invoke(storageReservation);
		}

		/// <summary>
		/// True when nothing is stored, so any product is accepted into an empty storage.
		/// </summary>
		protected bool ProductIsCorrect(ProductDefinition definition)
		{
			return ReferenceEquals(_product, null) || definition == _product; 
		}
	}
}
