namespace ProjectAutomata
{
	/// <summary>
	/// A vehicle waits in a queue either to be dispatched or to drive back home.
	/// </summary>
	public enum VehicleQueueType
	{
		DISPATCH,
		GOING_BACK_HOME
	}
}
