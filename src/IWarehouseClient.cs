/*
 * Building-side view of warehouse service: whether it may push, pull or use the product
 * distributor, a cycle count that can be infinite, the products and amounts still needed, and
 * nearby, closest, manually chosen and assigned warehouses. It also gives paths to and from its
 * warehouse and predicts dispatch cost toward a destination on a network. AcquireProduct takes a
 * warehouse, product and amount.
 */
using System.Collections.Generic;

namespace ProjectAutomata
{
	public interface IWarehouseClient
	{
		bool canUseProductDistributor { get; }

		bool canPush { get; }

		bool canPull { get; }

		/// <summary>
		/// Settable count; infiniteCycles is a separate read-only flag.
		/// </summary>
		int cycles { get; set; }

		bool infiniteCycles { get; }

		void AcquireProduct(Warehouse warehouse, ProductDefinition product, int amount);

		ReadOnlyList<Product> GetNeededProducts();

		int CountNeededAmount(Product product);

		bool hasAllNeededProducts { get; }

		Warehouse closestWarehouse { get; }

		Warehouse manualTarget { get; }

		bool autoWarehousePush { get; }

		Building building { get; }

		Warehouse warehouse { get; set; }

		BuildingTransportManager transport { get; }

		ReadOnlyList<Warehouse> warehousesInRange { get; }

		BuildingLogistics logistics { get; }

		/// <summary>
		/// Both path methods use the try form, returning whether a path was found and passing the
		/// tile list out.
		/// </summary>
		bool TryGetPathToWarehouse(out List<int> path);

		bool TryGetPathFromWarehouse(out List<int> path);

		float GetPredictedVehicleDispatchCost(NetworkManager network, BuildingLogistics destination);
	}
}
