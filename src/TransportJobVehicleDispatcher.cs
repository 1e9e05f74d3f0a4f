/*
 * Splits a dispatch ticket's amount into pooled transport jobs, one per vehicle load, with
 * subclasses choosing the concrete job type.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    public abstract class TransportJobVehicleDispatcher<T> : VehicleDispatcher where T : TransportJob<T>, new()
    {
        protected abstract T CreateTransportJob();

        protected override void SetupTicket(
            VehicleDispatchTicketHandle ticket, ProductDefinition product, int amount, BuildingLogistics target,
            List<int> originToDestinationPath, List<int> destinationToOriginPath,
            TransportOperation operation)
        {
            int vehicleCapacity = fleet.GetVehicleCapacity(product);
            // The float cast avoids integer division; for example 25 units at capacity 10 gives
            // CeilToInt(2.5) = 3 jobs loaded 10, 10 and 5.
            int totalVehicles = Mathf.CeilToInt((float)amount / vehicleCapacity);
            for (int i = 0; i < totalVehicles; i++)
            {
                int vehicleLoad = Mathf.Min(amount, vehicleCapacity);

                var job = CreateTransportJob();
                // Every job receives the same path lists and operation; only the load differs.
                job.Setup(logistics, target, product, vehicleLoad, originToDestinationPath, destinationToOriginPath, operation);
                ticket.EnqueueJob(job);

                amount -= vehicleLoad; // Deal the remaining goods
            }
        }
    }
}
