/*
 * Steers vehicle pathfinding with traffic heat. It adds a cost that grows with the square of the
 * destination tile's clamped heat and refuses steps into tiles hotter than a threshold. Both apply
 * only while the heatmap is in use and its manager is initialised.
 */
namespace ProjectAutomata
{
  public class HeatmapModule : ConnectivityNetworkLayerModule
  {
    public int maxHeatPathfinderRootCost;
    public float heatmapValidationThreshold;
    public bool useHeatmap = true;

    /// <summary>
    /// If the manager is missing at initialisation, the heatmap stays off for good.
    /// </summary>
    public override void Initialize(bool isLoadedFromSavegame) => this.useHeatmap = this.useHeatmap && ManagerBehaviour<TrafficHeatmapManager>.instance != null;

    public override int OnVehiclePathfinderGetAdditionalCost(
      int from,
      int to,
      int approachedFrom,
      AStarOpenListNode node,
      int cost)
    {
      if (this.useHeatmap && ManagerBehaviour<TrafficHeatmapManager>.instance.initialized)
      {
        // Example: heat 0.5 and a root cost of 10 give 5, so 25 is added to the incoming cost.
        float f = ManagerBehaviour<TrafficHeatmapManager>.instance.GetHeatClamped(to) * (float) this.maxHeatPathfinderRootCost;
        return (int) ((double) f * (double) f) + cost;
      }
      return cost;
    }

    public override bool Validate(int from, int to) => !this.useHeatmap || !ManagerBehaviour<TrafficHeatmapManager>.instance.initialized || (double) ManagerBehaviour<TrafficHeatmapManager>.instance.GetHeatClamped(to) <= (double) this.heatmapValidationThreshold;
  }
}
