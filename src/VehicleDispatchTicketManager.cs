namespace ProjectAutomata
{
	/// <summary>
	/// A manager for the pooled vehicle dispatch tickets.
	/// Creates the handles for the tickets and resets the tickets returned into the pool.
	///
	/// Savegame serialized version. DO NOT FORGET THE ATTRIBUTE!
	/// </summary>
	[SavegameManagerObject]
	public class VehicleDispatchTicketManager : SequentialPooledEntityManager<VehicleDispatchTicketHandle, VehicleDispatchTicket>
	{
		#region Handles

		/// <summary>
		/// Creates the new handle with the provided index instance
		/// </summary>
		protected override VehicleDispatchTicketHandle CreateHandle(VehicleDispatchTicket entity, ulong id) => new VehicleDispatchTicketHandle(id, entity);

		/// <summary>
		/// Gets the unique identifier of the entity
		/// </summary>
		protected override ulong GetEntityId(VehicleDispatchTicketHandle handle) => handle.id;

		#endregion

		#region Overrides

		/// <summary>
		/// Constructor of the objects in the pool
		/// </summary>
		protected override VehicleDispatchTicket PoolConstructor() => new VehicleDispatchTicket();

		/// <summary>
		/// Callback to be invoked when we release the resource into the pool
		/// </summary>
		protected override void PoolOnReturn(VehicleDispatchTicket entity) => entity.Clear();

		/// <summary>
		/// Post-method callback to be invoter after the savegame is loaded and everything is set.
		/// Iterates through all the tickets and calls for their callbacks.
		/// </summary>
		public override void AfterSavegameLoad()
		{
			// The base load runs first so that every entity is restored before any ticket's own
			// post-load step runs.
			base.AfterSavegameLoad();

			foreach (var entity in _entities)
			{
				// Each ticket gets its callback after all tickets are loaded, so a ticket can rely
				// on the others being present.
				entity.Value.AfterSavegameLoad();
			}
		}

		#endregion
	}
}
