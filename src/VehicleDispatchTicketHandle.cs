using System;
using System.Runtime.CompilerServices;

namespace ProjectAutomata
{
	/// <summary>
	/// A handle aka struct that holds the handle ID to the ticket for savegame references.
	/// Those are also used to have a reference to a ticket.
	/// Those can be checked for the validity, because the ticket could not be initialized yet.
	/// All operations on the tickets are wrapped here for optimization.
	/// </summary>
	[SavegameSpecialSerialized]
	public struct VehicleDispatchTicketHandle : IEquatable<VehicleDispatchTicketHandle>
	{
		/// <summary>
		/// The invalid handle.
		/// </summary>
		public static VehicleDispatchTicketHandle INVALID = new VehicleDispatchTicketHandle(SequentialPooledEntityManager<VehicleDispatchTicketHandle, VehicleDispatchTicket>.INVALID_ID);

		/// <summary>
		/// The unique identifier for those handles
		/// </summary>
		[SavegameSerialized]
		private ulong _id;

		/// <summary>
		/// The cached ticket.
		/// Could be a local cached value to reduce the calculation costs
		/// (convert the ID to handle, get the entity by the handle etc).
		///
		/// If something goes wrong (the ticket is not valid, or something else could happen),
		/// we should clean the cached version make sure that the ticket is not re-saved!
		/// </summary>
		private VehicleDispatchTicket _cache;

		#region Constructors

		/// <summary>
		/// Creates the new handle with the provided unique identifier.
		/// </summary>
		/// <param name="id"></param>
		public VehicleDispatchTicketHandle(ulong id)
		{
			_id = id;
			_cache = null;
		}

		/// <summary>
		/// Creates the new handle with the provided unique identifier.
		/// Properly assigns the cache as well
		/// </summary>
		/// <param name="id"></param>
		public VehicleDispatchTicketHandle(ulong id, VehicleDispatchTicket ticket)
		{
			_id = id;
			_cache = ticket;
		}

		#endregion

		#region Helpers

		/// <summary>
		/// Get the cacheable version of the ticket
		/// </summary>
		private VehicleDispatchTicket _ticket
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get
			{
				// The resolved ticket is cached only in this struct copy, so other copies of the
				// handle still resolve on their own; a null result is not cached and the lookup is
				// retried on the next access.
				return _cache ?? (_cache = ManagerBehaviour<AdvancedPooledEntityManager<VehicleDispatchTicketHandle, VehicleDispatchTicket>>.instance?.GetEntity(this));
			}
		}

		#endregion

		#region Handle automatics

		/// <summary>
		/// Returns the ID value for the handle
		/// </summary>
		public ulong id
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get => _id;
		}

		/// <summary>
		/// The current handle is valid if it has the internal index of the data
		/// </summary>
		public bool IsValidHandle
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get => ManagerBehaviour<AdvancedPooledEntityManager<VehicleDispatchTicketHandle, VehicleDispatchTicket>>.instance?.HasEntity(this) ?? false;
		}

		#endregion

		#region Get-Set-Get

		/// <summary>
		/// Gets or sets the state of the ticket
		/// </summary>
		public VehicleDispatchTicketState state
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get => _ticket.state;
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			set => _ticket.state = value;
		}

		/// <summary>
		/// Gets the dispatcher the ticket is assigned to
		/// </summary>
		public VehicleDispatcher dispatcher
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get => _ticket.dispatcher;
		}

		/// <summary>
		/// Gets the vehicles which currently carry the given job item.
		/// </summary>
		public System.Collections.Generic.List<Vehicle> dispatchedVehicles
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get => _ticket?.dispatchedVehicles;
		}

		/// <summary>
		/// Gets the job count in the queue for the given ticket object
		/// </summary>
		public int jobsQueued
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get => _ticket?.jobsQueued ?? 0;
		}

		/// <summary>
		/// Gets the item which contains the delivery state flag in its flags
		/// </summary>
		public bool hasDeliveries
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get => _ticket?.hasDeliveries ?? false;
		}

		/// <summary>
		/// An bubble aspect event definition to attach to the ticket deliveries complete event.
		/// </summary>
		public event Action<VehicleDispatchTicketHandle> deliveriesCompleted
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			add => _ticket.deliveriesCompleted += value;
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			remove => _ticket.deliveriesCompleted -= value;
		}

		#endregion

		#region Methods

		/// <summary>
		/// Cancels the ticket if it is valid
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void Cancel() => _ticket?.Cancel();

		/// <summary>
		/// Dequeues the job from the queue
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Job DequeueJob() => _ticket?.DequeueJob();

		/// <summary>
		/// De-registers the vehicle from the ticket
		/// </summary>
		/// <param name="vehicle">Vehicle to be de-registered</param>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool DeregisterVehicle(Vehicle vehicle) => _ticket?.DeregisterVehicle(vehicle) ?? false;

		/// <summary>
		/// Enqueues job from the queue
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void EnqueueJob(Job job) => _ticket?.EnqueueJob(job);

		/// <summary>
		/// Initializes the ticket instance to be used
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void InitializeTicket(VehicleDispatcher dispatcher) => _ticket?.InitializeTicket(dispatcher);

		/// <summary>
		/// Registers the vehicle to the ticket
		/// </summary>
		/// <param name="vehicle">Instance of the vehicle to be registered</param>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void RegisterVehicle(Vehicle vehicle) => _ticket?.RegisterVehicle(vehicle);

		#endregion

		#region Object overrides

		/// <inheritdoc/>
		public override int GetHashCode()
		{
			// The id is folded into the non-negative int range; ids that differ by a multiple of
			// int.MaxValue, for example 5 and 5 + 2147483647, share a hash code.
			return (int) (_id % int.MaxValue);
		}

		#region Equals

		/// <inheritdoc/>
		public bool Equals(VehicleDispatchTicketHandle other)
		{
			// Equality looks only at the id, never at the cached ticket, so a handle with and
			// without a cache compare equal.
			return other._id == _id;
		}

		/// <inheritdoc/>
		public override string ToString()
		{
			// The dispatcher is read only after the validity check, because reading it on an
			// unresolved handle would throw.
			return IsValidHandle ? $"TICKET: {_id}, {dispatcher.building}, jobs: {jobsQueued}, {state}" : $"TICKET: Invalid ID: {_id}";
		}

		#endregion

		#endregion
	}
}
