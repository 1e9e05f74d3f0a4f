namespace ProjectAutomata
{
	/// <summary>
	/// DELIVER_TO carries from the origin to the destination, PICKUP_FROM from the destination back
	/// to the origin.
	/// </summary>
	public enum TransportOperation
	{
		DELIVER_TO,
		PICKUP_FROM
	}
}
