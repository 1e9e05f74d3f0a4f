/*
 * Job that carries one unit of a product between an origin storage and a destination storage along
 * a stored tile path. Setup copies the path, builds a reversed copy, and reserves one PUT slot at
 * the destination. BuildTasks then queues pickup, move, dropoff and move. The first move follows
 * the path reversed, leaving the origin and parking at the destination, and the second follows it
 * as given, back to the origin. The job returns itself to its own pool.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ProjectAutomata
{
	public class HarvesterJob : Job
	{
		[SavegameSerialized]
		public IProductStorage destinationStorage;
		[SavegameSerialized]
		protected IProductStorage originStorage;
		[SavegameSerialized]
		protected ProductDefinition productDefinition;
		[SavegameSerialized]
		public StorageReservationHandle reservation;

		/// <summary>
		/// These task objects are created once per job instance and set up again each time
		/// BuildTasks runs.
		/// </summary>
		private PickupTask pickupTask = new PickupTask();
		private DropoffTask dropoffTask = new DropoffTask();
		private MovePathTask movePathTask1 = new MovePathTask();
		private MovePathTask movePathTask2 = new MovePathTask();

		[SavegameSerialized]
		protected List<int> path = new List<int>();
		[SavegameSerialized]
		protected List<int> reversedPath = new List<int>();

		public HarvesterJob(IProductStorage destinationStorage, IProductStorage originStorage, List<int> path, ProductDefinition productDefinition)
		{
			Setup(destinationStorage, originStorage, path, productDefinition);
		}

		public HarvesterJob()
		{

		}

		public void Setup(IProductStorage destinationStorage, IProductStorage originStorage, List<int> path, ProductDefinition productDefinition)
		{
			this.destinationStorage = destinationStorage;
			this.originStorage = originStorage;
			// Both lists are cleared first because a pooled instance keeps its old contents.
			this.path.Clear();
			this.reversedPath.Clear();
			foreach(var tile in path)
			{
				this.path.Add(tile);
			}
			// Example: the path [4, 7, 9] gives the reversedPath [9, 7, 4].
			for(var i = 0; i < this.path.Count; i++)
			{
				reversedPath.Add(this.path[this.path.Count - 1 - i]);
			}
			this.productDefinition = productDefinition;
			// On failure the error is only logged and setup ends; BuildTasks checks isValidHandle
			// before it subscribes to the reservation.
			if (!this.destinationStorage.Reserve(productDefinition, 1, StorageReservationType.PUT, null, out reservation))
			{
				Debug.LogError($"Failed reserving storage space for {productDefinition} ({1}x) on {this.destinationStorage} from {this.originStorage}");
				return;
			}
		}

		protected override void BuildTasks()
		{
			tooltipData.origin = ((MonoBehaviour)originStorage).gameObject;
			tooltipData.destination = ((MonoBehaviour)destinationStorage).gameObject;
			var connectionManagerOrigin = ((MonoBehaviour)originStorage).GetComponent<IConnectionManager>();
			var connectionManagerDestination = ((MonoBehaviour)destinationStorage).GetComponent<IConnectionManager>();
			// Each side path is nullable here, and a missing connection manager turns into the
			// default value through GetValueOrDefault below.
			var adOrigin = connectionManagerOrigin?.GetAdditionalPath(vehicle.networkName, AdditionalPathType.PARKING);
			var adeOrigin = connectionManagerOrigin?.GetAdditionalPath(vehicle.networkName, AdditionalPathType.LEAVING);
			var adDestination = connectionManagerDestination?.GetAdditionalPath(vehicle.networkName, AdditionalPathType.PARKING);
			var adeDestination = connectionManagerDestination?.GetAdditionalPath(vehicle.networkName, AdditionalPathType.LEAVING);			
			// Pickup runs with no reservation, while dropoff is given the destination reservation
			// made in Setup.
			pickupTask.Setup(originStorage, productDefinition, 1, StorageReservationHandle.EMPTY);
			dropoffTask.Setup(destinationStorage, productDefinition, 1, reservation);
			movePathTask1.Setup(ListPool<int>.ToPooledList(path.Reverse<int>()), adDestination.GetValueOrDefault(), adeOrigin.GetValueOrDefault());
			movePathTask2.Setup(path, adOrigin.GetValueOrDefault(), adeDestination.GetValueOrDefault());
			tasks.Add(pickupTask);
			tasks.Add(movePathTask1);
			tasks.Add(dropoffTask);
			tasks.Add(movePathTask2);
			if (reservation.isValidHandle)
			{
				reservation.onReleased += OnReleased;
			}
		}

		/// <summary>
		/// Unsubscribes only when the released reservation is this job's own.
		/// </summary>
		private void OnReleased(StorageReservationHandle res)
		{
			if (res.id == reservation.id)
			{
				res.onReleased -= OnReleased;
			}
		}

		public override void ReturnToPool()
		{
			JobPool<HarvesterJob>.Return(this);
		}
	}
}
