using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Serialization;

namespace ProjectAutomata
{
    public struct LocalPlayerResearchStartEvent
    {
        public readonly TechTreeUnlock unlock;
        public readonly bool unlockedFromPoints;

        public LocalPlayerResearchStartEvent(TechTreeUnlock unlock, bool unlockedFromPoints)
        {
            this.unlock = unlock;
            this.unlockedFromPoints = unlockedFromPoints;
        }
    }

    /// <summary>
    /// Pays daily research costs and keeps the total spent on the current research.
    /// </summary>
    [SavegameSpecialSerialized]
    public class ResearchExpensesHandler
    {
        [SavegameSerialized]
        private float _currentResearchCost = 0f;

        public float currentResearchCost
        {
            get
            {
                return this._currentResearchCost;
            }
        }

        public void PayDailyCost(IMoneyAgent agent, TechTreeManagerConfig config, float cost)
        {
            // Zero, near-zero and negative costs are ignored, so nothing is charged or added.
            if (Mathf.Approximately(cost, 0f) || cost < 0f)
            {
                return;
            }

            this._currentResearchCost += cost;

            Vector3 pos = Vector3.zero;
            // Only the local player with a built HQ gets the bill placed at the HQ; otherwise it
            // is shown at the origin.
            if (agent.actor == Player.localPlayer && Player.localPlayer.hqBuilt)
            {
                pos = Player.localPlayer.hq.transform.position;
            }

            // Money goes from the agent to the state's money agent under the research cost
            // category.
            MoneyManager.instance.EasyMoneySend(agent, State.instance.Get<IMoneyAgent>(), cost, config.researchCostsBillCategory, pos);
        }

        /// <summary>
        /// Only resets the running total; no money is moved here.
        /// </summary>
        public void RefundCurrentResearchExpenses(float refundedAmount, IMoneyAgent agent, TechTreeManagerConfig config)
        {
            ResetCurrentResearchCost();
        }

        public void ResetCurrentResearchCost()
        {
            this._currentResearchCost = 0f;
        }
    }

	/// <summary>
	/// This manager controls the tech tree, registers actor or prefab units to the tech tree notification system so they can listen to new unlocks,
	/// and unlock things.
	/// </summary>
	[SavegameManagerObject]
	public class TechTreeManager : ManagerBehaviour<TechTreeManager>, ILateWorldReadyListener
	{
        /// <summary>Stores the manager properties, like read speed and unlock points generation rate.</summary>
        [FormerlySerializedAs("_researchConfig")]
        [FormerlySerializedAs("_config")]
        public TechTreeManagerConfig config;

        /// <summary>Agents are entities that actually have the tech tree, e.g. a player, space station, NPC,...</summary>
        private Dictionary<ITechTreeAgent, List<TechTreeUser>> _agents;

        /// <summary>
        /// Whether the tech tree research manager is enabled for the player.
        /// If it is not enabled when a new game starts, every unlock is unlocked for all agents.
        /// Savegame has info about whether the savegame is from a tech tree enabled game.
        /// </summary>
        [SavegameSerialized]
        public bool isEnabled;


        public event Action<TechTreeManager, bool> initialized;

        public bool isInitialized { get; private set; }

        /// <summary>
        /// Throws if the agent was never registered.
        /// </summary>
        public List<TechTreeUser> GetUsersForAgent(TechTreeAgent agent)
        {
            return this._agents[agent];
        }

        public void RegisterAgent(ITechTreeAgent agent)
        {
            // Agents can come from both the actor event and OnLateWorldBecameReady, so repeats are
            // ignored.
            if (_agents.ContainsKey(agent)) return;

            this._agents.Add(agent, new List<TechTreeUser>());
        }

        public void DeregisterAgent(ITechTreeAgent agent)
        {
            this._agents.Remove(agent);
        }

        /// <summary>
        /// Allow the user to make use of tech tree. For example this allows building,... based on the research progress, algorithm will check with tech tree.
        /// </summary>
        public void RegisterUser(TechTreeUser user, ITechTreeAgent agent)
        {
            // Throws if the agent is not registered; the agent replays existing unlocks to the
            // user only once it is initialized.
            _agents[agent].Add(user);
            agent.OnTechTreeUserRegistered(user);
        }

        /// <summary>
        /// Pretty much the call opposite of RegisterUser, used in the TechTreeUser.OnDestroy() to remove the user from the system.
        /// </summary>
        public void DeregisterUser(TechTreeUser user, ITechTreeAgent agent = null)
        {
            // With no agent, the user is removed from the first list that holds it.
            if (agent == null)
            {
                foreach (var kvp in _agents)
                {
                    if (kvp.Value.Remove(user)) break;
                }
            }
            else
            {
                _agents[agent].Remove(user);
            }
        }

        public TechTree GetTechTreeForUnlock(TechTreeUnlock unlock)
        {
            // Only the first tree placement counts; an unlock with no trees gives null.
            return unlock.trees.Count <= 0 ? null : unlock.trees[0].tree;
        }

        void Awake()
        {
            isInitialized = false;
            _agents = new Dictionary<ITechTreeAgent, List<TechTreeUser>>();
            
            ManagerBehaviour<ActorManager>.instance.actorRegistered += OnActorRegistered;
            ManagerBehaviour<ActorManager>.instance.actorDeregistered += OnActorDeregistered;
        }

        public override void OnDestroy()
        {
            if (ManagerBehaviour<ActorManager>.instance != null)
            {
                ManagerBehaviour<ActorManager>.instance.actorRegistered -= OnActorRegistered;
                ManagerBehaviour<ActorManager>.instance.actorDeregistered -= OnActorDeregistered;
            }
            
            base.OnDestroy();
        }

        void OnActorRegistered(IActor actor)
        {
            var techTreeAgent = actor.Get<ITechTreeAgent>();
            if (techTreeAgent != null) RegisterAgent(techTreeAgent);
        }

        void OnActorDeregistered(IActor actor)
        {
            var techTreeAgent = actor.Get<ITechTreeAgent>();
            if (techTreeAgent != null) DeregisterAgent(techTreeAgent);
        }

        /// <summary>
        /// Actually perform the initialization of the tech tree agents.
        /// The intent here it so that we decouple tech tree unlocks from actual placement and usage, so we can always unlock everything at any point and store unlocked unlocks in the savegame.
        /// </summary>
        public void OnLateWorldBecameReady(bool isLoadedFromSavegame)
        {
            // On a fresh game, actors that existed before this manager subscribed are registered
            // here; on load, the actor events are relied on.
            if (!isLoadedFromSavegame)
            {
                foreach (IActor actor in ManagerBehaviour<ActorManager>.instance.actors)
                {
                    var agent = actor.Get<ITechTreeAgent>();
                    if (agent != null) RegisterAgent(agent);
                }
            }

            foreach (var agent in _agents.Keys)
            {
                // Must run before the force unlocks below, which rely on the dictionaries built by
                // Initialize.
                agent.Initialize(isLoadedFromSavegame);
            }

            if (!isLoadedFromSavegame)
            {
                // With research disabled, a new game unlocks everything for every agent; on load
                // the saved states already reflect this.
                if (!isEnabled)
                {
                    var allUnlocks = GameData.instance.GetAssets<TechTreeUnlock>();
                    foreach (var agent in _agents.Keys)
                    {
                        agent.ForceUnlocks(allUnlocks);
                    }
                    // GetAssets returns a pooled list, returned here after use.
                    ListPool<TechTreeUnlock>.Return(allUnlocks);
                }
            }

            this.isInitialized = true;

            // Release callbacks
            if (initialized != null)
            {
                initialized(this, isLoadedFromSavegame);
            }
        }
	}
}
