namespace ProjectAutomata
{
	/// <summary>
	/// The order in which manual routes (MAN), logistic networks (LN) and automatic warehouses
	/// (AWH) serve a building; the value is kept in the player's options.
	/// </summary>
	public enum TransportPriority
	{
		MAN_LN_AWH,
		MAN_AWH_LN,
		LN_MAN_AWH,
		LN_AWH_MAN,
		AWH_MAN_LN,
		AWH_LN_MAN
	}
}
