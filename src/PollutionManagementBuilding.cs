/*
 * Runs a building that uses up its configured products to clean pollution around it for a fixed
 * period. In each frame, Update starts a new period by pulling all the products from storage once
 * the previous period has run out. It then registers or removes its cleaner with PollutionManager
 * based on the time left and the CanWork flag, and counts down only while registered. Because the
 * clean amount scales with efficiency, a change in efficiency first removes the old registration
 * so that the next one uses the new amount. OnCreated collects the affected tiles that every
 * register and remove call passes on.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    [SavegameEntityComponent]
    public class PollutionManagementBuilding : BuildingBehaviour, IBuildingCreatedCallbackReceiver
    {
        public ProductList products;
        public int radius;

        [SerializeField]
        private float cleanAmount;

        public int daysToCleanup;

        public PollutionManager.Terrain terrain;


        #region Variables Declaration
        /// <summary>
        /// Seconds of real time left in the current period; it is saved so that a loaded game
        /// resumes partway through the period.
        /// </summary>
        [SavegameSerialized]
        private float remainingCleanupTime;
        private List<int> _affectedTiles = new List<int>();

        private bool registered;

        private LazyComponentRef<IBuildingEfficiency> _efficiency;
        private float lastEfficiency;
        #endregion

        public float cleanProgress
        {
            // With daysToCleanup 5 and 60 seconds per day the period is 300 s, so 150 s remaining
            // reads as 0.5.
            get => remainingCleanupTime / Mathf.Max(realtimeCleanupPeriod, 0.01f); // avoid the division by zero
        }

        float realtimeCleanupPeriod
        {
            get => (daysToCleanup * ManagerBehaviour<TimeManager>.instance.secondsPerDay);
        }

        public bool IsCleaning => building.IsStateFlagSet(BuildingStateFlags.IsWorking);
        #region Operations

        public void OnCreated(Building building)
        {
            building.topology.GetAffectedTiles(_affectedTiles);

            var productDefs = ListPool<ProductDefinition>.Get();
            foreach (var product in products)
            {
                productDefs.Add(product.definition);
            }

            building.logistics.UpdateLogistics(productDefs, building.logistics.outgoing);

            ListPool<ProductDefinition>.Return(productDefs);

            // Seeds lastEfficiency so the first Update does not treat the starting efficiency as a
            // change; with no efficiency component it is 1.
            this.lastEfficiency = _efficiency.Get(this)?.efficiency ?? 1f;
            building.onDemolish += OnDemolished;
        }

        void Update()
        {
            // Adding instead of assigning carries any overshoot: a period that ended at -0.02 s
            // starts the next one 0.02 s short.
            if (remainingCleanupTime <= 0 && TryStartCleanup())
            {
                remainingCleanupTime += realtimeCleanupPeriod;
            }

            // need to stop/start polution effect if efficiency changed
            var efficiency = _efficiency.Get(this)?.efficiency ?? 1f;
            
            // The removal still computes its amount from the old lastEfficiency, so it matches
            // what was registered; the registration below then re-adds the cleaner at the new
            // efficiency.
            if (lastEfficiency != efficiency)
            {
                UpdatePollutionRegistration(false);
                lastEfficiency = efficiency;
            }

            var needsRegistration = building.IsStateFlagSet(BuildingStateFlags.CanWork);
            // Registered only while time remains and the building can work; otherwise the cleaner
            // is removed.
            UpdatePollutionRegistration(remainingCleanupTime > 0 && needsRegistration);

            // The countdown pauses while unregistered, for example while CanWork is cleared.
            if (registered)
            {
                remainingCleanupTime -= Time.deltaTime;
            }
        }

        

        void UpdatePollutionRegistration(bool needsRegistration)
        {
            // Returns early while the manager is uninitialized without changing registered, so
            // Update tries again on the next frame.
            if (needsRegistration == registered || !PollutionManager.instance.isInitialized)
            {
                return;
            }

            if (needsRegistration)
            {
                PollutionManager.instance.RegisterCleaner(_affectedTiles, radius, GetCleanAmount(), terrain);
            }
            else
            {
                PollutionManager.instance.RemoveCleaner(_affectedTiles, radius, GetCleanAmount(), terrain);
            }

            registered = needsRegistration;
            // Keeps the IsWorking flag, which IsCleaning reads, in step with the registration.
            building.SetStateFlag(BuildingStateFlags.IsWorking, needsRegistration);
        }

        public float GetCleanAmount()
        {
            return lastEfficiency * cleanAmount;
        }


        /// <summary>
        /// Removes the cleaner so a demolished building leaves no clean amount on its tiles.
        /// </summary>
        void OnDemolished(Building building, IActor demolisher, IActor owner)
        {
            UpdatePollutionRegistration(false);
        }


        bool TryStartCleanup()
        {
            // The && short-circuits, so Pull is attempted only when ContainsAll succeeds; both
            // must return true for a period to start.
            return StorageHelper.ContainsAll(storage, products, true) && StorageHelper.Pull(storage, products, building.buildingOwner);
        }

        #endregion
    }
}
