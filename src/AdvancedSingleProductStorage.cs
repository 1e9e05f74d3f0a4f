namespace ProjectAutomata
{
	/// <summary>
	/// Single-product storage whose reservations are kept in a saved set.
	/// </summary>
	public class AdvancedSingleProductStorage : SingleProductStorage
	{
		[SavegameSerialized]
		private ReservationsSavegameHashset _reservations = new ReservationsSavegameHashset();
	}
}
