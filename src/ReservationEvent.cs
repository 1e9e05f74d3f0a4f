/*
 * Callback carrying a storage reservation handle, the type of IProductStorage's reservation
 * events.
 */
namespace ProjectAutomata
{
	public delegate void ReservationEvent(StorageReservationHandle reservation);
}
