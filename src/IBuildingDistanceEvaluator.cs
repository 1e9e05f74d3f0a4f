namespace ProjectAutomata
{
    /// <summary>
    /// Interface providing methods to calculate distance from a building.
    /// </summary>
    public interface IBuildingDistanceEvaluator
	{
		/// <summary>
		/// Takes a tile index and returns an integer distance.
		/// </summary>
		int GetDistanceTo(int tile);
	}
}
