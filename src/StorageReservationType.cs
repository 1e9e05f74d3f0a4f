namespace ProjectAutomata
{
	/// <summary>
	/// The value indexes the per-type reservation arrays: PULL is 0, PUT is 1.
	/// </summary>
	public enum StorageReservationType
	{
		PULL = 0,
		PUT = 1
	}
}
