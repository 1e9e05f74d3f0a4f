/*
 * Migrates savegames to format 120, mostly by discarding in-flight logistics state rather than
 * converting it. UpdateSavegame first adds five new world-event managers directly to the savegame.
 * It then registers updaters per type for managers, entities and entity components, and calls the
 * base update last. Most updaters reset tickets, queues, requests and reservations to empty lists
 * or null, or clear whole managers. A few change structure: depot buildings are removed,
 * warehouses gain components and a warehouse destination manager, duplicate bookstore shop clients
 * are trimmed, and world events are split into static and dynamic lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ProjectAutomata
{
    [SavegameUpdater(version = 120)]
    public class SavegameUpdater120 : SavegameUpdater
    {
        /// <summary>
        /// Prefab names of the depot buildings that UpdateBuildingManager removes from the building
        /// data.
        /// </summary>
        private static readonly string[] DEPOT_PREFABS = new string[]
        {
            "ShippingLogistical",
            "TrainLogistical",
            "TruckDepotLogistical",
            "ZeppelinLogistical"
        };

        /// <summary>
        /// Compared with == against the saved prefab identifier, so the match is exact and
        /// case-sensitive.
        /// </summary>
        private const string WAREHOUSE_PREFAB_NAME = "WarehouseLogistical";

        private const string BOOKSTORE_PREFAB_NAME = "Bookstore";

        public override void UpdateSavegame(Savegame savegame)
        {
            // Managers are added before any updater is registered, and base.UpdateSavegame runs
            // only after every registration.
            AddNewManagers(savegame);
            UpdateManagers();
            UpdateEntities();
            UpdateEntityComponents();
            base.UpdateSavegame(savegame);
        }

        private void AddNewManagers(Savegame savegame)
        {
            // Each new manager is added with null as the second argument.
            SavegameUpdaterUtility.AddManager<WolrdEventObjectiveManager>(savegame, null);
            SavegameUpdaterUtility.AddManager<WorldEventObjectiveCheckerBuildingEfficiency>(savegame, null);
            SavegameUpdaterUtility.AddManager<WorldEventObjectiveCheckerProductGeneration>(savegame, null);
            SavegameUpdaterUtility.AddManager<WorldEventObjectiveCheckerResearch>(savegame, null);
            SavegameUpdaterUtility.AddManager<WorldEventObjectiveCheckerSettlementDelivery>(savegame, null);
        }

        private void UpdateManagers()
        {
            AddUpdater(typeof(BuildingManager), UpdateBuildingManager);
            AddUpdater(typeof(LogisticTicketManager), UpdateLogisticTicketManager);
            // The three pooled managers are cleared with the pooled helper, and VehicleManager
            // with the plain ClearManager.
            AddUpdater(typeof(StorageReservationManager), SavegameUpdaterUtility.ClearPooledManager<StorageReservationManager>);
            AddUpdater(typeof(TransportRequestManager), SavegameUpdaterUtility.ClearPooledManager<TransportRequestManager>);
            AddUpdater(typeof(VehicleDispatchTicketManager), SavegameUpdaterUtility.ClearPooledManager<VehicleDispatchTicketManager>);
            AddUpdater(typeof(VehicleManager), SavegameUpdaterUtility.ClearManager);
        }

        private void UpdateBuildingManager(ManagerSaveData data)
        {
            SavegameUpdaterUtility.RemoveBuildings(data, DEPOT_PREFABS);
        }

        private void UpdateLogisticTicketManager(ManagerSaveData data)
        {
            // serializedFields is keyed by FieldInfo, so the fields are looked up by name before
            // being indexed.
            System.Reflection.FieldInfo _deliveryActions = SavegameUpdaterUtility.GetField<LogisticActionTicket>("_deliveryActions");
            System.Reflection.FieldInfo _currentDelivery = SavegameUpdaterUtility.GetField<LogisticActionTicket>("_currentDelivery");
            System.Reflection.FieldInfo _pickupActions = SavegameUpdaterUtility.GetField<LogisticActionTicket>("_pickupActions");
            System.Reflection.FieldInfo _currentPickups = SavegameUpdaterUtility.GetField<LogisticActionTicket>("_currentPickups");
            System.Reflection.FieldInfo _savegameEntities = SavegameUpdaterUtility.GetField<LogisticTicketManager>("_savegameEntities");

            List<ObjectSaveData> tickets = data.serializedFields[_savegameEntities] as List<ObjectSaveData>;
            // Each saved ticket keeps its entry. Its delivery list is emptied and its current
            // delivery set to null, while the two pickup fields are removed outright instead of
            // reset.
            foreach (ObjectSaveData saveData in tickets)
            {
                saveData.serializedFields[_deliveryActions] = new List<ObjectSaveData>();
                saveData.serializedFields[_currentDelivery] = null;
                saveData.serializedFields.Remove(_pickupActions);
                saveData.serializedFields.Remove(_currentPickups);
            }
        }

        private void UpdateEntities()
        {
            AddUpdater(typeof(Building), UpdateBuilding);
            AddUpdater(typeof(LogisticRequest), UpdateLogisticRequest);
        }

        private void UpdateBuilding(EntitySaveData data)
        {
            // The prefab identifier comes from the constructor parameters; a building without one
            // is left unchanged.
            SavegamePrefabIdentifier savegamePrefabIdentifier = data.constructorParams.OfType<SavegamePrefabIdentifier>().FirstOrDefault();
            if (savegamePrefabIdentifier == null)
            {
                return;
            }
            if (savegamePrefabIdentifier.name == WAREHOUSE_PREFAB_NAME)
            {
                // Warehouses gain Upkeep and MultiModuleOwner components, and their
                // ManualDestinationManager is replaced by the warehouse variant.
                SavegameUpdaterUtility.AddComponent(data, typeof(Upkeep));
                SavegameUpdaterUtility.AddComponent(data, typeof(MultiModuleOwner));
                SavegameUpdaterUtility.ReplaceComponent(data, typeof(ManualDestinationManager), typeof(WarehouseManualDestinationManager));
            }
            if (savegamePrefabIdentifier.name == BOOKSTORE_PREFAB_NAME)
            {
                Type shopClientType = typeof(ShopWarehouseClient);
                // Acts only when more than one ShopWarehouseClient exists, and then removes just
                // the first one found. Two clients become one, but three would become two.
                if (data.components.Count((EntityComponentSaveData x) => x.objectType == shopClientType) > 1)
                {
                    int idx = Array.FindIndex(data.components, (EntityComponentSaveData e) => e.objectType == shopClientType);
                    data.components = Utils.CreateNewRemoveAt(data.components, idx);
                }
            }
        }

        private void UpdateLogisticRequest(EntitySaveData data)
        {
            // Every saved LogisticRequest gets an empty ticket list.
            SavegameUpdaterUtility.SetField<LogisticRequest>(data, "_tickets", new List<ObjectSaveData>());
        }

        private void UpdateEntityComponents()
        {
            AddUpdater(typeof(BuildingTransportManager), UpdateBuildingTransportManager);
            AddUpdater(typeof(JITVehicleFleet), UpdateJITVehicleFleet);
            AddUpdater(typeof(VehicleQueue), UpdateVehicleQueue);
            AddUpdater(typeof(WorldEventAgent), UpdateWorldEventAgent);
            // Each of these helpers registers further component updaters.
            UpdateManualDestinationManager();
            UpdateProductStorage();
            UpdateVehicleDispatcher();
            UpdateRecipeUser();
        }

        private void UpdateBuildingTransportManager(EntityComponentSaveData data)
        {
            SavegameUpdaterUtility.SetField<BuildingTransportManager>(data, "_requestQueue", new List<ObjectSaveData>());
            SavegameUpdaterUtility.SetField<BuildingTransportManager>(data, "_requestsBeingHandled", new List<ObjectSaveData>());
            SavegameUpdaterUtility.SetField<BuildingTransportManager>(data, "_savegameDispatchTickets", new List<ObjectSaveData>());
            SavegameUpdaterUtility.SetField<BuildingTransportManager>(data, "_savegameTransportRequests", new List<ObjectSaveData>());
            // Empties every transport queue and the request-to-destination map that maps handles
            // to Guids.
            SavegameUpdaterUtility.SetField<BuildingTransportManager>(data, "_savegameDestinationToRequest", new Dictionary<TransportRequestHandle, Guid>());
        }

        private void UpdateJITVehicleFleet(EntityComponentSaveData saveData)
        {
            SavegameUpdaterUtility.ClearSavegameCollection32<JITVehicleFleet>(saveData, "_vehicles");
        }

        private void UpdateVehicleQueue(EntityComponentSaveData saveData)
        {
            SavegameUpdaterUtility.ClearSavegameCollection16<VehicleQueue>(saveData, "_vehiclesGoingBackHome");
            SavegameUpdaterUtility.ClearSavegameCollection16<VehicleQueue>(saveData, "_dispatchQueue");
            // Both vehicle collections are cleared, and the last dequeued vehicle reference is
            // dropped.
            SavegameUpdaterUtility.SetField<VehicleQueue>(saveData, "_lastDequeuedVehicle", null);
        }

        private void UpdateWorldEventAgent(EntityComponentSaveData data)
        {
            // Two new event lists are added empty, and the old combined "_serializedEvents" field
            // is removed.
            SavegameUpdaterUtility.AddField<WorldEventAgent>(data, "_serializedStaticEvents", new List<WorldEventAgent.SerializedWorldEvent>());
            SavegameUpdaterUtility.AddField<WorldEventAgent>(data, "_serializedDynamicEvents", new List<WorldEventAgent.SerializedWorldEvent>());
            SavegameUpdaterUtility.RemoveField<WorldEventAgent>(data, "_serializedEvents");
        }

        private void UpdateManualDestinationManager()
        {
            // The same generic method is registered for the base and the warehouse destination
            // manager.
            AddUpdater(typeof(ManualDestinationManager), UpdateManualDestinationManager<ManualDestinationManager>);
            AddUpdater(typeof(WarehouseManualDestinationManager), UpdateManualDestinationManager<WarehouseManualDestinationManager>);
        }

        private void UpdateManualDestinationManager<T>(EntityComponentSaveData data) where T : ManualDestinationManager
        {
            // The request-to-slot map is set through the ManualDestinationManager type, while the
            // slot list is read through T.
            SavegameUpdaterUtility.SetField<ManualDestinationManager>(data, "_savegameRequestToSlot", new Dictionary<TransportRequestHandle, int>());
            List<ObjectSaveData> list = SavegameUpdaterUtility.ReadField<T, List<ObjectSaveData>>(data, "_savegameSlots");
            // Each saved slot keeps its entry, but its active requests are emptied and its source
            // set to null.
            foreach (ObjectSaveData item in list)
            {
                SavegameUpdaterUtility.SetField<ManualDestinationSlot>(item, "activeRequests", new List<ObjectSaveData>());
                SavegameUpdaterUtility.SetField<ManualDestinationSlot>(item, "_source", null);
            }
        }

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
            System.Reflection.FieldInfo _contractReservations = SavegameUpdaterUtility.GetField<ContractConsumeStorage>("_contractReservations");
            System.Reflection.FieldInfo _serializedReservations = SavegameUpdaterUtility.GetField<StorageReservationCache>("_serializedReservations");
            // The reservation cache is stored as nested ObjectSaveData, so its own field map is
            // edited in place.
            ObjectSaveData storageReservationCache = (ObjectSaveData)data.serializedFields[_contractReservations];
            storageReservationCache.serializedFields[_serializedReservations] = new List<ObjectSaveData>();
        }

        private void UpdateProductSpecificProductStorage(EntityComponentSaveData data)
        {
            SavegameUpdaterUtility.ClearSavegameCollection32<ProductSpecificProductStorage>(data, "_reservations");
        }

        public void UpdateReservableSingleProductStorage(EntityComponentSaveData data)
        {
            System.Reflection.FieldInfo _reserved = SavegameUpdaterUtility.GetField<ReservableSingleProductStorage>("_reserved");
            // Replaced by a new two-element int array, so both values start at zero.
            data.serializedFields[_reserved] = new int[2];
        }

        private void UpdateVehicleDispatcher()
        {
            AddUpdater(typeof(LandTransportJobVehicleDispatcher), UpdateVehicleDispatcher<LandTransportJobVehicleDispatcher>);
            AddUpdater(typeof(AirTransportJobVehicleDispatcher), UpdateVehicleDispatcher<AirTransportJobVehicleDispatcher>);
        }

        private void UpdateVehicleDispatcher<T>(EntityComponentSaveData saveData) where T : VehicleDispatcher
        {
            // Both dispatcher variants get empty ticket and dispatch-queue lists.
            SavegameUpdaterUtility.SetField<T>(saveData, "_tickets", new List<ObjectSaveData>());
            SavegameUpdaterUtility.SetField<T>(saveData, "_dispatchQueue", new List<ObjectSaveData>());
        }

        private void UpdateRecipeUser()
        {
            // One generic method is registered for each type, and each registration empties
            // "openReservations" on that type.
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
    }
}
