/*
 * Routes storage calls through the building's ContractsTarget whenever the reserving or delivering
 * actor holds a contract for the product, and falls back to normal product storage otherwise. For
 * contract products, free space is what the contract still needs, reservations are kept in a
 * separate saved cache and reported to the target, and deliveries are handed to the target instead
 * of being stored.
 */
using UnityEngine;

namespace ProjectAutomata
{
	[SavegameEntityComponent]
	public class ContractConsumeStorage : ProductSpecificProductStorage
	{
		private LazyComponentRef<ContractsTarget> _cTarget;

		[SavegameSerialized]
		private StorageReservationCache _contractReservations = new StorageReservationCache();

		private ContractsTarget _contractTarget => this._cTarget.Get(this);

		public override int FreeSpace(ProductDefinition product = null, bool ignorePutReservations = false, bool ignorePullReservations = true, IActor reserver = null)
		{
			if (this._contractTarget.TryGetContract(reserver, product, out var contract))
			{
				// Example: amount 10, delivered 4 and reserved 3 leave 3; any overshoot is clamped
				// to 0.
				return Mathf.Max(0, contract.amount - (contract.delivered + contract.reserved));
			}
			return base.FreeSpace(product, ignorePutReservations, ignorePullReservations, reserver);
		}

		public override bool Reserve(ProductDefinition product, int amount, StorageReservationType type, IActor reserver, out StorageReservationHandle reservation)
		{
			if (this._contractTarget.TryGetContract(reserver, product, out var _))
			{
				// The pooled handle is reported to the contract target and kept in
				// _contractReservations, so ReleaseReservation and HasReservation can find it.
				reservation = ManagerBehaviour<AdvancedPooledEntityManager<StorageReservationHandle, StorageReservation>>.instance.GetHandle();
				reservation.Initialize(amount, product, this, type, reserver);
				this._contractTarget.OnReserved(reservation);
				this._contractReservations.AddReservation(reservation);
				return true;
			}
			return base.Reserve(product, amount, type, reserver, out reservation);
		}

		public override void ReleaseReservation(StorageReservationHandle reservation)
		{
			// A reservation made for a contract leaves the contract's cache, also once the delivery
			// that it was made for has completed the contract; any other goes through the base storage.
			if (this._contractReservations.ContainsReservation(reservation))
			{
				this._contractReservations.RemoveReservation(reservation);
				this._contractTarget.OnReservationReleased(reservation);
			}
			else
			{
				base.ReleaseReservation(reservation);
			}
		}

		public override int Put(StorageReservationHandle reservation)
		{
			int result = this.Put(reservation.definition, reservation.amount, reservation.reserver);
			// After delivering, the handle goes back to the pool if it is still valid.
			if (reservation.isValidHandle)
			{
				ManagerBehaviour<AdvancedPooledEntityManager<StorageReservationHandle, StorageReservation>>.instance.ReturnEntity(reservation);
			}
			return result;
		}

		public override int Put(ProductDefinition definition, int amount, IActor putter = null)
		{
			if (this._contractTarget.TryGetContract(putter, definition, out var _))
			{
				this._contractTarget.OnPut(definition, amount, putter);
				// The full amount counts as accepted, and none of it enters base storage.
				return amount;
			}
			return base.Put(definition, amount, putter);
		}

		public override bool HasReservation(StorageReservationHandle storageReservation)
		{
			if (!base.HasReservation(storageReservation))
			{
				return this._contractReservations.ContainsReservation(storageReservation);
			}
			return true;
		}

		public override void AfterSavegameLoad()
		{
			// Base state loads first, then the contract reservation cache restores its own state.
			base.AfterSavegameLoad();
			this._contractReservations.AfterSavegameLoad();
		}
	}
}
