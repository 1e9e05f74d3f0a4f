/*
 * Acts as a warehouse client that can only pull. It takes its product needs from the pollution
 * management building found next to it and is ready only while that building is cleaning. Needed
 * amounts use the shared base calculation with the stored cycle count. GetPredictedPull lists each
 * product as a transport that repeats every daysToCleanup days.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    public class CleanerWarehouseClient : WarehouseClientBase, IWarehousePullPredictor
    {
        /// <summary>
        /// Resolved through Get(this) on access, and every accessor below reads through it.
        /// </summary>
        LazyComponentRef<PollutionManagementBuilding> _pollutionManagement = new LazyComponentRef<PollutionManagementBuilding>();

        [SerializeField]
        [SavegameSerialized]
        private int _cycles = 2;

        public override int cycles
        {
            get => _cycles;
            set => _cycles = value;
        }

        public override bool canPush => false;

        public override bool canPull => true;

        public PollutionManagementBuilding pollutionManagement => _pollutionManagement.Get(this);

        public override bool hasAllNeededProducts => pollutionManagement.IsCleaning;

        public override ReadOnlyList<Product> GetNeededProducts()
        {
            return new ReadOnlyList<Product>(pollutionManagement.products.entries);
        }

        public override int CountNeededAmount(Product ingredient)
        {
            return CountNeededAmountCommon(ingredient, infiniteCycles, cycles, false);
        }

        public override void WriteMySettingsTo(object other)
        {
            // This is a direct cast, so passing anything that is not a CleanerWarehouseClient
            // throws InvalidCastException.
            CleanerWarehouseClient cleanerWarehouseClient = (CleanerWarehouseClient)other;
            cleanerWarehouseClient.cycles = cycles;
            base.WriteMySettingsTo(other);
        }

        public List<PredictedRecurringTransport> GetPredictedPull(List<PredictedRecurringTransport> preAlloc = null)
        {
            // When preAlloc is null a list is obtained from ListPool. A list the caller passes in
            // is appended to, not cleared, so entries it already holds stay in front.
            ListPool<PredictedRecurringTransport>.GetIfNull(ref preAlloc);

            foreach (Product product in pollutionManagement.products.entries)
            {
                preAlloc.Add(new PredictedRecurringTransport
                {
                    amount = product.amount,
                    daysInterval = pollutionManagement.daysToCleanup,
                    definition = product.definition
                });
            }

            return preAlloc;
        }
    }
}
