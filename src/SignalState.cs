namespace ProjectAutomata
{
	/// <summary>
	/// What a signal block lets through: everything, nothing, or only traffic along (or against)
	/// its flow.
	/// </summary>
	public enum SignalState
	{
		ALL_PASS,
		NO_PASS,
		ONE_WAY,
		ONE_WAY_REVERSED
	}
}
