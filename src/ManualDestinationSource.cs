/*
 * Building component that gives a manual destination route its vehicle fleet, payment handler and
 * vehicle queue from serialized references. When the building is created, it looks up the
 * transport network named by the fleet's vehicle prefab.
 */
using UnityEngine;

namespace ProjectAutomata;

[SavegameEntityComponent(SavegameHandling.EntityComponentOwnedByEntityOrSettlementPrefab, SavegameHandling.EntityComponentOwnedByEntityOrSettlementPrefab)]
public class ManualDestinationSource : BuildingBehaviour, IBuildingCreatedCallbackReceiver
{
	[SerializeField]
	private JITVehicleFleet _fleet;

	[SerializeField]
	private DefaultTransportRequestPaymentHandlerBehaviour _paymentHandler;

	[SerializeField]
	private VehicleQueue _vehicleQueue;

	public NetworkManager network { get; private set; }

	public JITVehicleFleet fleet => _fleet;

	public DefaultTransportRequestPaymentHandlerBehaviour paymentHandler => _paymentHandler;

	public VehicleQueue vehicleQueue => _vehicleQueue;

	public void OnCreated(Building building)
	{
		network = World.instance.networks.GetNetwork(_fleet.vehiclePrefab.networkName);
	}
}
