/*
 * Shared pricing base for dispatch payment handlers, plus the named arguments a dispatch cost
 * formula is evaluated with. Subclasses supply the cost for a given origin, vehicle, distance and
 * product amount. The request overload forwards the request's origin and distance with a product
 * amount of 1.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public struct TransportRequestPaymentFormulaArguments : IFormulaArgumentsProvider
    {
        public int distance;
        public int productAmount;
        public float actor;
        public float difficulty;

        public TransportRequestPaymentFormulaArguments(int distance, int productAmount, float actor, float difficulty)
        {
            this.distance = distance;
            this.productAmount = productAmount;
            this.actor = actor;
            this.difficulty = difficulty;
        }

        public void GetFormulaArguments(System.Collections.Generic.IDictionary<string, double> arguments)
        {
            // These keys are the variable names the formula reads.
            arguments["distance"] = distance;
            arguments["productAmount"] = productAmount;
            arguments["actor"] = actor;
            arguments["difficulty"] = difficulty;
        }
    }

    public abstract class TransportRequestPaymentHandlerBehaviour : BuildingBehaviour, ITransportRequestPaymentHandlerBehaviour
    {
        public abstract float PayVehicleDispatch(TransportRequest request, Vehicle vehicle);

        public virtual float GetVehicleDispatchCost(TransportRequest request, Vehicle vehicle)
        {
            return GetVehicleDispatchCost(request.origin, vehicle, request.distance, 1);
        }

        public abstract float GetVehicleDispatchCost(BuildingLogistics origin, Vehicle vehicle, int distance, int productAmount);

        protected TransportRequestPaymentFormulaArguments GetDispatchCostFormulaArguments(BuildingLogistics origin, Vehicle vehicle, int distance, int productAmount)
        {
            // actor is the building owner's dispatch cost modifier for the vehicle's network in
            // the building's region.
            var actor = origin.building.buildingOwner.modifiers.GetVehicleDispatchCostModifier(vehicle.networkManager, origin.building.region);
            // difficulty is the game's current dispatch difficulty parameter.
            return new TransportRequestPaymentFormulaArguments(distance, productAmount, actor, ManagerBehaviour<GameParametersManager>.instance.difficulty.dispatch);
        }
    }
}
