/*
 * Fails only when automatic warehouses are enabled in the game options, this building uses the
 * AUTO_WH logistics option, and its client has no warehouse in range.
 */
namespace ProjectAutomata
{
    /// <summary>
    /// Checks if at least one Warehouse is in range (AWH) for an AWH client.
    /// </summary>
	public class BuildingRequirementWarehouseInRange : BuildingRequirement
    {
        private IWarehouseClient _client;
        private BuildingLogistics _logistics;
        private bool _autoWhEnabled;

        protected override void Awake()
        {
            base.Awake();
           
            _client = GetComponent<IWarehouseClient>();
            _logistics = GetComponent<BuildingLogistics>();
            // The option is cached here and refreshed through the static GameOptionsApplied event;
            // OnDestroy unsubscribes so the event stops calling a destroyed component.
            _autoWhEnabled = GameOptions.autoWhEnabled;
            
            GameOptions.GameOptionsApplied += GameOptionsApplied;
        }

        private void OnDestroy()
        {
            GameOptions.GameOptionsApplied -= GameOptionsApplied;
        }

        private void GameOptionsApplied()
        {
            _autoWhEnabled = GameOptions.autoWhEnabled;
        }

        public override bool IsRequirementMet()
        {
            if (!_autoWhEnabled) return true;
            if ((_logistics.options & LogisticsUserOptions.AUTO_WH) == 0) return true;
            return _client.warehousesInRange.count > 0;
        }
    }
}
