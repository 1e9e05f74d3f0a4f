using System;
using System.Collections.Generic;
using System.Linq;
using ProjectAutomata;
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectAutomata
{
	/// <summary>
	/// This object is attached to a single agent of a player and is responsible for unlocking things in the tech tree. Might be the player itself, or a NPC.
	/// It remembers researched nodes in this tech tree, as well as their progress on progression.
	/// TechTree controlled entities register themselves to this tech tree agent so we can notify them of new unlocks.
	/// </summary>
	[SavegameEntityComponent]
	public class TechTreeAgent : ActorComponent, ITechTreeAgent
	{
		/// <summary>Lists all tech trees this player is not allowed to unlock in demo mode</summary>
		[GameDataObjectProperty(typeof(TechTree))]
		[FormerlySerializedAs("_lockedTreesInDemo")]
		public List<TechTree> lockedTreesInDemo;

		[FormerlySerializedAs("_defaultEfficiency")]
		public int initialEfficiency = 1;

		public int freeUnlocks = 3;

		/// <summary>Maximum tree tier the player is allowed to reach in demo</summary>
		[FormerlySerializedAs("_maxUnlockableTierInDemo")]
		public int maxUnlockableTierInDemo = int.MaxValue;

		public bool isInitialized { get; private set; }

		/// <summary>
		/// This dictionary keep track of everything that can be unlocked in the game and whether it is already unlocked by the player.
		/// </summary>
		private Dictionary<TechTreeUnlock, bool> _unlockStates = new Dictionary<TechTreeUnlock, bool>();
		private Dictionary<Building, double> _buildingPrices = new Dictionary<Building, double>();

		/// <summary>
		/// This dictionary keep track of special things that can be unlocked with the tech tree, more specifically buildings and recipes.
		/// Whether the building or recipe is unlocked depends on this state.
		/// </summary>
		private Dictionary<Building, bool> _buildingUnlockState = new Dictionary<Building, bool>();
		private Dictionary<Recipe, bool> _recipeUnlockState = new Dictionary<Recipe, bool>();

		public TechTreeAgentResearchState research => (_research);

		[SavegameSerialized]
		private TechTreeAgentResearchState _research;

		public event Action<TechTreeUnlock> onUnlocked;
		[SavegameSerialized]
		private SavegamePrefabIdentifier _saveSpecialization;

		[SavegameSerialized] protected Dictionary<SavegamePrefabIdentifier, bool> _saveUnlockStates;

		/// <summary>
		/// Called when a TechTreeUser is registered.
		/// If this agent is already initialized, we trigger all unlocks which have already been executed.
		/// Otherwise, nothing is done.
		/// </summary>
		public void OnTechTreeUserRegistered(TechTreeUser user)
		{
			if (!this.isInitialized) return;
			this.InitializeUser(user);
		}

		private void InitializeUser(TechTreeUser user)
		{
			// Replays every unlock already applied, so a user registered late gets the same state
			// as earlier users.
			foreach (var PAIR in _unlockStates)
			{
				var unlock = PAIR.Key;
				var unlocked = PAIR.Value;
				if (unlocked) unlock.OnTechTreeUserRegistered(user, this);
			}
		}

		public void Initialize(bool wasLoadedFromSave)
		{
			var unlocks = GameData.instance.GetAssetsRO(typeof(TechTreeUnlock));
			foreach (var unlock in unlocks)
			{
				var u = unlock as TechTreeUnlock;
				// A duplicate asset is logged and skipped; its single entry stays false until
				// unlocked.
				if (_unlockStates.ContainsKey(u))
				{
					Debug.LogErrorFormat("Unlock '{0}' registered more than once.", u.unlockName);
					continue;
				}

				// Every known unlock gets an entry, so IsUnlocked can tell an unknown unlock
				// (logged) from a locked one.
				_unlockStates[u] = false;
			}

			var recipes = GameData.instance.GetAssetsRO(typeof(Recipe));
			foreach (var r in recipes)
			{
				var recipe = r as Recipe;
				_recipeUnlockState[recipe] = false;
			}

			var buildings = GameData.instance.GetAssetsRO(typeof(Building));
			foreach (var b in buildings)
			{
				var building = b as Building;
				_buildingUnlockState[building] = false;
				// Prices start at the base cost; SetBuildingPriceOverride may replace them later.
				_buildingPrices[building] = building.baseCost;
			}

			// In case we load from save, we don't want to unlock anything, because this will
			// already have been done during savegame deserialization,
			// and doing it now would cause double registration/initialization now.
			if (!wasLoadedFromSave)
			{
				// Before anything else is done, unlock everything that is unlocked by default.
				foreach (TechTreeUnlock unlock in GameData.instance.GetAssetsRO(typeof(TechTreeUnlock)))
				{
					if (unlock.unlockedByDefault) Unlock(unlock);
				}
			}

			// Research state must exist before InitializeFromSavegame replays unlocks, since
			// unlocks may change research efficiency.
			InitializeResearch(wasLoadedFromSave);

			if (wasLoadedFromSave)
			{
				this.InitializeFromSavegame();
			}

			// Set last, so users registering during the unlocks above are not initialized twice;
			// InitializeUser replays them once the agent is ready.
			this.isInitialized = true;
		}

		private void InitializeResearch(bool loadedFromSavegame)
		{
			if (!loadedFromSavegame)
			{
				// A fresh state is only built for new games; on load _research comes from the
				// savegame and is only re-initialized.
				this._research = new TechTreeAgentResearchState
				{
					efficiencyIndex = this.initialEfficiency,
					freeUnlocks = this.freeUnlocks
				};
			}
			
			this._research.Initialize(this, loadedFromSavegame);
		}

		public bool IsBuildingUnlocked(Building prefab)
		{
			var unlocked = false;
			// Buildings not present in game data count as locked.
			if (_buildingUnlockState.TryGetValue(prefab, out unlocked)) return unlocked;
			return false;
		}

		public void UnlockBuilding(Building prefab)
		{
			_buildingUnlockState[prefab] = true;
		}

		public bool IsRecipeUnlocked(Recipe recipe)
		{
			var unlocked = false;
			if (_recipeUnlockState.TryGetValue(recipe, out unlocked)) return unlocked;
			return false;
		}

		public void UnlockRecipe(Recipe recipe)
		{
			if (!recipe)
			{
				Debug.LogError("Attempted to unlock null recipe.");
				return;
			}
			_recipeUnlockState[recipe] = true;
		}
        public bool LockedByDemoMode(TechTreeUnlock unlock)
        {
            // The tutorial and non-demo builds bypass every demo restriction.
            if (ManagerBehaviour<TutorialManager>.instance.isTutorialActive) return false;
            if (!GameVersion.Get().demo) return false;

            // Locked if any tree holding this unlock is locked, even when its tier is allowed.
            foreach (var placement in unlock.trees)
            {
                if (LockedByDemoMode(placement.tree)) return true;
            }

            return unlock.tier > maxUnlockableTierInDemo;
        }

        public bool LockedByDemoMode(TechTree tree)
        {
            if (ManagerBehaviour<TutorialManager>.instance.isTutorialActive) return false;
            if (!GameVersion.Get().demo) return false;
            return lockedTreesInDemo.Contains(tree);
        }

        /// <summary>
        /// Uses the _unlockStates dictionary to figure out whether a particular node of the tree is already unlocked.
        /// Essentially it is a dictionary from unlock to whether it is already unlocked. All nodes are registered at the beginning of the game.
        /// </summary>
        public bool IsUnlocked(TechTreeUnlock unlock)
        {
            if (!unlock || _unlockStates == null) return false;

            bool unlocked;
            // An unknown unlock is logged and reported as locked, since TryGetValue leaves
            // unlocked false.
            if (!_unlockStates.TryGetValue(unlock, out unlocked))
            {
                Debug.LogErrorFormat("Requested unlock state for unlock '{0}' but this unlock is unknown.", unlock);
            }

            return unlocked;
        }

        /// <summary>
        /// Private implementation detail. To unlock an unlock means to perform a sequence of operations to allow the user to use and place a particular item, or to increase research efficiency.
        /// </summary>
        private void _Unlock(TechTreeUnlock unlock)
        {
            // Guard against double application: the state flag is set before the event and
            // unlock.Unlock, so re-entrant calls for the same unlock return here.
            if (IsUnlocked(unlock)) return;

            _unlockStates[unlock] = true;

            if (onUnlocked != null) onUnlocked(unlock);

            unlock.Unlock(this);
        }

        /// <summary>
        /// Same as Unlock() but does not unlock the included unlocks, immediately unlocks stuff without player triggering it.
        /// </summary>
        public void ForceUnlock(TechTreeUnlock unlock)
        {
            _Unlock(unlock);
        }

        public void ForceUnlocks(List<TechTreeUnlock> unlocks)
        {
            // Sorted so required unlocks are applied before the unlocks that depend on them.
            var all = TopologicalSort.TSort(unlocks, (unlock => unlock.requiredUnlocks));
            foreach (var unlock in all)
            {
                this.ForceUnlock(unlock);
            }
        }

        /// <summary>
        /// To unlock means to perform a sequence of operations to allow the user to use and place a particular item, or to increase research efficiency.
        /// Unlocking a node also unlocks all its included unlocks.
        /// </summary>
        public void Unlock(TechTreeUnlock unlock)
        {
        	// Recurses through included unlocks; a node already unlocked stops in _Unlock, but its
        	// included unlocks are still walked.
        	_Unlock(unlock);

	        if (unlock.includedUnlocks != null)
	        {
		        foreach (var includedUnlock in unlock.includedUnlocks)
		        {
			        Unlock(includedUnlock);
		        }
	        }
        }

        public bool UnlockSpendingPoints(TechTreeUnlock unlock)
        {
            // Costs exactly one point; nothing is unlocked when the point cannot be spent.
            if (research.SpendUnlockPoints(1))
            {
                Unlock(unlock);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Referenced the _buildingPrices dictionary to get the price of a building prefab,
        /// but if the registration for the tech tree has not been done yet, simply return the base price.
        /// </summary>
        public double GetBuildingCost(Building building)
        {
            // Before initialization _buildingPrices is empty, so the base cost is returned without
            // the null check below.
            if (!this.isInitialized) return building.baseCost;

            if (!building)
            {
                Debug.LogError("No building found for queried price");
                return 0;
            }

            double price;
            if (!_buildingPrices.TryGetValue(building, out price))
            {
                Debug.LogError("Queried price for unknown building " + building);
                return building.baseCost;
            }

            return price;
        }

        public void SetBuildingPriceOverride(Building building, double overrideCost)
        {
            // Works for buildings missing from game data too, adding a new price entry.
            _buildingPrices.SetSafe(building, overrideCost);
        }

        /// <summary>
        /// Goes through the _unlockStates dictionary, where all nodes are registered, and retrieves all unlocked nodes.
        /// </summary>
        public List<TechTreeUnlock> GetUnlocked(List<TechTreeUnlock> preAlloc = null)
        {
            // Results are appended to preAlloc without clearing it; a pooled list is taken when
            // none is passed.
            ListPool<TechTreeUnlock>.GetIfNull(ref preAlloc);
            foreach (var unlock in _unlockStates)
            {
                if (unlock.Value)
                {
                    preAlloc.Add(unlock.Key);
                }
            }

            return preAlloc;
        }

        void Update()
        {
            if (!ManagerBehaviour<TechTreeManager>.instance.isEnabled) return;
            if (this._research == null) return;
            this._research.Tick();
        }

        public void OnSavegameSerialize()
        {
            // Saves locked entries too, keyed by prefab identifier so the state survives loading.
            this._saveUnlockStates = this._unlockStates.ToDictionary(
                kvp => SavegamePrefabIdentifier.Create<TechTreeUnlock>(kvp.Key),
                kvp => kvp.Value);
        }

        private void InitializeFromSavegame()
        {
            const string MISSING_UNLOCKS_MSG = "Found null unlock in '{0}'. May be normal if loading a previous savegame version.";
            // Only unlocked entries are replayed; identifiers whose prefab no longer resolves give
            // null and are skipped below.
            var savedUnlocked = this._saveUnlockStates
                .Where(kvp => kvp.Value)
                .Select(kvp => (TechTreeUnlock) kvp.Key.GetPrefab());
            var graph = new Dictionary<TechTreeUnlock, List<TechTreeUnlock>>();
            foreach (var unlock in savedUnlocked.ToList())
            {
                if (!unlock)
                {
                    Debug.LogWarning(string.Format(MISSING_UNLOCKS_MSG, nameof(this._saveUnlockStates)));
                    continue;
                }

                var neighbors = new List<TechTreeUnlock>();
                if (unlock.requiredUnlocks != null && unlock.requiredUnlocks.Length > 0)
                {
                    neighbors.AddRange(unlock.requiredUnlocks);
                }

                // Edges use requiredUnlocks only; included unlocks are not replayed from here,
                // because they were saved as unlocked entries themselves.
                graph.Add(unlock, neighbors);
            }

            var sorted = TopologicalSort.TSort(graph.Keys, (entry =>
            {
                List<TechTreeUnlock> result;
                // A required unlock that was not saved as unlocked has no graph entry and is given
                // no dependencies.
                if (!graph.TryGetValue(entry, out result))
                {
                    Debug.LogErrorFormat("Unlock not found in the graph: {0}", entry.unlockName);
                    return new List<TechTreeUnlock>();
                }

                return result;
            })).ToList();
            
            Debug.Log("Replaying tech tree unlock sequence: "
                      + string.Join(",", sorted.Select(u => u.unlockName).ToArray()));

            // Unlock everything. Note that because unlocks are additive, this should work out fine even if some
            // unlocks aren't known yet or are duplicated. 
            foreach (var unlock in sorted)
            {
                // _Unlock rather than Unlock: included unlocks are already in the saved set.
                _Unlock(unlock);
            }
        }
	}
}
