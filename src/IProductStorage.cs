/*
 * Slot-based product storage that can be enumerated as Products. Products go in and out either
 * directly by definition and amount or through a reservation: Reserve hands back a handle, which
 * the Put or Pull overload that takes a handle then consumes, or which is released. Events fire on
 * put, pull, reservation and release, and per-product caps limit what is accepted. Its attribute
 * marks it as a savegame entity component.
 */
using System.Collections.Generic;

namespace ProjectAutomata
{
	[SavegameEntityComponent]
	public interface IProductStorage : IEnumerable<Product>, System.Collections.IEnumerable
	{
		int occupiedSlots { get; }

		int freeSlots { get; }

		bool isEmpty { get; }

		event StorageEvent onPull;

		event StorageEvent onPut;

		event ReservationEvent onReserved;

		event ReservationEvent onReservationReleased;

		int GetSlots(ProductDefinition definition = null);

		bool CanTake(ProductDefinition definition, int amount);

		/// <summary>
		/// Put and Pull return an int amount; the optional acting actor defaults to null.
		/// </summary>
		int Put(ProductDefinition definition, int amount, IActor putter = null);

		int Put(StorageReservationHandle reservation);

		int Pull(ProductDefinition definition, int amount, IActor puller = null);

		int Pull(StorageReservationHandle reservation);

		/// <summary>
		/// By default FreeSpace counts put reservations and ignores pull reservations, the reverse
		/// of Count's defaults.
		/// </summary>
		int FreeSpace(ProductDefinition definition = null, bool ignorePutReservations = false, bool ignorePullReservations = true, IActor reserver = null);

		int Count(ProductDefinition definition = null, bool ignorePutReservations = true, bool ignorePullReservations = false);

		/// <summary>
		/// A call with only a product resolves to this overload, since the three-parameter form
		/// would need default values filled in.
		/// </summary>
		int Count(ProductDefinition definition = null);

		void Clear(ProductDefinition product = null);

		/// <summary>
		/// Returns whether the reservation was made and passes the handle out; CanReserve asks the
		/// same question without producing a handle.
		/// </summary>
		bool Reserve(ProductDefinition product, int amount, StorageReservationType type, IActor actor, out StorageReservationHandle reservation);

		bool CanReserve(ProductDefinition product, int amount, StorageReservationType type, IActor reserver = null);

		void ReleaseReservations(StorageReservationType type);

		void ReleaseReservation(StorageReservationHandle reservation);

		bool HasReservation(StorageReservationHandle storageReservation);

		/// <summary>
		/// Takes a list and returns a list, so a caller can supply the list to fill.
		/// </summary>
		List<ProductDefinition> WriteAvailableProducts(List<ProductDefinition> lst);

		/// <summary>
		/// Per-product acceptance caps, with ResetMaxAccepted clearing all of them.
		/// </summary>
		void SetMaxAccepted(ProductDefinition product, int value);

		int GetMaxAccepted(ProductDefinition product);

		void ResetMaxAccepted();
	}
}
