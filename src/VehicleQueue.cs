using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace ProjectAutomata
{
	/// <summary>
	/// Behaviour of a vehicle stop used for dispatching vehicles.
	/// Manages the dispatch queue and the logic of dispatching and materializing vehicles.
	/// Needed when a building has to dispatch more than one vehicle at a time.
	///
	/// Savegame serialized version.
	/// Don't forget to check the attribute!
	/// </summary>
	[SavegameEntityComponent]
	public class VehicleQueue : BuildingBehaviour, IBuildingBuiltCallbackReceiver, IWorldReadyListener, ICustomUpdateble
	{
		/// <summary>
		/// Maximum amount of vehicles which can be here in the queue at the same time
		/// </summary>
		public int capacity = 8;

		/// <summary>
		/// Name of the network to be used with this queue
		/// </summary>
		public string networkName = "Road";

		/// <summary>
		/// Queue which holds the vehicles going back home.
		/// </summary>
		[SavegameSerialized]
		private VehicleQueueList _vehiclesGoingBackHome = new VehicleQueueList();

		/// <summary>
		/// Queue which contains the dispatch vehicles.
		/// Those are dequeued before the vehicles going back home.
		/// </summary>
		[SavegameSerialized]
		private VehicleQueueList _dispatchQueue = new VehicleQueueList();

		/// <summary>
		/// The list of pre-calculated lock infos for the leaving vehicle.
		/// So we don't need to calculate it each time when a vehicle is 'almost' dispatched.
		/// </summary>
		private List<LockInfo> _leavingPathLockInfo = new List<LockInfo>();

		/// <summary>
		/// A mask describing the in which quadrants are vehicles leaving in reference to the exit point
		/// </summary>
		private byte _exitQuadrants = 0;

		/// <summary>
		/// The vehicle which was dequeued last time from the queue
		/// </summary>
		[SavegameSerialized]
		private Vehicle _lastDequeuedVehicle;

		/// <summary>
		/// Random await to define call rate here
		/// </summary>
		public RandomAwait updateInterval;

		/// <summary>
		/// Vehicle queue icon to show
		/// </summary>
		[GameDataObjectProperty(typeof(VehicleQueueIcon))]
		public VehicleQueueIcon vehicleQueueIconPrefab;

		/// <summary>
		/// Vehicle queue icon instance
		/// </summary>
		private VehicleQueueIcon _vehicleQueueIcon;

		/// <summary>
		/// Lazy reference.
		/// The vehicles goes home, if the dispatcher is destroyed / null.
		/// 
		/// Should be removed when possible, not with new queue optimisation because we
		/// want to get rid of the logic.
		/// </summary>
		private LazyComponentRef<VehicleDispatcher> _vehicleDispatcher;

		/// <summary>
		/// Cached network manager of the network used with this queue
		/// </summary>
		private NetworkManager _networkManager = null;

		/// <summary>
		/// Lookup table from the exit direction
		/// to the 4-bit bitmask of the quadrants on the exit tile
		/// which are used by the leaving vehicles.
		/// The first four entries are for right-handed traffic,
		/// the last four entries are for left-handed traffic.
		/// </summary>
		private static byte[] _directionToQuadrants = {
			// Right-handed traffic
			0b0101,
			0b0011,
			0b1010,
			0b1100,

			// Left-handed traffic
			0b1010,
			0b1100,
			0b0101,
			0b0011,
		};
		#region Vehicle queue queing

		/// <summary>
		/// Adds the vehicle into the specified queue
		/// </summary>
		/// <param name="vehicle">Vehicle to be added</param>
		/// <param name="type">Type of the queue where to put the vehicle to</param>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void Queue(Vehicle vehicle, VehicleQueueType type)
		{
			// With traffic turned off in the difficulty settings, vehicles are never queued; this
			// matches the component disabling itself when the world becomes ready.
			if (!ManagerBehaviour<GameParametersManager>.instance.difficulty.traffic)
			{
				return;
			}

			if (IsValidVehicle(vehicle))
			{
				// A vehicle that is already in some queue, or that uses a different network
				// manager, is ignored, so one vehicle is never in two queues.
				AddToQueue(GetQueue(type), vehicle);
			}
		}

		/// <summary>
		/// Checks if the given vehicle is added to the queue
		/// </summary>
		/// <param name="vehicle">Vehhicle to be checked</param>
		/// <param name="type">Queue type to be checked</param>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool Contains(Vehicle vehicle, VehicleQueueType type)
		{
			return GetQueue(type).list.Contains(vehicle);
		}

		/// <summary>
		/// Checks if the given vehicle is added to the queue
		/// </summary>
		/// <param name="vehicle">Vehhicle to be checked</param>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool Contains(Vehicle vehicle)
		{
			return Contains(vehicle, VehicleQueueType.GOING_BACK_HOME) || Contains(vehicle, VehicleQueueType.DISPATCH);
		}

		/// <summary>
		/// Adds the vehicle into the queue
		/// </summary>
		/// <param name="queue">Queue to be added</param>
		/// <param name="vehicle">Vehicle to be added</param>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private void AddToQueue(VehicleQueueList queue, Vehicle vehicle)
		{
			// The vehicle is marked as queued and hidden before it is appended, so it is never in
			// the list while still active.
			OnVehicleEnqueued(vehicle, false);
			queue.list.AddLast(vehicle);
		}

		/// <summary>
		/// Removes the vehicle from the queue, if it is there
		/// </summary>
		/// <param name="vehicle"></param>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void RemoveFromQueue(Vehicle vehicle)
		{
			// The short-circuit means only one list is searched once the vehicle has been found in
			// the first, which relies on a vehicle never sitting in both lists.
			if(_vehiclesGoingBackHome.list.Remove(vehicle) || _dispatchQueue.list.Remove(vehicle))
			{
				vehicle.queue = null;
				
				// This clears the reference so the dispatch pacing check does not keep waiting on
				// a vehicle that has been taken out of the queue.
				if(_lastDequeuedVehicle == vehicle)
				{
					_lastDequeuedVehicle = null;
				}
			}
		}

		/// <summary>
		/// Checks if the queue is full.
		/// Returns true if full, otherwise - false.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool IsQueueFull()
		{
			// Both queues share one capacity; with the default of 8, five returning vehicles and
			// three waiting to be dispatched already fill it.
			return (_vehiclesGoingBackHome.list.Count + _dispatchQueue.list.Count) >= capacity;
		}

		#endregion

		#region Initialization

		/// <summary>
		/// Called when the building is being built.
		/// Initializes the path lock info for world ready callback. 
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void OnBuilt(Building building)
		{
			InitializeLockInfo();
		}

		/// <summary>
		/// Called when the world is ready.
		/// Initializes the network and the lock info.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void OnWorldBecameReady(bool isLoadedFromSavegame)
		{
			_networkManager = World.Networks.GetNetwork(networkName);

			enabled = ManagerBehaviour<GameParametersManager>.instance.difficulty.traffic;

			if (!enabled)
			{
				return;
			}

			if (isLoadedFromSavegame)
			{
				// A newly built building computes this in OnBuilt; after loading a save that
				// callback does not run, so the lock info is rebuilt here.
				InitializeLockInfo();
			}
		}

		/// <summary>
		/// Initializes the lock info by calculating the quadrants
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private void InitializeLockInfo()
		{
			var path = building.connectionManager.GetAdditionalPath(networkName, AdditionalPathType.LEAVING);
			// Path quadrants are written into the existing list; an empty result makes
			// WaitingLeavingPathLock fall back to the first tile of the next vehicle's path.
			ManagerBehaviour<TrafficManager>.instance.CalculatePathQuadrants(path, _leavingPathLockInfo);
		}

		#endregion

		#region Savegame

		/// <inheritdoc/>
		public void AfterSavegameLoad()
		{
			// Fire the enqueue event for the vehicles to inform that they are back in queue almost ("returning") 
			EnqueueCallbackAllVehicles(_vehiclesGoingBackHome.list);
			// After a load, the saved vehicles are marked as queued and hidden again, because
			// neither their queue reference nor their active state is restored from the lists.
			EnqueueCallbackAllVehicles(_dispatchQueue.list);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private void EnqueueCallbackAllVehicles(LinkedList<Vehicle> queue)
		{
			foreach (var vehicle in queue)
			{
				OnVehicleEnqueued(vehicle, true);
			}
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private VehicleQueueList GetQueue(VehicleQueueType queueType)
		{
			// Any type other than GOING_BACK_HOME selects the dispatch queue.
			return (queueType == VehicleQueueType.GOING_BACK_HOME) ? _vehiclesGoingBackHome : _dispatchQueue;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private bool IsValidVehicle(Vehicle vehicle)
		{
			// Unity's null test for a vehicle also rejects vehicles whose game object has been
			// destroyed; the reference comparison requires the same network manager instance, not
			// just an equal one.
			return vehicle && (!vehicle.queue && object.ReferenceEquals(_networkManager, vehicle.networkManager));
		}

		[SavegameSpecialSerialized]
		class VehicleQueueList : ISavegameSerializable
		{
			public LinkedList<Vehicle> list = new LinkedList<Vehicle>();

			public void Serialize(System.IO.BinaryWriter writer)
			{
				// The count is stored as a ushort, so at most 65535 entries per queue can be
				// written and read back.
				writer.Write((ushort)list.Count);

				foreach (var vehicle in list)
				{
					GuidMapper.instance.Write(writer, vehicle);
				}
			}

			public void Deserialize(System.IO.BinaryReader reader)
			{
				// The list is emptied first so that loading into a used object does not append to
				// old entries.
				list.Clear();

				var count = reader.ReadUInt16();
				for (var i = 0; i < count; i++)
				{
					// Entries that resolve to null are kept and are skipped later when the queue
					// is dequeued.
					list.AddLast(GuidMapper.instance.Read<Vehicle>(reader));
				}
			}
		}

		#endregion

		#region Behaviour

		/// <summary>
		/// Awake trigger point of the behaviour.
		/// Calculates exit point quadrants.
		/// </summary>
		void Awake()
		{
			building.onDemolish += OnDemolish;

			Direction connectionDirection = Direction.Invalid;

			// With one-way connections no exit direction is looked up, which leaves all four
			// quadrants locked.
			if(!building.connectionManager.oneWayConnections)
			{
				foreach(var connection in building.connectionManager.connections)
				{
					if(string.Equals(networkName, connection.network, StringComparison.OrdinalIgnoreCase) && (connection.connectionType & ConnectionFlags.OUTPUT) != 0)
					{
						connectionDirection = connection.GetConnectionDirection(Direction.Invalid);
						break;
					}
				}
			}

			if(connectionDirection == Direction.Invalid)
			{
				// Without a known exit direction all four quadrants are checked, the most cautious
				// choice.
				_exitQuadrants = 0b1111;
			}
			else
			{
				var isRightSide = ManagerBehaviour<GameParametersManager>.instance.world.lane == DriveLaneSide.RIGHT_HANDED;

				// Needs to be inverted if we are in the left-handed world
				var index = (int)connectionDirection + (isRightSide ? 0 : 4);

				// The direction's integer value indexes the table; for example, direction 1 in a
				// left-handed world reads entry 5.
				_exitQuadrants = _directionToQuadrants[index];
			}
		}

		/// <summary>
		/// Start is called before the first frame update.
		/// At this point networks are initialized.
		/// </summary>
		void Start()
		{
			if (vehicleQueueIconPrefab && building.buildingOwner == Player.localPlayer)
			{
				InitializeVehicleQueueIcon();
			}
		}

		/// <summary>
		/// Trigger point registers the custom update behaviour
		/// </summary>
		void OnEnable()
		{
			ManagerBehaviour<CustomUpdateManager>.instance.Register(this);
		}

		/// <summary>
		/// Called when the owner of the actor which is owned by the object.
		/// Initializes the vehicle queue icon only when needed. 
		/// </summary>
		/// <param name="obj"></param>
		/// <param name="oldOwner"></param>
		/// <param name="newOwner"></param>
		protected virtual void OnOwnerChanged(IActorOwned obj, IActor oldOwner, IActor newOwner)
		{
			if (!vehicleQueueIconPrefab)
			{
				return;
			}
			if (newOwner == Player.localPlayer)
			{
				InitializeVehicleQueueIcon();
			}
			else if (oldOwner == Player.localPlayer)
			{
				// Only the icon component is destroyed here and the reference is kept, so the
				// Unity null test in UpdateVehicleQueueIcon fails afterwards.
				Destroy(_vehicleQueueIcon);
			}
		}

		/// <summary>
		/// Initializes the vehicle queue icon shown near the building
		/// </summary>
		private void InitializeVehicleQueueIcon()
		{
			// Attach vehicle queue icon to the building
			_vehicleQueueIcon = Instantiate(vehicleQueueIconPrefab);
			_vehicleQueueIcon.Initialize(building.gameObject);

			UpdateVehicleQueueIcon();
		}

		/// <summary>
		/// Custom update which checks the queue itself and does the job of dequeuing vehicles.
		/// </summary>
		public void CustomUpdate()
		{
			// The queue is processed only at the random interval, not on every frame.
			if (!updateInterval.Tick(Time.deltaTime))
			{
				return;
			}

			// Let's always update the number UI regardless if we have to dequeue or not.
			UpdateVehicleQueueIcon();

			// If vehicle's still initializing, do not dispatch another vehicle since it might
			// hasn't traveled 2/3rd of the road yet.
			if (LastDequeuedVehicleStillInitializing())
			{
				return;
			}

			// Else, let's just remove the reference since it's no longer reachable.
			_lastDequeuedVehicle = null;

			// We can't dispatch further, because the location behind is locked.
			if (WaitingLeavingPathLock())
			{
				return;
			}
			// Ok, just try to dequeue now as no lock in this one.
			TryDequeue();
		}

		/// <summary>
		/// Destroy trigger. Unregister the events.
		/// </summary>
		void OnDestroy()
		{
			building.onDemolish -= OnDemolish;
		}

		#endregion

		#region Custom update

		/// <summary>
		/// Updates the icon with the count of vehicles in this queue and vehicles to be dispatched
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private void UpdateVehicleQueueIcon()
		{
			if (!_vehicleQueueIcon)
			{
				return;
			}

			var dispatcher = _vehicleDispatcher.Get(this);

			// Pending jobs of the dispatcher are included, so the icon shows vehicles that are
			// queued or still to be sent out.
			var vehicleCount = _vehiclesGoingBackHome.list.Count + _dispatchQueue.list.Count + dispatcher.pendingJobCount;
			_vehicleQueueIcon.SetVehicleCount(vehicleCount);
		}
		/// <summary>
		/// Checks if the last dequeued vehicle still initializes
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private bool LastDequeuedVehicleStillInitializing()
		{
			// Another vehicle waits while the last one is still setting up and has not yet started
			// to move.
			return _lastDequeuedVehicle && _lastDequeuedVehicle.mover.isInitializing && !_lastDequeuedVehicle.mover.isMoving;
		}

		/// <summary>
		/// Checks if the next vehicle to dequeue waits for leaving path's lock.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private bool WaitingLeavingPathLock()
		{
			int tile;
			LockInfo otherLock;

			if (_leavingPathLockInfo.Count > 0)
			{
				otherLock = _leavingPathLockInfo[0];
				tile = otherLock.tile;
			}
			else
			{
				// if there's no locking instance yet, the path is too short: just calculate it the old fashioned way
				var vehicle = GetNextVehicleToDequeue(out VehicleQueueType queueType);
				if (vehicle == null)
				{
					return false;
				}

				var job = vehicle.activeJob as LandTransportJob;
				if (job == null)
				{
					return false;
				}


				var path = (queueType == VehicleQueueType.GOING_BACK_HOME) ? job.destinationToOriginPath : job.originToDestinationPath;
				// The first tile of the path is the exit tile checked for a lock; return trips use
				// the path back to the origin.
				tile = path[0];
			}

			// this is the W side tile of land plot
			// this actually presents problem if there are multiple exits: the east side of a left hand road might be
			// neither a try nor a miss
			var lockInfo = new LockInfo
			{
				tile = tile,
				layer = 0,
				quadrants = _exitQuadrants
			};

			// If another vehicle holds any of the exit quadrants on that tile, dispatching waits.
			return ManagerBehaviour<TrafficManager>.instance.lockingManager.HasLock(lockInfo);
		}

		/// <summary>
		/// Tries to dequeue the vehicle from the queue.
		/// Returns false if no vehicle was dequeued or the dequeued vehicle was returned to its fleet.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private bool TryDequeue()
		{
			var vehicle = GetNextVehicleToDequeue(out VehicleQueueType queueType);

			if (vehicle != null)
			{
				// The first node is removed directly, because GetNextVehicleToDequeue has already
				// dropped destroyed vehicles ahead of it.
				GetQueue(queueType).list.RemoveFirst();
				OnVehicleDequeued(vehicle);

				// A vehicle that has switched to going home while waiting to be dispatched goes
				// back to its fleet instead of driving out, and does not hold up the next
				// dispatch.
				if (queueType == VehicleQueueType.DISPATCH && vehicle.IsGoingHome())
				{
					vehicle.fleet.ReturnVehicle(vehicle);
					_lastDequeuedVehicle = null;
					return false;
				}
			}

			return vehicle != null;
		}

		/// <summary>
		/// Gets the next vehicle to dequeue which is in the queue of the given queue
		/// </summary>
		/// <param name="queueType">Returns the type of the queue the vehicle was found at</param>
		/// <returns></returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private Vehicle GetNextVehicleToDequeue(out VehicleQueueType queueType)
		{
			Vehicle vehicle = null;
			queueType = VehicleQueueType.DISPATCH;

			// First try get to dishpatch queue
			vehicle = GetNextVehicleToDequeue(_dispatchQueue);

			// If empty, get from the vehicles going back home
			if (vehicle == null)
			{
				// Dispatching has priority; returning vehicles leave only when the dispatch queue
				// is empty.
				queueType = VehicleQueueType.GOING_BACK_HOME;
				vehicle = GetNextVehicleToDequeue(_vehiclesGoingBackHome);
			}

			return vehicle;
		}

		/// <summary>
		/// Gets the next vehicle to be dequeued, dequeing the vehicles along the way if needed (when the vehicle is destroyed)
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private Vehicle GetNextVehicleToDequeue(VehicleQueueList queue)
		{
			while (queue.list.Count > 0)
			{
				var vehicle = queue.list.First.Value;
				// Destroyed vehicles are dropped from the front so they cannot block the queue
				// forever.
				if (!vehicle)
				{
					// If a vehicle has been destroyed meanwhile, we should remove it's value for not blocking other vehicles.
					queue.list.RemoveFirst();
				}
				else
				{
					return vehicle;
				}
			}

			return null;
		}

		#endregion
		
		#region Events

		/// <summary>
		/// Called when a vehicle is enqueued
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private void OnVehicleEnqueued(Vehicle vehicle, bool isLoadedFromSavegame)
		{
			vehicle.queue = this;
			vehicle.gameObject.SetActive(false);
		}

		/// <summary>
		/// Called when a vehicle is dequeued
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private void OnVehicleDequeued(Vehicle vehicle)
		{
			vehicle.queue = null;
			vehicle.gameObject.SetActive(true);

			_lastDequeuedVehicle = vehicle;
		}

		/// <summary>
		/// On building demolish the vehicles going home are returned to fleet.
		/// </summary>
		/// <param name="building"></param>
		/// <param name="demolisher"></param>
		/// <param name="owner"></param>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private void OnDemolish(Building building, IActor demolisher, IActor owner)
		{
			// Only vehicles going home are returned on demolish; the dispatch queue is left as it
			// is.
			ClearQueue(_vehiclesGoingBackHome);
		}

		/// <summary>
		/// Clears the whole queue of the elements in it. 
		/// </summary>
		/// <param name="queue"></param>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private void ClearQueue(VehicleQueueList queue)
		{
			while (queue.list.Count > 0)
			{
				var vehicle = queue.list.Last.Value;
				queue.list.RemoveLast();

				// This is a plain C# null test, so a destroyed vehicle that is still referenced
				// passes and is handed to ReturnVehicle.
				if (vehicle == null)
				{
					continue;
				}

				vehicle.fleet.ReturnVehicle(vehicle);
			}
		}

		#endregion
	}
}
