/*
 * Saved component that charges and quotes vehicle dispatch costs as floats: PayVehicleDispatch
 * pays for a request and vehicle, and the two GetVehicleDispatchCost overloads quote either for a
 * request or for an origin, distance and product amount.
 */
namespace ProjectAutomata
{
	[SavegameEntityComponent]
	public interface ITransportRequestPaymentHandlerBehaviour
	{
		float PayVehicleDispatch(TransportRequest request, Vehicle vehicle);

		float GetVehicleDispatchCost(TransportRequest request, Vehicle vehicle);

		float GetVehicleDispatchCost(BuildingLogistics origin, Vehicle vehicle, int distance, int productAmount);
	}
}
