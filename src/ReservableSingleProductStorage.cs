/*
 * Adds pull and put reservations to the single-product storage by keeping a running total of
 * reserved amounts for each reservation type. Reserve checks capacity through CanReserve, raises
 * the matching total, takes a pooled handle and raises onReserved. ReleaseReservation lowers the
 * total and raises onReservationReleased. Pulling or putting through a handle moves the handle's
 * amount and then returns the handle to the pool. Counts and capacity checks take away the
 * reserved pull amount from what is on hand.
 */
using UnityEngine;
using AdvancedPooledEntityManager = ProjectAutomata.AdvancedPooledEntityManager<ProjectAutomata.StorageReservationHandle, ProjectAutomata.StorageReservation>;

namespace ProjectAutomata
{
	public class ReservableSingleProductStorage : SingleProductStorage
	{  
		/// <summary>
		/// Indexed by the reservation type cast to int: slot 0 is read as the pull total and slot 1
		/// as the put total.
		/// </summary>
		[SavegameSerialized]
		protected int[] _reserved = new int[2];

        protected int _reservedPut => _reserved[1];
        protected int _reservedPull => _reserved[0];

		/// <summary>
		/// Count(null) binds to the one-parameter overload, so this is on-hand minus reserved
		/// pulls: 6 occupied with 2 reserved for pulling gives 4.
		/// </summary>
		public override int occupiedSlots
		{
			get
			{
				return Count(null);
			}
		}

		/// <summary>
		/// Put reservations are added and pull reservations subtracted unless their flags say to
		/// ignore them; with 5 occupied, 3 put-reserved and 2 pull-reserved and neither ignored,
		/// the result is 6.
		/// </summary>
		public override int Count(ProductDefinition definition = null, bool ignorePutReservations = true, bool ignorePullReservations = false)
		{
			if (ReferenceEquals(definition, null) || definition == _product)
			{
				int count = _occupied;

				if (!ignorePutReservations)
					count += _reservedPut;  
				
				if (!ignorePullReservations)
					count -= _reservedPull;

                return count;
			}
			else
            {
				return 0;
            }
		}

        public override int Count(ProductDefinition definition = null)
        {
			if (ReferenceEquals(definition, null) || definition == _product)
				return _occupied-_reservedPull;
			else
				return 0;
		}

		/// <summary>
		/// Only stock not already reserved for pulling can be taken.
		/// </summary>
		public override bool CanTake(ProductDefinition definition, int amount)
		{
			return ProductIsCorrect(definition) && (_occupied-_reservedPull) >= amount;
		}

		/// <summary>
		/// Pulls the handle's full amount, then checks the amount actually pulled against it and
		/// gives the handle back to the pool.
		/// </summary>
		public override int Pull(StorageReservationHandle reservation)
		{
			int pulled = Pull(reservation.definition, reservation.amount, reservation.reserver);
			ConsumeReservation(reservation, pulled);
			return pulled;
		}

		public override int Put(StorageReservationHandle reservation)
		{
			int put = Put(reservation.definition, reservation.amount, reservation.reserver);
			ConsumeReservation(reservation, put);
			return put;
		}

		/// <summary>
		/// For PUT, the free room left after existing put reservations must cover the amount: with
		/// 10 slots, 4 occupied and 3 reserved, 3 fits and 4 does not. Any other type is refused.
		/// </summary>
		public override bool CanReserve(ProductDefinition product, int amount, StorageReservationType type, IActor reserver = null)
		{
			if (!ProductIsCorrect(product))
				return false;

			if (type == StorageReservationType.PULL)
				return (_occupied-_reservedPull) >= amount;
			else if (type == StorageReservationType.PUT)
				return !((slots-(_occupied+_reservedPut)) < amount);
			else
				return false;
		}

		/// <summary>
		/// Sets the whole total for that type to zero without releasing or notifying individual
		/// handles.
		/// </summary>
		public override void ReleaseReservations(StorageReservationType type)
		{
			_reserved[(int)type] = 0;
		}

		/// <summary>
		/// The total is raised before the handle is made, so a second Reserve already sees the
		/// reduced room.
		/// </summary>
		public override bool Reserve(ProductDefinition product, int amount, StorageReservationType type, IActor actor, out StorageReservationHandle reservation)
		{
			reservation = StorageReservationHandle.EMPTY;
			
			if (CanReserve(product, amount, type, actor))
			{
				_reserved[(int) type] += amount;
				reservation = AdvancedPooledEntityManager.instance.GetHandle();
				
				reservation.Initialize(amount, product, this, type, actor);
				NotifyReserved(reservation);
				
				return true;
			}

			return false;
		}

		/// <summary>
		/// A handle whose product does not match this storage is ignored without notification.
		/// Releasing more than is reserved logs an error and leaves the total at zero: 3 reserved
		/// with 5 released gives 0.
		/// </summary>
		public override void ReleaseReservation(StorageReservationHandle reservation)
		{
			if (ProductIsCorrect(reservation.definition))
			{
				int reserved = _reserved[(int) reservation.type];

				if (reservation.amount > reserved)
					Debug.LogError($"Releasing more than is reserved int {this}, reservation: {reservation}");
				
				_reserved[(int) reservation.type] = Mathf.Max(0, reserved - reservation.amount);
				NotifyReservationReleased(reservation);
			}
		}

		/// <summary>
		/// The reservation totals are zeroed before the base clear empties the stock.
		/// </summary>
		public override void Clear(ProductDefinition product = null)
		{
			_reserved[0] = 0;
			_reserved[1] = 0;
            
			base.Clear(product);
		}

		/// <summary>
		/// Invalid handles are skipped. A mismatch between the moved amount and the reserved amount
		/// is only logged, and the handle is still returned to the pool. The reservation totals are
		/// not changed here.
		/// </summary>
		protected void ConsumeReservation(StorageReservationHandle reservation, int actualAmount)
		{
			if (reservation.isValidHandle)
			{
                if (actualAmount != reservation.amount)
                    Debug.LogError($"Pulled / Put {actualAmount}, while reserved {reservation.amount} in {this}", this);

                AdvancedPooledEntityManager.instance.ReturnEntity(reservation);
			}
		}
	}
}
