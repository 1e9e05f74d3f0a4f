/*
 * Lists the five states a vehicle dispatch ticket can hold.
 */
namespace ProjectAutomata
{
	public enum VehicleDispatchTicketState
	{
		/// <summary>
		/// As the zero value, this is what an unassigned state reads.
		/// </summary>
		INVALID,
		NEW,
		DOING,
		DONE,
		CANCELED
	}
}
