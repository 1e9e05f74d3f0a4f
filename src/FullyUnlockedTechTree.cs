/*
 * Implements the tech tree agent as a stub where everything is already available: every query
 * about a building, recipe or unlock returns true, both demo-mode checks return false, and every
 * unlock or price-override call does nothing. A building always costs its own base cost, and
 * GetUnlocked reports every TechTreeUnlock asset in the game data as unlocked.
 */
using System;
using System.Collections.Generic;

namespace ProjectAutomata
{
    [SavegameEntityComponent]
    public class FullyUnlockedTechTree : ActorComponent, ITechTreeAgent, IActorComponent
    {
        /// <summary>
        /// Nothing in this class raises this event, so subscribers get no callbacks from this
        /// agent.
        /// </summary>
        public event Action<TechTreeUnlock> onUnlocked;
        public TechTreeAgentResearchState research
        {
            get;
        }
        = new TechTreeAgentResearchState();
        public void Initialize(bool isLoadedFromSavegame)
        {
        }
        public void OnTechTreeUserRegistered(TechTreeUser user)
        {
        }
        public bool IsBuildingUnlocked(Building prefab)
        {
            return true;
        }
        public void UnlockBuilding(Building prefab)
        {
        }
        public bool IsRecipeUnlocked(Recipe recipe)
        {
            return true;
        }
        public void UnlockRecipe(Recipe recipe)
        {
        }
        public bool LockedByDemoMode(TechTreeUnlock unlock)
        {
            return false;
        }
        public bool LockedByDemoMode(TechTree tree)
        {
            return false;
        }
        public bool IsUnlocked(TechTreeUnlock unlock)
        {
            return true;
        }
        public void ForceUnlock(TechTreeUnlock unlock)
        {
        }
        public void ForceUnlocks(List<TechTreeUnlock> unlocks)
        {
        }
        public void Unlock(TechTreeUnlock unlock)
        {
        }
        /// <summary>
        /// Reports success without spending points or changing any state.
        /// </summary>
        public bool UnlockSpendingPoints(TechTreeUnlock unlock)
        {
            return true;
        }
        public double GetBuildingCost(Building building)
        {
            return building.baseCost;
        }
        /// <summary>
        /// The override is discarded, so GetBuildingCost keeps returning baseCost even after a
        /// price unlock calls this.
        /// </summary>
        public void SetBuildingPriceOverride(Building building, double overrideCost)
        {
        }
        public List<TechTreeUnlock> GetUnlocked(List<TechTreeUnlock> preAlloc = null)
        {
            // A passed list is filled in place and never cleared, so anything already in it stays
            // ahead of the appended unlocks.
            ListPool<TechTreeUnlock>.GetIfNull(ref preAlloc);
            foreach (TechTreeUnlock item in GameData.instance.GetAssetsRO(typeof(TechTreeUnlock)))
            {
                preAlloc.Add(item);
            }
            return preAlloc;
        }
    }
}
