/*
 * Defines the version-125 savegame updater, which removes truck-depot buildings and resets
 * logistics, reservation and vehicle state held in the save data. UpdateSavegame first registers
 * per-type callbacks through AddUpdater. It then lets the base traversal walk managers, their
 * entities and those entities' components, calling the callback registered for each object's exact
 * type. The BuildingManager callback records the guids of the removed buildings' module and
 * destination-source components in _removedData. The warehouse-building and destination-slot
 * callbacks later consult that set to drop references to those components. Most other callbacks
 * replace collections or fields with empty values.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;

namespace ProjectAutomata
{
    [SavegameUpdater(version = 125)]
    public class SavegameUpdater125 : SavegameUpdater
    {
        /// <summary>
        /// Prefab names matched against saved buildings: truck depots are removed, and warehouses
        /// have their module lists pruned.
        /// </summary>
        private const string TRUCK_DEPOT_PREFAB_NAME = "TruckDepotLogistical";
        private const string WAREHOUSE_PREFAB_NAME = "WarehouseLogistical";

        /// <summary>
        /// Holds guids of components that belonged to removed truck depots; only the
        /// BuildingManager callback writes it, so lookups made before that manager's data is
        /// visited find it empty.
        /// </summary>
        private HashSet<Guid> _removedData = new HashSet<Guid>();

        public override void UpdateSavegame(Savegame savegame)
        {
            // Registration must happen before base.UpdateSavegame, since the base traversal only
            // finds callbacks already in the map.
            UpdateManagers();
            UpdateEntities();
            UpdateEntityComponents();

            base.UpdateSavegame(savegame);
        }

        #region Managers

        private void UpdateManagers()
        {
            AddUpdater(typeof(BuildingManager), UpdateBuildingManager);
            AddUpdater(typeof(LogisticTicketManager), SavegameUpdaterUtility.ClearPooledManager<LogisticTicketManager>);
            AddUpdater(typeof(StorageReservationManager), SavegameUpdaterUtility.ClearPooledManager<StorageReservationManager>);
            AddUpdater(typeof(TransportRequestManager), SavegameUpdaterUtility.ClearPooledManager<TransportRequestManager>);
            AddUpdater(typeof(VehicleDispatchTicketManager), SavegameUpdaterUtility.ClearPooledManager<VehicleDispatchTicketManager>);
            AddUpdater(typeof(VehicleManager), SavegameUpdaterUtility.ClearManager);
        }

        private void UpdateBuildingManager(ManagerSaveData data)
        {
            var removedBuildings = new List<EntitySaveData>();
            // RemoveBuildings receives the truck-depot name and fills removedBuildings with the
            // entries it reports, which the loop below reads.
            SavegameUpdaterUtility.RemoveBuildings(data, removedBuildings, new string[] { TRUCK_DEPOT_PREFAB_NAME });

            // Reset so guids from an earlier BuildingManager entry do not carry over; only the
            // latest entry's removed buildings count.
            _removedData.Clear();

            foreach (EntitySaveData building in removedBuildings)
            {
                // Per building, only the first component assignable to Module, and likewise to
                // ManualDestinationSource, is recorded, so subclasses match too.
                EntityComponentSaveData module =
                    building.components.FirstOrDefault(x => typeof(Module).IsAssignableFrom(x.objectType));
                if (module != null)
                    _removedData.Add(module.guid);

                EntityComponentSaveData moduleDestinationSource =
                    building.components.FirstOrDefault(x => typeof(ManualDestinationSource).IsAssignableFrom(x.objectType));
                if (moduleDestinationSource != null)
                    _removedData.Add(moduleDestinationSource.guid);
            }
        }

        #endregion

        #region Entities

        private void UpdateEntities()
        {
            AddUpdater(typeof(Building), UpdateBuilding);
            AddUpdater(typeof(LogisticRequest), UpdateLogisticRequest);
        }

        private void UpdateBuilding(EntitySaveData data)
        {
            // Buildings without a SavegamePrefabIdentifier constructor parameter, or whose name
            // differs from the warehouse name when case is ignored, are left unchanged.
            var nameData = data.constructorParams.OfType<SavegamePrefabIdentifier>().FirstOrDefault();
            if (nameData == null)
                return;

            if (string.Compare(nameData.name, WAREHOUSE_PREFAB_NAME, StringComparison.OrdinalIgnoreCase) != 0)
                return;

            // Matches MultiModuleOwner by exact type, unlike the assignability checks used when
            // collecting removed components.
            EntityComponentSaveData multiModule =
                data.components.FirstOrDefault(x => x.objectType == typeof(MultiModuleOwner));
            if (multiModule == null)
                return;

            var modules = SavegameUpdaterUtility.ReadField<MultiModuleOwner, List<Guid>>(multiModule, "modules");
            // Drops guids of removed modules, so a list [A, B, C] with B recorded becomes [A, C];
            // the list is then written back.
            modules.RemoveAll(x => _removedData.Contains(x));

            SavegameUpdaterUtility.SetField<MultiModuleOwner>(multiModule, "modules", modules);
        }

        private void UpdateLogisticRequest(EntitySaveData data)
        {
            // Replaces the saved ticket list with an empty one, discarding any tickets the request
            // held.
            SavegameUpdaterUtility.SetField<LogisticRequest>(data, "_tickets", new List<ObjectSaveData>());
        }
        #endregion

        #region Entity Components

        private void UpdateEntityComponents()
        {
            AddUpdater(typeof(BuildingTransportManager), UpdateBuildingTransportManager);
            AddUpdater(typeof(JITVehicleFleet), UpdateJITVehicleFleet);
            AddUpdater(typeof(TechTreeAgent), UpdateTechTreeAgent);
            AddUpdater(typeof(VehicleQueue), UpdateVehicleQueue);

            // These helpers register further callbacks rather than updating data directly.
            UpdateManualDestinationManager();
            UpdateProductStorage();
            UpdateVehicleDispatcher();
            UpdateRecipeUser();
        }

        private void UpdateBuildingTransportManager(EntityComponentSaveData data)
        {
            // Empties every pending-request, handled-request, ticket and destination-to-request
            // collection, so no saved transport bookkeeping survives.
            SavegameUpdaterUtility.SetField<BuildingTransportManager>(data, "_requestQueue", new List<ObjectSaveData>());
            SavegameUpdaterUtility.SetField<BuildingTransportManager>(data, "_requestsBeingHandled", new List<ObjectSaveData>());
            SavegameUpdaterUtility.SetField<BuildingTransportManager>(data, "_savegameDispatchTickets", new List<ObjectSaveData>());
            SavegameUpdaterUtility.SetField<BuildingTransportManager>(data, "_savegameTransportRequests", new List<ObjectSaveData>());
            SavegameUpdaterUtility.SetField<BuildingTransportManager>(data, "_savegameDestinationToRequest", new Dictionary<TransportRequestHandle, Guid>());
        }

        private void UpdateJITVehicleFleet(EntityComponentSaveData data)
        {
            SavegameUpdaterUtility.ClearSavegameCollection32<JITVehicleFleet>(data, "_vehicles");
        }

        private void UpdateTechTreeAgent(EntityComponentSaveData data)
        {
            // Removes the "Truck Depot" unlock, then clears research data through a second helper.
            SavegameUpdaterUtility.RemoveUnlock(data, "Truck Depot");
            SavegameUpdaterUtility.ClearResearchData(data);
        }

        private void UpdateVehicleQueue(EntityComponentSaveData data)
        {
            SavegameUpdaterUtility.ClearSavegameCollection16<VehicleQueue>(data, "_vehiclesGoingBackHome");
            SavegameUpdaterUtility.ClearSavegameCollection16<VehicleQueue>(data, "_dispatchQueue");
            // The last dequeued vehicle is nulled along with both queues, so no queue state
            // remains.
            SavegameUpdaterUtility.SetField<VehicleQueue>(data, "_lastDequeuedVehicle", null);
        }

        #region ManualDestinationManager

        private void UpdateManualDestinationManager()
        {
            AddUpdater(typeof(ManualDestinationManager), UpdateManualDestinationManager<ManualDestinationManager>);
            AddUpdater(typeof(WarehouseManualDestinationManager), UpdateManualDestinationManager<WarehouseManualDestinationManager>);
        }

        /// <summary>
        /// Shared by both destination manager types; T selects the type whose _savegameSlots field
        /// is read.
        /// </summary>
        private void UpdateManualDestinationManager<T>(EntityComponentSaveData data) where T : ManualDestinationManager
        {
            SavegameUpdaterUtility.SetField<ManualDestinationManager>(data, "_savegameRequestToSlot", new Dictionary<TransportRequestHandle, int>());

            var slots = SavegameUpdaterUtility.ReadField<T, List<ObjectSaveData>>(data, "_savegameSlots");

            foreach (ObjectSaveData slot in slots)
            {
                // Each slot loses its active requests, and a slot whose _source guid was recorded
                // in _removedData also has its source cleared.
                SavegameUpdaterUtility.SetField<ManualDestinationSlot>(slot, "activeRequests", new List<ObjectSaveData>());

                var source = SavegameUpdaterUtility.ReadField<ManualDestinationSlot, Guid>(slot, "_source");
                if (_removedData.Contains(source))
                    SavegameUpdaterUtility.SetField<ManualDestinationSlot>(slot, "_source", null);
            }
        }

        #endregion

        #region ProductStorage

        private void UpdateProductStorage()
        {
            AddUpdater(typeof(AdvancedSingleProductStorage), UpdateAdvancedSingleProductStorage);
            AddUpdater(typeof(ContractConsumeStorage), UpdateContractConsumeStorage);
            AddUpdater(typeof(ProductSpecificProductStorage), UpdateProductSpecificProductStorage);
            AddUpdater(typeof(ReservableSingleProductStorage), UpdateReservableSingleProductStorage);
        }

        private void UpdateAdvancedSingleProductStorage(EntityComponentSaveData data)
        {
            SavegameUpdaterUtility.ClearSavegameCollection32<AdvancedSingleProductStorage>(data, "_reservations");
        }

        public void UpdateContractConsumeStorage(EntityComponentSaveData data)
        {
            // These reservations sit inside a nested ObjectSaveData stored under the
            // _contractReservations field, so the inner _serializedReservations entry is replaced
            // with an empty list.
            FieldInfo contractReservationsField = SavegameUpdaterUtility.GetField<ContractConsumeStorage>("_contractReservations");
            FieldInfo reservationsField = SavegameUpdaterUtility.GetField<StorageReservationCache>("_serializedReservations");

            var cacheData = (ObjectSaveData)data.serializedFields[contractReservationsField];
            cacheData.serializedFields[reservationsField] = new List<ObjectSaveData>();
        }

        private void UpdateProductSpecificProductStorage(EntityComponentSaveData data)
        {
            SavegameUpdaterUtility.ClearSavegameCollection32<ProductSpecificProductStorage>(data, "_reservations");
        }

        public void UpdateReservableSingleProductStorage(EntityComponentSaveData data)
        {
            FieldInfo reservationsField = SavegameUpdaterUtility.GetField<ReservableSingleProductStorage>("_reserved");
            // The saved _reserved value is replaced by a new zero-filled int array of two
            // elements.
            data.serializedFields[reservationsField] = new int[2];
        }

        #endregion

        #region VehicleDispatcher

        private void UpdateVehicleDispatcher()
        {
            AddUpdater(typeof(LandTransportJobVehicleDispatcher), UpdateVehicleDispatcher<LandTransportJobVehicleDispatcher>);
            AddUpdater(typeof(AirTransportJobVehicleDispatcher), UpdateVehicleDispatcher<AirTransportJobVehicleDispatcher>);
        }

        private void UpdateVehicleDispatcher<T>(EntityComponentSaveData saveData) where T : VehicleDispatcher
        {
            // Shared by the land and air dispatchers; both lose their saved tickets and dispatch
            // queue.
            SavegameUpdaterUtility.SetField<T>(saveData, "_tickets", new List<ObjectSaveData>());
            SavegameUpdaterUtility.SetField<T>(saveData, "_dispatchQueue", new List<ObjectSaveData>());
        }

        #endregion

        #region RecipeUser

        /// <summary>
        /// Each subclass is registered separately because InvokeUpdater looks up the object's exact
        /// type, so registering RecipeUser alone would not reach Factory or Farm data.
        /// </summary>
        private void UpdateRecipeUser()
        {
            AddUpdater(typeof(DisconnectedGathererHub), UpdateRecipeUser<DisconnectedGathererHub>);
            AddUpdater(typeof(Factory), UpdateRecipeUser<Factory>);
            AddUpdater(typeof(Farm), UpdateRecipeUser<Farm>);
            AddUpdater(typeof(GathererHub), UpdateRecipeUser<GathererHub>);
            AddUpdater(typeof(RecipeUser), UpdateRecipeUser<RecipeUser>);
        }

        private void UpdateRecipeUser<T>(EntityComponentSaveData data) where T : RecipeUser
        {
            SavegameUpdaterUtility.SetField<T>(data, "openReservations", new List<ObjectSaveData>());
        }

        #endregion

        #endregion
    }
}
