namespace ProjectAutomata
{
	/// <summary>
	/// Checks if the gatherer has a path to the hub.
	/// </summary>
	public class HarvesterRequirementRoadConnection : BuildingRequirement
	{
		private Harvester _harvester;
		private bool _hasPath;

		protected override void Awake()
		{
			base.Awake();

			_harvester = GetComponent<Harvester>();
		}

		public override bool IsRequirementMet()
		{
			// Runs a path query on every check, with no cache; a harvester without a hub always
			// passes.
			return _harvester.hub == null || _harvester.transport.IsFindingPathOrItWasFoundAlready(_harvester.hub.logistics, ConnectivityNetworks.Road);
		}
	}
}
