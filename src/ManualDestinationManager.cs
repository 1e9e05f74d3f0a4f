/*
 * Manages a building's list of slots, each sending one product to a chosen destination building,
 * either from this building or from a registered source building acting for it. Each call to
 * MakeTransportRequests asks the scheduler for the next slot, sizes a deliver-to request and
 * records the handle both in the slot and in _requestToSlot. That mapping is undone when a
 * transport manager reports the request handled, when validation rejects it, or when it is
 * cancelled. Slot events keep road paths registered on the right transport manager and cancel
 * stale requests. Savegames store the request map as slot indices, and AfterSavegameLoad rebuilds
 * it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using SVGImporter;
using UnityEngine;

namespace ProjectAutomata
{
	public class ManualDestinationManager : TransportManagerUser, ITransportRequestValidatorBehaviour, IManualProductProvider, ICopyableSettings, IBuildingCreatedCallbackReceiver, IWorldReadyListener, ILateWorldReadyListener
	{
		/// <summary>
		/// Number of slots kept in finite mode; the slotCount property ignores it while
		/// infiniteSlots is true.
		/// </summary>
		[SerializeField]
		internal int _slotCount = 3;

		/// <summary>
		/// Awake uses the road network when this is null or empty, otherwise looks the network up
		/// by this name.
		/// </summary>
		public string networkName;

		[SerializeField]
		private bool _infiniteSlots;

		public bool canWaitTillVehicleFull;

		[SerializeField]
		private List<ManualDestinationSlot> _slots;

		/// <summary>
		/// Chooses which slot makes the next request in MakeTransportRequests.
		/// </summary>
		[SavegameSerialized]
		protected ManualDestinationScheduler _scheduler;

		private const string INVALID_REQUEST_TO_SLOT_MAPPING_ERROR = "Invalid Transport Request to Manual Destination Slot mapping.";

		/// <summary>
		/// Maps each outstanding request handle to the slot that made it. MakeTransportRequests
		/// adds entries and CleanUpRequest removes them; ValidateRequest throws for a handle
		/// missing here.
		/// </summary>
		private Dictionary<TransportRequestHandle, ManualDestinationSlot> _requestToSlot;

		/// <summary>
		/// Resolved lazily and may be absent, so MakeTransportRequests tests it before use.
		/// </summary>
		private LazyComponentRef<TransportPriorityResolver> _transportPriority;

		private NetworkManager _network;

		/// <summary>
		/// Filled only by OnSavegameSerialize and emptied again by AfterSavegameLoad.
		/// </summary>
		[SavegameSerialized]
		protected List<ManualDestinationSlot> _savegameSlots = new List<ManualDestinationSlot>();

		/// <summary>
		/// Stores slot indices rather than slot references; AfterSavegameLoad turns them back into
		/// slots through the restored list.
		/// </summary>
		[SavegameSerialized]
		protected Dictionary<TransportRequestHandle, int> _savegameRequestToSlot;

		/// <summary>
		/// Buildings registered through AddSource; a slot whose source is set sends from that
		/// building's transport instead of this one.
		/// </summary>
		private HashSet<ManualDestinationSource> _sources = new HashSet<ManualDestinationSource>();

		private TransportPriorityResolver transportPriority => _transportPriority.Get(this);

		/// <summary>
		/// Reports int.MaxValue in infinite mode, where the setter does nothing. In finite mode a
		/// change rebuilds the list: setting 3 to 1 makes UpdateSlots remove the slots at indices 2
		/// and 1.
		/// </summary>
		public int slotCount
		{
			get
			{
				return (!infiniteSlots) ? _slotCount : int.MaxValue;
			}
			set
			{
				if (infiniteSlots)
				{
					return;
				}
				if (_slotCount != value)
				{
					_slotCount = value;
					UpdateSlots();
				}
			}
		}

		/// <summary>
		/// True through either this component's own flag or the owner's setting, so it can change
		/// when the building changes owner.
		/// </summary>
		public bool infiniteSlots => _infiniteSlots || building.buildingOwner.infiniteManualDestinations;

		public List<ManualDestinationSlot> slots => _slots;

		public HashSet<ManualDestinationSource> sources => _sources;

		public virtual SVGAsset graphIcon => building.svgIcon;

		/// <summary>
		/// The base version adds no prefabs; it returns the given list, or a list from ListPool
		/// when none is given.
		/// </summary>
		public virtual List<ManualDestinationSource> GetSourcePrefabs(List<ManualDestinationSource> pre = null)
		{
			ListPool<ManualDestinationSource>.GetIfNull(ref pre);
			return pre;
		}

		/// <summary>
		/// Matches by prefab, so any registered source built from the same prefab counts.
		/// </summary>
		public bool HasSourceOfType(Building prefab)
		{
			foreach (ManualDestinationSource source in sources)
			{
				if ((UnityEngine.Object)source.building.prefab == (UnityEngine.Object)prefab)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// A slot sending from a source delivers to the destination's source of the same prefab
		/// (GetDestinationForSource). The source is therefore dropped when the destination has no
		/// manager or no such source.
		/// </summary>
		private void ValidateSource(ManualDestinationSlot slot)
		{
			if (slot.hasValidDestinationAndProduct && (bool)slot.source)
			{
				ManualDestinationManager destinationManager = slot.destination.building.manualDestinations;
				if (!slot.hasValidDestinationAndProduct || !destinationManager || !destinationManager.HasSourceOfType(slot.source.building.prefab))
				{
					slot.source = null;
				}
			}
		}

		/// <summary>
		/// In infinite mode, every slot without a destination is removed and one empty slot is
		/// inserted at index 0. In finite mode, the list is topped up and then trimmed: five slots
		/// with _slotCount 3 lose indices 4 and 3.
		/// </summary>
		public void UpdateSlots()
		{
			if (infiniteSlots)
			{
				// Walks backward so removals do not shift slots that have not been checked yet.
				for (int i = _slots.Count - 1; i >= 0; i--)
				{
					ManualDestinationSlot manualDestinationSlot = _slots[i];
					if (!manualDestinationSlot.destination)
					{
						RemoveSlot(i);
					}
				}
				InsertNewSlot();
			}
			else
			{
				UpdateSlotsNewOnly();
				for (int i = _slots.Count - 1; i >= _slotCount; i--)
				{
					RemoveSlot(i);
				}
			}
		}

		/// <summary>
		/// Only appends: with one slot and _slotCount 3, two empty slots are added at the end.
		/// </summary>
		public void UpdateSlotsNewOnly()
		{
			if (infiniteSlots)
			{
				return;
			}
			for (int i = _slots.Count; i < _slotCount; i++)
			{
				AddNewSlot();
			}
		}

		public void ClearSlot(int slotIndex)
		{
			ClearSlot(_slots[slotIndex]);
		}

		/// <summary>
		/// Re-selecting the default product after clearing gives the slot the first outgoing
		/// product again.
		/// </summary>
		public void ClearSlot(ManualDestinationSlot slot)
		{
			slot.Clear(true);
			SelectDefaultProductIfNeeded(slot);
		}

		public void ClearAllSlots()
		{
			for (int i = _slots.Count - 1; i >= 0; i--)
			{
				ManualDestinationSlot slot = _slots[i];
				ClearSlot(slot);
			}
		}

		/// <summary>
		/// Appends at the end, unlike InsertNewSlot, which infinite mode uses to keep the empty
		/// slot at the front.
		/// </summary>
		private ManualDestinationSlot AddNewSlot()
		{
			ManualDestinationSlot manualDestinationSlot = CreateEmptySlot();
			_slots.Add(manualDestinationSlot);
			return manualDestinationSlot;
		}

		private ManualDestinationSlot InsertNewSlot(int slotIndex = 0)
		{
			ManualDestinationSlot manualDestinationSlot = CreateEmptySlot();
			_slots.Insert(slotIndex, manualDestinationSlot);
			return manualDestinationSlot;
		}

		/// <summary>
		/// The default product is picked before the handlers are attached, so that assignment does
		/// not reach OnSlotProductChange. RemoveSlot detaches the same four handlers.
		/// </summary>
		private ManualDestinationSlot CreateEmptySlot()
		{
			ManualDestinationSlot manualDestinationSlot = new ManualDestinationSlot();
			manualDestinationSlot.destinationManager = this;
			SelectDefaultProductIfNeeded(manualDestinationSlot);
			manualDestinationSlot.sourceChanged += OnSlotSourceChanged;
			manualDestinationSlot.destinationChanged += OnSlotDestinationChanged;
			manualDestinationSlot.productChanged += OnSlotProductChange;
			manualDestinationSlot.destinationAcceptedProductsChanged += OnSlotDestinationAcceptedProductsChanged;
			manualDestinationSlot.waitTillVehicleFull = GameOptions.autoWaitTillFull;
			return manualDestinationSlot;
		}

		/// <summary>
		/// With no outgoing products the slot is cleared. Buildings that accept and provide
		/// everything keep whatever was chosen. Otherwise a missing product, or one no longer
		/// outgoing, is replaced with the first outgoing product.
		/// </summary>
		private void SelectDefaultProductIfNeeded(ManualDestinationSlot slot)
		{
			if (logistics.outgoing.Count == 0)
			{
				slot.Clear(true);
				return;
			}
			if (logistics.canAcceptAndProvideAll)
			{
				return;
			}
			if (!slot.product || !logistics.outgoing.Contains(slot.product))
			{
				slot.Clear(true);
				slot.product = logistics.outgoing[0];
			}
		}

		/// <summary>
		/// Detaches the slot's handlers and drops it from the list; its active requests are neither
		/// cancelled nor unmapped here.
		/// </summary>
		private void RemoveSlot(int slotIndex)
		{
			ManualDestinationSlot manualDestinationSlot = _slots[slotIndex];
			manualDestinationSlot.destinationAcceptedProductsChanged -= OnSlotDestinationAcceptedProductsChanged;
			manualDestinationSlot.productChanged -= OnSlotProductChange;
			manualDestinationSlot.destinationChanged -= OnSlotDestinationChanged;
			manualDestinationSlot.sourceChanged -= OnSlotSourceChanged;
			_slots.RemoveAt(slotIndex);
		}

		/// <summary>
		/// Looks the slot up by reference; a slot not in the list is ignored.
		/// </summary>
		private void RemoveSlot(ManualDestinationSlot slot)
		{
			int index = _slots.IndexOf(slot);
			if (index >= 0)
			{
				RemoveSlot(index);
			}
		}

		/// <summary>
		/// The slot already holds its new destination when this runs. Requests on the slot's
		/// transport are cancelled and its error is dropped. The path to the old destination is
		/// removed only if no slot still targets it; the source is then revalidated and a path is
		/// added for the new destination.
		/// </summary>
		private void OnSlotDestinationChanged(ManualDestinationSlot slot, BuildingLogistics destinationBefore)
		{
			CancelSlotRequests(slot, GetTransportForSlot(slot));
			if (TransportError.IsError(slot.validationError))
			{
				errors.Remove(slot.validationError);
				slot.validationError = TransportError.NONE;
			}
			if ((bool)destinationBefore && !HasSlot(null, destinationBefore))
			{
				GetTransportForSlot(slot).RemovePath(destinationBefore, GetNetworkForSlot(slot));
			}
			ValidateSource(slot);
			if (slot.hasValidDestinationAndProduct)
			{
				GetTransportForSlot(slot).AddPath(GetDestinationForSlot(slot), GetNetworkForSlot(slot));
			}
			// In infinite mode, clearing a destination removes its slot. Giving the empty front
			// slot a destination inserts a new empty slot, so one blank slot stays available.
			if (infiniteSlots)
			{
				if ((bool)destinationBefore && !slot.destination)
				{
					RemoveSlot(slot);
				}
				else if (!destinationBefore && (bool)slot.destination)
				{
					slot.waitTillVehicleFull = GameOptions.autoWaitTillFull;
					InsertNewSlot();
				}
			}
		}

		/// <summary>
		/// If the destination no longer accepts the new product from the origin's owner, the
		/// destination is cleared, which in turn runs OnSlotDestinationChanged.
		/// </summary>
		private void OnSlotProductChange(ManualDestinationSlot slot, ProductDefinition productBefore)
		{
			if (!slot.destination)
			{
				return;
			}
			if (!slot.destination.Accepts(slot.origin.owner, slot.product))
			{
				slot.destination = null;
			}
		}

		/// <summary>
		/// Fires when the destination's accepted products change; the slot is cleared with
		/// Clear(false) once the destination stops accepting its product.
		/// </summary>
		private void OnSlotDestinationAcceptedProductsChanged(ManualDestinationSlot slot)
		{
			if (!slot.destination.Accepts(slot.origin.owner, slot.product))
			{
				slot.Clear(false);
			}
		}

		/// <summary>
		/// The slot already holds the new source, so the old transport, network and effective
		/// destination are rebuilt from oldSource. A null oldSource means this building's own
		/// transport and network. Requests are cancelled on the old transport, not the new one.
		/// </summary>
		private void OnSlotSourceChanged(ManualDestinationSlot slot, ManualDestinationSource oldSource)
		{
			BuildingTransportManager oldTransport = (!oldSource) ? transport : oldSource.transport;
			NetworkManager oldNetwork = (!oldSource) ? _network : oldSource.network;
			BuildingLogistics oldDestination = GetDestinationForSource(oldSource, slot.destination);
			CancelSlotRequests(slot, oldTransport);
			if (TransportError.IsError(slot.validationError))
			{
				errors.Remove(slot.validationError);
				slot.validationError = TransportError.NONE;
			}
			if ((bool)slot.destination)
			{
				if ((bool)oldDestination && !HasSlot(null, oldDestination))
				{
					oldTransport.RemovePath(oldDestination, oldNetwork);
				}
				BuildingLogistics destinationForSlot = GetDestinationForSlot(slot);
				if ((bool)destinationForSlot)
				{
					NetworkManager networkForSlot = GetNetworkForSlot(slot);
					GetTransportForSlot(slot).AddPath(destinationForSlot, networkForSlot);
				}
			}
		}

		/// <summary>
		/// No manual requests are made while the AUTO_WH option is set; LogisticsOptionsChanged
		/// also disables the component then.
		/// </summary>
		protected override bool CanMakeTransportRequests()
		{
			return base.CanMakeTransportRequests() && (logistics.options & LogisticsUserOptions.AUTO_WH) == 0;
		}

		/// <summary>
		/// Makes at most one request per call. It skips when the scheduler has no slot, when the
		/// product is blocked for manual transport, or when the sized amount is zero and the handle
		/// comes back invalid.
		/// </summary>
		protected override void MakeTransportRequests()
		{
			ManualDestinationSlot slot;
			if (!_scheduler.TryGetNextSlot(out slot))
			{
				return;
			}
			if ((bool)transportPriority && transportPriority.IsTransportBlocked(slot.product, TransportPriorityResolver.TransportType.MANUAL))
			{
				return;
			}
			TransportRequestHandle transportRequestHandle = MakeRequestForSlot(slot);
			if (!transportRequestHandle.IsValidHandle)
			{
				return;
			}
			// The handle is recorded in both places so that CleanUpRequest can undo both together.
			slot.activeRequests.Add(transportRequestHandle);
			_requestToSlot[transportRequestHandle] = slot;
		}

		public bool ValidateRequest(TransportRequestHandle request)
		{
			if (!_requestToSlot.TryGetValue(request, out ManualDestinationSlot value))
			{
				throw new InvalidOperationException("Invalid Transport Request to Manual Destination Slot mapping.");
			}
			return ValidateRequestForSlot(request, value);
		}

		/// <summary>
		/// The slot's previous error is removed first, so the error list holds at most one entry
		/// per slot. A rejected request is always unmapped, but an error is recorded only when
		/// CommonValidation reports one.
		/// </summary>
		protected virtual bool ValidateRequestForSlot(TransportRequestHandle request, ManualDestinationSlot slot)
		{
			if (slot.hasError)
			{
				if (!errors.Remove(slot.validationError))
				{
					UnityEngine.Debug.LogError($"Error not found for slot {slots.IndexOf(slot)}");
				}
				slot.validationError = TransportError.NONE;
			}
			BuildingTransportManager transportForSlot = GetTransportForSlot(slot);
			// When a source sends for this slot, the source must reach this building by road. The
			// destination's transport must also reach its module owner by road.
			if ((UnityEngine.Object)transportForSlot != (UnityEngine.Object)transport)
			{
				ConnectivityNetwork road = ConnectivityNetworks.Road;
				if (!transportForSlot.HasPath(logistics, road))
				{
					CleanUpRequest(request, slot);
					return false;
				}
				ModuleOwner moduleOwner = request.destination.building.module.moduleOwner;
				if (!request.destination.transport.HasPath(moduleOwner.logistics, road))
				{
					CleanUpRequest(request, slot);
					return false;
				}
			}
			VehicleQueue vehicleQueueForSlot = GetVehicleQueueForSlot(slot);
			TransportError error;
			if (!CommonValidation(request, slot, vehicleQueueForSlot, transportForSlot, out error) || !slot.DestinationAcceptsProduct())
			{
				if (TransportError.IsError(error))
				{
					errors.Add(error);
					slot.validationError = error;
				}
				CleanUpRequest(request, slot);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Cancels on the transport manager only if it still holds the request; the slot mapping is
		/// removed either way.
		/// </summary>
		public void CancelRequest(TransportRequestHandle request, ManualDestinationSlot slot, BuildingTransportManager transportManager)
		{
			if (transportManager.HasRequest(request))
			{
				transportManager.CancelRequest(request);
			}
			CleanUpRequest(request, slot);
		}

		/// <summary>
		/// Walks backward because CancelRequest removes each handle from activeRequests.
		/// </summary>
		public void CancelSlotRequests(ManualDestinationSlot slot, BuildingTransportManager transportManager)
		{
			for (int i = slot.activeRequests.Count - 1; i >= 0; i--)
			{
				CancelRequest(slot.activeRequests[i], slot, transportManager);
			}
		}

		/// <summary>
		/// Without a source, or when the destination is of the source's own prefab, the destination
		/// is returned unchanged. Otherwise, when source prefab P sends to a building with a P
		/// source, that source's logistics is returned; with none, the result is null.
		/// </summary>
		public BuildingLogistics GetDestinationForSource(ManualDestinationSource source, BuildingLogistics destination)
		{
			if (!source || !destination || (UnityEngine.Object)destination.building.prefab == (UnityEngine.Object)source.building.prefab)
			{
				return destination;
			}
			if ((bool)destination.building.manualDestinations)
			{
				foreach (ManualDestinationSource destinationSource in destination.building.manualDestinations.sources)
				{
					if ((UnityEngine.Object)destinationSource.building.prefab == (UnityEngine.Object)source.building.prefab)
					{
						return destinationSource.logistics;
					}
				}
			}
			return null;
		}

		public BuildingLogistics GetDestinationForSlot(ManualDestinationSlot slot)
		{
			return GetDestinationForSource(slot.source, slot.destination);
		}

		/// <summary>
		/// A set source supplies the slot's transport, network, vehicle queue and payment handler;
		/// otherwise this building's own are used.
		/// </summary>
		public BuildingTransportManager GetTransportForSlot(ManualDestinationSlot slot)
		{
			return (!slot.source) ? transport : slot.source.transport;
		}

		public NetworkManager GetNetworkForSlot(ManualDestinationSlot slot)
		{
			return (!slot.source) ? _network : slot.source.network;
		}

		private VehicleQueue GetVehicleQueueForSlot(ManualDestinationSlot slot)
		{
			return (!slot.source) ? vehicleQueue : slot.source.vehicleQueue;
		}

		private ITransportRequestPaymentHandlerBehaviour GetPaymentHandlerForSlot(ManualDestinationSlot slot)
		{
			return (!slot.source) ? paymentHandler : slot.source.paymentHandler;
		}

		/// <summary>
		/// Returns INVALID when the sized amount is zero or less. The request's origin is the
		/// chosen transport's logistics, which is a source when one is set.
		/// </summary>
		private TransportRequestHandle MakeRequestForSlot(ManualDestinationSlot slot)
		{
			int requestedAmount = GetRequestedAmount(slot);
			if (requestedAmount <= 0)
			{
				return TransportRequestHandle.INVALID;
			}
			BuildingTransportManager transportForSlot = GetTransportForSlot(slot);
			BuildingLogistics destinationForSlot = GetDestinationForSlot(slot);
			return transportForSlot.EnqueueRequest(TransportRequestType.DELIVER_TO, transportForSlot.logistics, destinationForSlot, GetNetworkForSlot(slot), slot.product, requestedAmount, this, GetPaymentHandlerForSlot(slot));
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private int GetRequestedAmount(ManualDestinationSlot slot)
		{
			BuildingTransportManager transportForSlot = GetTransportForSlot(slot);
			int vehicleCapacityForNetwork = transportForSlot.GetVehicleCapacityForNetwork(GetNetworkForSlot(slot), slot.product);
			int available = Mathf.Max(slot.origin.productStorage.Count(slot.product) - slot.minStoredAtSource, 0);
			IProductStorage storage = slot.destination.storage;
			int room = storage.FreeSpace(slot.product, false, true, building.GetOwner());
			int maxAccepted = storage.GetMaxAccepted(slot.product);
			if (maxAccepted > 0)
			{
				// Slots minus free space is the amount already held; the remainder under the cap
				// can be smaller than the free space.
				int roomUnderCap = Mathf.Max(maxAccepted - (storage.GetSlots(slot.product) - room), 0);
				room = Math.Min(room, roomUnderCap);
			}
			if (TryGetContractForSlot(slot, out Contract contractInProgress))
			{
				room = Mathf.Min(room, Mathf.Max(0, contractInProgress.amount - (contractInProgress.delivered + contractInProgress.reserved)));
				vehicleCapacityForNetwork = Mathf.Min(vehicleCapacityForNetwork, room);
			}
			// An event cap lowers room but not capacity, so with wait-till-full on it can hold the
			// request back.
			if (TryGetEventForSlot(slot, out DynamicWorldEvent worldEvent))
			{
				room = Mathf.Min(room, worldEvent.NeededProductAmount(slot.product));
			}
			int amount = Mathf.Min(vehicleCapacityForNetwork, available);
			amount = Mathf.Min(amount, room);
			if (slot.waitTillVehicleFull && amount < vehicleCapacityForNetwork)
			{
				return 0;
			}
			return amount;
		}

		/// <summary>
		/// Finds the first active, uncompleted event whose product objective covers the slot's
		/// product and whose target building is the slot's destination.
		/// </summary>
		private bool TryGetEventForSlot(ManualDestinationSlot slot, out DynamicWorldEvent worldEvent)
		{
			IWorldEventAgent worldEvents = building.buildingOwner.worldEvents;
			foreach (DynamicWorldEvent activeDynamicEvent in worldEvents.GetActiveDynamicEvents())
			{
				bool targetsProduct = false;
				if (!activeDynamicEvent.completed)
				{
					ProductTargetDynamicEventObjective objective = activeDynamicEvent.GetObjective<ProductTargetDynamicEventObjective>();
					if ((UnityEngine.Object)objective != (UnityEngine.Object)null)
					{
						ObjectiveProductTarget filter = null;
						targetsProduct = objective.FilterProduct(slot.product, out filter);
					}
				}
				if (!targetsProduct)
				{
					continue;
				}
				if ((UnityEngine.Object)activeDynamicEvent.targetBuilding?.logistics == (UnityEngine.Object)slot.destination)
				{
					worldEvent = activeDynamicEvent;
					return true;
				}
			}
			worldEvent = null;
			return false;
		}

		/// <summary>
		/// Returns false when the owner has no contracts agent; otherwise looks up a contract by
		/// product and destination owner.
		/// </summary>
		private bool TryGetContractForSlot(ManualDestinationSlot slot, out Contract contract)
		{
			contract = null;
			IContractsAgent iContractsAgent = building.buildingOwner.contracts;
			if (object.ReferenceEquals(iContractsAgent, null))
			{
				return false;
			}
			return iContractsAgent.TryGetContract(slot.product, slot.destination.owner, out contract);
		}

		/// <summary>
		/// Subscribing lets requests made by the source's transport be unmapped here once handled.
		/// </summary>
		public void AddSource(ManualDestinationSource source)
		{
			sources.Add(source);
			source.transport.requestHandled += OnRequestHandled;
			// A source sends only while it reaches this building by road (ValidateRequestForSlot): its path is looked for from now on.
			source.transport.AddPath(logistics, ConnectivityNetworks.Road);
		}

		/// <summary>
		/// Clearing each slot's source runs OnSlotSourceChanged, which moves that slot's path back
		/// to this building's transport. The handler is detached even if the source was not
		/// registered.
		/// </summary>
		public void RemoveSource(ManualDestinationSource source)
		{
			if (sources.Remove(source))
			{
				foreach (ManualDestinationSlot slot in slots)
				{
					if ((UnityEngine.Object)slot.source == (UnityEngine.Object)source)
					{
						slot.source = null;
					}
				}
			}
			source.transport.requestHandled -= OnRequestHandled;
		}

		/// <summary>
		/// Attaches OnRequestHandled to each source registered at that point.
		/// </summary>
		public virtual void OnWorldBecameReady(bool isLoadedFromSavegame)
		{
			foreach (ManualDestinationSource source in sources)
			{
				source.transport.requestHandled += OnRequestHandled;
			}
		}

		/// <summary>
		/// Runs only after a load: restored slots never went through OnSlotDestinationChanged, so
		/// their paths are registered here.
		/// </summary>
		public void OnLateWorldBecameReady(bool isLoadedFromSavegame)
		{
			if (!isLoadedFromSavegame)
			{
				return;
			}
			foreach (ManualDestinationSlot current in slots)
			{
				if (current.hasValidDestinationAndProduct)
				{
					GetTransportForSlot(current).AddPath(GetDestinationForSlot(current), GetNetworkForSlot(current));
				}
			}
		}

		/// <summary>
		/// The collections are created before any handler that uses them is attached; OnDestroy
		/// detaches the same handlers.
		/// </summary>
		protected override void Awake()
		{
			base.Awake();
			_slots = new List<ManualDestinationSlot>();
			_scheduler = new ManualDestinationScheduler(this);
			_requestToSlot = new Dictionary<TransportRequestHandle, ManualDestinationSlot>();
			_network = (string.IsNullOrEmpty(networkName) ? ConnectivityNetworks.Road : ManagerBehaviour<ConnectivityNetworkManager>.instance.GetNetwork(networkName));
			transport.requestHandled += OnRequestHandled;
			logistics.onOutgoingUpdated += OnOutgoingProductsUpdated;
			logistics.optionsChanging += LogisticsOptionsChanging;
			logistics.optionsChanged += LogisticsOptionsChanged;
			building.onOwnerChanged += OnOwnershipChanged;
			ManagerBehaviour<BuildingManager>.instance.OnBuildingDestroyed += OnBuildingDestroyed;
		}

		protected virtual void OnDestroy()
		{
			// The BuildingManager handler is detached only while a manager instance still exists.
			if ((bool)ManagerBehaviour<BuildingManager>.instance)
			{
				ManagerBehaviour<BuildingManager>.instance.OnBuildingDestroyed -= OnBuildingDestroyed;
			}
			logistics.optionsChanged -= LogisticsOptionsChanged;
			logistics.optionsChanging -= LogisticsOptionsChanging;
			logistics.onOutgoingUpdated -= OnOutgoingProductsUpdated;
			transport.requestHandled -= OnRequestHandled;
			building.onOwnerChanged -= OnOwnershipChanged;
			foreach (ManualDestinationSource source in sources)
			{
				source.transport.requestHandled -= OnRequestHandled;
			}
		}

		/// <summary>
		/// When the options passed in include AUTO_WH, each slot's path is removed before the
		/// change takes effect; LogisticsOptionsChanged re-adds the paths when AUTO_WH is cleared.
		/// </summary>
		private void LogisticsOptionsChanging(ILogisticsUser sender, LogisticsUserOptions options)
		{
			if ((options & LogisticsUserOptions.AUTO_WH) == 0)
			{
				return;
			}
			foreach (ManualDestinationSlot current in slots)
			{
				if (!current.destination)
				{
					continue;
				}
				BuildingLogistics destinationForSlot = GetDestinationForSlot(current);
				if ((bool)destinationForSlot)
				{
					GetTransportForSlot(current).RemovePath(destinationForSlot, GetNetworkForSlot(current));
				}
			}
		}

		private void LogisticsOptionsChanged(ILogisticsUser sender, LogisticsUserOptions options)
		{
			// Without AUTO_WH the paths are restored and the component is enabled. With AUTO_WH
			// the errors are cleared and the component is disabled.
			bool enabled = (options & LogisticsUserOptions.AUTO_WH) == 0;
			if (enabled)
			{
				foreach (ManualDestinationSlot slot in slots)
				{
					if (!slot.destination)
					{
						continue;
					}
					BuildingLogistics destinationForSlot = GetDestinationForSlot(slot);
					if ((bool)destinationForSlot)
					{
						GetTransportForSlot(slot).AddPath(destinationForSlot, GetNetworkForSlot(slot));
					}
				}
			}
			else
			{
				errors.Clear();
			}
			base.enabled = enabled;
		}

		/// <summary>
		/// Slots are cleared and rebuilt because the new owner may change infiniteSlots and what
		/// counts as accepted.
		/// </summary>
		private void OnOwnershipChanged(IActorOwned sender, IActor oldOwner, IActor newOwner)
		{
			errors.Clear();
			ClearAllSlots();
			UpdateSlots();
		}

		/// <summary>
		/// Shared by this building's transport and every source's transport; handles unknown here
		/// are ignored by CleanUpRequest.
		/// </summary>
		private void OnRequestHandled(BuildingTransportManager sender, TransportRequestHandle request, VehicleDispatchTicketState state)
		{
			CleanUpRequest(request, null);
		}

		/// <summary>
		/// With a null slot the slot is found through the map, and an unknown handle returns
		/// quietly. With a given slot the handle is expected in both the map and the slot, and a
		/// mismatch is logged.
		/// </summary>
		private void CleanUpRequest(TransportRequestHandle request, ManualDestinationSlot slot)
		{
			if (slot == null && !_requestToSlot.TryGetValue(request, out slot))
			{
				return;
			}
			if (!_requestToSlot.Remove(request))
			{
				UnityEngine.Debug.LogError("Invalid Transport Request to Manual Destination Slot mapping.");
			}
			else if (!slot.activeRequests.Remove(request))
			{
				UnityEngine.Debug.LogError("Attempted to remove unknown Transport Request from Manual Destination Slot.");
			}
		}

		/// <summary>
		/// Re-checks every slot's product whenever this building's outgoing products change.
		/// </summary>
		private void OnOutgoingProductsUpdated()
		{
			foreach (ManualDestinationSlot slot in _slots)
			{
				SelectDefaultProductIfNeeded(slot);
			}
		}

		/// <summary>
		/// Walks backward because clearing a destination in infinite mode removes the slot.
		/// Requests to the destroyed building are unmapped before the destination is cleared, so
		/// the destination handler finds none to cancel. A slot whose source sits in a destroyed
		/// module of its destination loses its source.
		/// </summary>
		private void OnBuildingDestroyed(Building building)
		{
			for (int i = _slots.Count - 1; i >= 0; i--)
			{
				ManualDestinationSlot manualDestinationSlot = _slots[i];
				if ((UnityEngine.Object)manualDestinationSlot.destination == (UnityEngine.Object)building.logistics)
				{
					for (int j = manualDestinationSlot.activeRequests.Count - 1; j >= 0; j--)
					{
						CleanUpRequest(manualDestinationSlot.activeRequests[j], manualDestinationSlot);
					}
					manualDestinationSlot.destination = null;
				}
				else if ((bool)manualDestinationSlot.source)
				{
					ManualDestinationSource destroyedSource = ((Component)building).GetComponent<ManualDestinationSource>();
					if ((bool)destroyedSource && (bool)destroyedSource.building.module.moduleOwner && (UnityEngine.Object)destroyedSource.building.module.moduleOwner.logistics == (UnityEngine.Object)manualDestinationSlot.destination)
					{
						manualDestinationSlot.source = null;
					}
				}
			}
		}

		/// <summary>
		/// Considers only unpaused slots with a valid destination for this product. Any destination
		/// accepting an unlimited amount, or holding less than its maximum, makes the result false;
		/// with no matching slots it is true.
		/// </summary>
		public bool AllConsumersSatisfied(ProductDefinition product)
		{
			foreach (ManualDestinationSlot current in slots)
			{
				if (!current.hasValidDestinationAndProduct || (UnityEngine.Object)current.product != (UnityEngine.Object)product || current.paused)
				{
					continue;
				}
				if (current.destinationAcceptsInfiniteAmount)
				{
					return false;
				}
				IProductStorage productStorage = current.destination.productStorage;
				if (productStorage.Count(product, false, false) < current.maxAcceptedAtDestination)
				{
					return false;
				}
			}
			return true;
		}

		public ManualDestinationSlot GetSlotWithoutDestination()
		{
			foreach (ManualDestinationSlot slot in slots)
			{
				if (!slot.destination)
				{
					return slot;
				}
			}
			return null;
		}

		/// <summary>
		/// Appends a slot in either mode when every slot already has a destination.
		/// </summary>
		public ManualDestinationSlot GetOrAddSlotWithoutDestination()
		{
			return GetSlotWithoutDestination() ?? AddNewSlot();
		}

		/// <summary>
		/// A null product matches any product; destinations are compared by reference, so a null
		/// destination finds empty slots.
		/// </summary>
		public bool HasSlot(ProductDefinition product, BuildingLogistics destination)
		{
			foreach (ManualDestinationSlot slot in slots)
			{
				if ((bool)product && !((UnityEngine.Object)slot.product == (UnityEngine.Object)product))
				{
					continue;
				}
				if ((UnityEngine.Object)slot.destination != (UnityEngine.Object)destination)
				{
					continue;
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Uses the slot's own transport, payment handler and network, and the effective
		/// destination from GetDestinationForSlot.
		/// </summary>
		public float GetPredictedVehicleDispatchCost(ManualDestinationSlot slot)
		{
			return GetPredictedVehicleDispatchCostCommon(GetTransportForSlot(slot), GetPaymentHandlerForSlot(slot), GetNetworkForSlot(slot), GetDestinationForSlot(slot));
		}

		/// <summary>
		/// The cast throws if other is not a ManualDestinationManager. Slots that would send the
		/// target building to itself are skipped in infinite mode and cleared in finite mode.
		/// Finite mode copies the count first, so the target has slots at the same indices.
		/// </summary>
		public void WriteMySettingsTo(object other)
		{
			ManualDestinationManager manualDestinationManager = (ManualDestinationManager)other;
			if (infiniteSlots)
			{
				for (int i = manualDestinationManager.slots.Count - 1; i >= 0; i--)
				{
					manualDestinationManager.RemoveSlot(i);
				}
				for (int i = 0; i < slots.Count; i++)
				{
					ManualDestinationSlot manualDestinationSlot = slots[i];
					if ((UnityEngine.Object)manualDestinationSlot.destination == (UnityEngine.Object)manualDestinationManager.logistics)
					{
						continue;
					}
					ManualDestinationSlot slot = manualDestinationManager.AddNewSlot();
					manualDestinationSlot.WriteMySettingsTo(slot);
				}
			}
			else
			{
				manualDestinationManager._slotCount = _slotCount;
				manualDestinationManager.UpdateSlots();
				for (int i = slots.Count - 1; i >= 0; i--)
				{
					ManualDestinationSlot manualDestinationSlot = slots[i];
					ManualDestinationSlot slot = manualDestinationManager.slots[i];
					if ((UnityEngine.Object)manualDestinationSlot.destination == (UnityEngine.Object)manualDestinationManager.logistics)
					{
						slot.Clear(true);
					}
					else
					{
						manualDestinationSlot.WriteMySettingsTo(slot);
					}
				}
			}
		}

		/// <summary>
		/// Builds the initial slot list once the building exists.
		/// </summary>
		public void OnCreated(Building building)
		{
			UpdateSlots();
		}

		public void OnSavegameSerialize()
		{
			_savegameSlots.Clear();
			foreach (ManualDestinationSlot slot in _slots)
			{
				_savegameSlots.Add(slot);
			}
			// Each handle is stored against its slot's index in _slots.
			_savegameRequestToSlot = _requestToSlot.ToDictionary((KeyValuePair<TransportRequestHandle, ManualDestinationSlot> kv) => kv.Key, (KeyValuePair<TransportRequestHandle, ManualDestinationSlot> kv) => _slots.IndexOf(kv.Value));
		}

		/// <summary>
		/// Saved slots are adopted directly rather than through CreateEmptySlot, so their product
		/// and wait setting are kept, and their handlers are attached here. The request map is
		/// rebuilt by index before infinite mode drops empty slots, so the indices still match the
		/// saved order.
		/// </summary>
		public virtual void AfterSavegameLoad()
		{
			for (int i = _slots.Count - 1; i >= 0; i--)
			{
				RemoveSlot(i);
			}
			foreach (ManualDestinationSlot current in _savegameSlots)
			{
				current.sourceChanged += OnSlotSourceChanged;
				current.destinationChanged += OnSlotDestinationChanged;
				current.productChanged += OnSlotProductChange;
				current.destinationAcceptedProductsChanged += OnSlotDestinationAcceptedProductsChanged;
				_slots.Add(current);
			}
			_savegameSlots.Clear();
			if (_savegameRequestToSlot != null)
			{
				foreach (KeyValuePair<TransportRequestHandle, int> kv in _savegameRequestToSlot)
				{
					_requestToSlot[kv.Key] = _slots[kv.Value];
				}
				_savegameRequestToSlot = null;
			}
			if (infiniteSlots)
			{
				for (int i = _slots.Count - 1; i >= 0; i--)
				{
					ManualDestinationSlot manualDestinationSlot = _slots[i];
					if (!manualDestinationSlot.destination)
					{
						RemoveSlot(i);
					}
				}
				InsertNewSlot();
			}
			foreach (ManualDestinationSlot slot in slots)
			{
				// A request is kept only if its handle is valid and its origin is this building or
				// a registered source. Otherwise it is dropped from the slot and, when the handle
				// is valid, from the map as well.
				for (int i = slot.activeRequests.Count - 1; i >= 0; i--)
				{
					TransportRequestHandle transportRequestHandle = slot.activeRequests[i];
					if (transportRequestHandle.IsValidHandle && IsRequestFromHere(transportRequestHandle))
					{
						continue;
					}
					UnityEngine.Debug.LogError($"Slot {i} of '{buildingName}' had null or invalid active request!");
					slot.activeRequests.RemoveAt(i);
					if (!transportRequestHandle.IsValidHandle)
					{
						continue;
					}
					UnityEngine.Debug.LogError($"Request had invalid state. Removed from request to slot dictionary: {_requestToSlot.Remove(transportRequestHandle)}.");
				}
			}
		}

		/// <summary>
		/// A request counts as this manager's if its origin is this building's logistics or any
		/// registered source's.
		/// </summary>
		private bool IsRequestFromHere(TransportRequestHandle handle)
		{
			foreach (ManualDestinationSource source in sources)
			{
				if ((UnityEngine.Object)source.logistics == (UnityEngine.Object)handle.origin)
				{
					return true;
				}
			}
			return (UnityEngine.Object)handle.origin == (UnityEngine.Object)logistics;
		}
	}
}
