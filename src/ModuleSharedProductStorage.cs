/*
 * Forwards every storage operation of a module building to the storage of the building's module
 * owner, so the module and its owner share one product store. The owner's storage is looked up
 * once, in Initialize, which runs from both the world-ready and built callbacks. Until that lookup
 * succeeds, counts read as 0, boolean queries read as false, writes are skipped and reservations
 * fail with an empty handle. Event handlers are kept in local delegate fields so that handlers
 * attached before binding are moved onto the owner when it binds. OnDestroy detaches them again.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace ProjectAutomata
{
	[SavegameEntityComponent]
	public class ModuleSharedProductStorage : BuildingBehaviour, IProductStorage, IWorldReadyListener, IBuildingBuiltCallbackReceiver
	{
		/// <summary>
		/// Null until Initialize finds a module owner; every forwarding member checks it before
		/// use.
		/// </summary>
		private IProductStorage _ownerProductStorage;

		/// <summary>
		/// Runs at most once in effect: the null check makes later calls return early once the
		/// owner's storage is bound.
		/// </summary>
		void Initialize()
		{
			if (_ownerProductStorage != null)
				return;

			// With no module owner yet, the storage stays unbound and a later OnBuilt or
			// OnWorldBecameReady call retries.
			if (!building.module.moduleOwner) return;

			_ownerProductStorage = building.module.moduleOwner.storage;
			
			// Subscribes the handlers attached so far to the owner's events; handlers added later
			// are passed on to the owner by the event accessors.
			_ownerProductStorage.onPull += _onPull;
			_ownerProductStorage.onPut += _onPut;
			_ownerProductStorage.onReserved += _onReserved;
			_ownerProductStorage.onReservationReleased += _onReservationReleased;
		}
		
		/// <summary>
		/// Removes the locally tracked handlers from the owner's events so the owner no longer
		/// calls them after this component is destroyed.
		/// </summary>
		void OnDestroy()
		{
			if (_ownerProductStorage != null)
			{
				_ownerProductStorage.onPull -= _onPull;
				_ownerProductStorage.onPut -= _onPut;
				_ownerProductStorage.onReserved -= _onReserved;
				_ownerProductStorage.onReservationReleased -= _onReservationReleased;
			}
		}
		
		

		/// <summary>
		/// Both enumerators need the owner to be bound; while it is null the cast yields null and
		/// calling GetEnumerator on it throws.
		/// </summary>
		IEnumerator IEnumerable.GetEnumerator()
		{
			return ((IEnumerable<Product>) _ownerProductStorage).GetEnumerator();
		}

		public IEnumerator<Product> GetEnumerator()
		{
			return ((IEnumerable<Product>) _ownerProductStorage).GetEnumerator();
		}
		
		/// <summary>
		/// Unbound, both slot counts read as 0.
		/// </summary>
		public int occupiedSlots => _ownerProductStorage?.occupiedSlots ?? 0;
		public int freeSlots => _ownerProductStorage?.freeSlots ?? 0;
		/// <summary>
		/// Unbound, `== true` turns the null result into false, so an unbound storage reports
		/// itself as not empty.
		/// </summary>
		public bool isEmpty => _ownerProductStorage?.isEmpty == true;

		/// <summary>
		/// Called for both freshly built and loaded worlds; binding does not depend on
		/// isLoadedFromSavegame.
		/// </summary>
		public void OnWorldBecameReady(bool isLoadedFromSavegame)
		{
			Initialize();
		}

		public void OnBuilt(Building building)
		{
			Initialize();
		}

		/// <summary>
		/// Local copies of all subscribed handlers, kept whether or not the owner is bound, so
		/// Initialize and OnDestroy can attach and detach them as a group.
		/// </summary>
		private StorageEvent _onPull;
		private StorageEvent _onPut;
		private ReservationEvent _onReserved;
		private ReservationEvent _onReservationReleased;

		/// <summary>
		/// Each accessor updates the local field and, once bound, the owner's event as well, so
		/// handlers reach the owner whether they subscribe before or after binding.
		/// </summary>
		public event StorageEvent onPull
		{
			add { _onPull += value; if (_ownerProductStorage != null) _ownerProductStorage.onPull += value; }
			remove { _onPull -= value; if (_ownerProductStorage != null) _ownerProductStorage.onPull -= value; }
		}

		public event StorageEvent onPut
		{
			add { _onPut += value; if (_ownerProductStorage != null) _ownerProductStorage.onPut += value; }
			remove { _onPut -= value; if (_ownerProductStorage != null) _ownerProductStorage.onPut -= value; }
		}
		
		public event ReservationEvent onReserved
		{
			add { _onReserved += value; if (_ownerProductStorage != null) _ownerProductStorage.onReserved += value; }
			remove { _onReserved -= value; if (_ownerProductStorage != null) _ownerProductStorage.onReserved -= value; }
		}

		public event ReservationEvent onReservationReleased
		{
			add { _onReservationReleased += value; if (_ownerProductStorage != null) _ownerProductStorage.onReservationReleased += value; }
			remove { _onReservationReleased -= value; if (_ownerProductStorage != null) _ownerProductStorage.onReservationReleased -= value; }
		}

		public int GetSlots(ProductDefinition definition = null)
		{
			return _ownerProductStorage?.GetSlots(definition) ?? 0;
		}

		public bool CanTake(ProductDefinition definition, int amount)
		{
			return _ownerProductStorage?.CanTake(definition, amount) == true;
		}

		public int Put(ProductDefinition definition, int amount, IActor putter = null)
		{
			return _ownerProductStorage?.Put(definition, amount, putter) ?? 0;
		}

		public int Put(StorageReservationHandle reservation)
		{
			return _ownerProductStorage?.Put(reservation) ?? 0;
		}

		public int Pull(ProductDefinition definition, int amount, IActor puller = null)
		{
			return _ownerProductStorage?.Pull(definition, amount, puller) ?? 0;
		}

		public int Pull(StorageReservationHandle reservation)
		{
			return _ownerProductStorage?.Pull(reservation) ?? 0;
		}

		public int FreeSpace(ProductDefinition definition = null, bool ignorePutReservations = false, bool ignorePullReservations = true, IActor reserver = null)
		{
			return _ownerProductStorage?.FreeSpace(definition, ignorePutReservations, ignorePullReservations, reserver) ?? 0;
		}	

		public int Count(ProductDefinition definition = null, bool ignorePutReservations = true, bool ignorePullReservations = false)
		{
			return _ownerProductStorage?.Count(definition, ignorePutReservations, ignorePullReservations) ?? 0;
		}

		public int Count(ProductDefinition definition = null)
		{
			return _ownerProductStorage?.Count(definition) ?? 0;
		}

		public void Clear(ProductDefinition product = null)
		{
			_ownerProductStorage?.Clear(product);
		}

		/// <summary>
		/// The out parameter must be assigned on every path, so the unbound branch sets the empty
		/// handle.
		/// </summary>
		public bool Reserve(ProductDefinition product, int amount, StorageReservationType type, IActor actor, out StorageReservationHandle reservation)
		{
			if (_ownerProductStorage != null)
				return _ownerProductStorage.Reserve(product, amount, type, actor, out reservation);
			else
			{
				reservation = StorageReservationHandle.EMPTY;
				return false;
			}
		}

		public bool CanReserve(ProductDefinition product, int amount, StorageReservationType type, IActor reserver = null)
		{
			return _ownerProductStorage?.CanReserve(product, amount, type, reserver) == true;
		}

		public void ReleaseReservations(StorageReservationType type)
		{
			_ownerProductStorage?.ReleaseReservations(type);
		}

		public void ReleaseReservation(StorageReservationHandle reservation)
		{
			_ownerProductStorage?.ReleaseReservation(reservation);
		}

		public bool HasReservation(StorageReservationHandle storageReservation)
		{
			return _ownerProductStorage?.HasReservation(storageReservation) == true;
		}

		/// <summary>
		/// Unbound, this returns null rather than the list passed in.
		/// </summary>
		public List<ProductDefinition> WriteAvailableProducts(List<ProductDefinition> lst)
		{
			return _ownerProductStorage?.WriteAvailableProducts(lst);
		}

		public void SetMaxAccepted(ProductDefinition product, int value)
		{
			_ownerProductStorage?.SetMaxAccepted(product, value);
		}

		public int GetMaxAccepted(ProductDefinition product)
		{
			return _ownerProductStorage?.GetMaxAccepted(product) ?? 0;
		}

		public void ResetMaxAccepted()
		{
			_ownerProductStorage?.ResetMaxAccepted();
		}
	}
}
