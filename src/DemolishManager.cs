/*
 * Collects demolishable objects on tiles by asking every registered provider, and decides whether
 * demolition may go ahead by asking every registered validator. Providers and validators only take
 * part once registered, and nothing here removes them.
 */
using System.Collections.Generic;

namespace ProjectAutomata
{
    public class DemolishManager : ManagerBehaviour<DemolishManager>
    {
        private List<IDemolishableProvider> providers = new List<IDemolishableProvider>();
        private List<IDemolishValidator> validators = new List<IDemolishValidator>();

        /// <summary>
        /// Shares one pooled hash set across all tiles and passes it to each provider, then returns
        /// the set to the pool. When the caller passes no list, one is taken from the pool and
        /// handed back to the caller.
        /// </summary>
        public List<IDemolishable> GetDemolishables(IActor actor, List<int> tiles, List<IDemolishable> preAlloc = null)
        {
            var lookup = HashSetPool<IDemolishable>.Get();
            ListPool<IDemolishable>.GetIfNull(ref preAlloc);

            for (int i = 0; i < tiles.Count; i++)
                GetDemolishables(actor, tiles[i], preAlloc, lookup);

            HashSetPool<IDemolishable>.Return(lookup);
            return preAlloc;
        }

        /// <summary>
        /// Appends each provider's results to preAlloc in registration order; lookup is passed
        /// through unchanged and may be null when this overload is called directly.
        /// </summary>
        public List<IDemolishable> GetDemolishables(IActor actor, int tile, List<IDemolishable> preAlloc = null, HashSet<IDemolishable> lookup = null)
        {
            ListPool<IDemolishable>.GetIfNull(ref preAlloc);

            for (int i = 0; i < providers.Count; i++)
                providers[i].GetDemolishables(actor, tile, preAlloc, lookup);

            return preAlloc;
        }

        /// <summary>
        /// Stops at the first validator that refuses; with no validators registered it returns
        /// true.
        /// </summary>
        public bool AllowDemolish()
        {
            foreach (var validator in validators)
                if (!validator.Validate())
                    return false;

            return true;
        }

        public void RegisterProvider(IDemolishableProvider provider)
        {
            providers.Add(provider);
        }

        public void RegisterValidator(IDemolishValidator validator)
        {
            validators.Add(validator);
        }
    }
}
