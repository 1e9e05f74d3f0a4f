namespace ProjectAutomata
{
	/// <summary>
	/// Event signature for products put into or pulled from a storage.
	/// </summary>
	public delegate void StorageEvent(ProductDefinition definition, int amount, IActor actor);
}
