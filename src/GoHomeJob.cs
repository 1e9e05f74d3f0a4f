/*
 * Job that sends a vehicle back to its fleet's building. It queues a pathfinding move toward the
 * tile of the network's first connection, using the parking side path and the home building. It
 * then drops all cargo into the fleet's storage if the fleet has one. With no vehicle, fleet or
 * connection, the job has no tasks.
 */
using System.Linq;
using UnityEngine;

namespace ProjectAutomata
{
	public class GoHomeJob : Job
	{
		public override void ReturnToPool()
		{
			
		}

		protected override void BuildTasks()
		{
			if (vehicle == null || vehicle.fleet == null)
			{
				Debug.Log($"Null vehicle or fleet in {typeof(GoHomeJob)} init!");
				return;
			}
			var connectionManager = vehicle.fleet.connectionManager;
			var connection = connectionManager?.FindConnectionsForNetwork(vehicle.networkName).FirstOrDefault();
			if (connection == null)
			{
				return;
			}
			var connectionTileId = connection.GetConnectionTile(-1);
			var path = connectionManager.GetAdditionalPath(vehicle.networkName, AdditionalPathType.PARKING);
			var homeBuilding = vehicle.fleet.building;
			tasks.Add(new JITPathfinderMoveTask(connectionTileId, path, homeBuilding, true));
			var storage = vehicle.fleet.storage;
			if (storage != null)
			{
				tasks.Add(new DropoffAllTask(storage, true));
			}
		}

		public override bool IsGoingHome()
		{
			return true;
		}

		/// <summary>
		/// JITVehicleFleet treats a false result as an invalid loaded vehicle, so this job stays
		/// valid only while the vehicle still has a fleet.
		/// </summary>
		public override bool DestinationExists()
		{
			return vehicle.fleet != null;
		}
	}
}
