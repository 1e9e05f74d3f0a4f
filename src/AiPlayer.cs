/*
 * Represents a computer-controlled player: an actor created from a savegame or prefab that owns a
 * list of regions, forwards turns and ticks to a brain instance, and exposes sibling components
 * for its building queue and zones. Create builds and registers the actor and records its
 * constructor arguments so a savegame can rebuild it. Initialize must then run before any brain
 * call, since it creates or reattaches the brain instance. Region changes update the owned list,
 * then the zone manager, then the regionAdded or regionRemoved listeners.
 */
using BehaviorDesigner.Runtime;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;

namespace ProjectAutomata {
    [SavegameEntityObject]
    public class AiPlayer : Player {

        [SerializeField]
        private AiPlayerPersonality _personality;

        [GameDataObjectProperty(typeof(AiPlayerBrain))]
        public AiPlayerBrain brain;

        public event Action<Region> regionAdded;
        public event Action<Region> regionRemoved;

        [SavegameSerialized]
        private AiPlayerBrainInstance _brainInstance;
        [SavegameSerialized]
        private List<Region> _ownedRegions = new List<Region>();

        public AiPlayerPersonality personality { get { return _personality; } }

        public AiPlayerBuildingQueue buildingQueue { get { return Get<AiPlayerBuildingQueue>(); } }

        public AiPlayerZoneManager zones { get { return Get<AiPlayerZoneManager>(); } }

        public ReadOnlyList<Region> ownedRegions {
            get { return new ReadOnlyList<Region>(_ownedRegions); }
        }

        [SavegameEntityConstructor]
        public static AiPlayer Create(AiPlayer prefab, AiPlayerPersonality personality,
            string name, Vector3S color, int id = -1) {
            // A negative id, the default, asks the actor manager for a fresh unique one; an id
            // passed back on load is kept as it is.
            id = (id < 0) ? ManagerBehaviour<ActorManager>.instance.GetUniqueActorId() : id;

            AiPlayer player = Instantiate(prefab);
            player.id = id;
            player.actorName = name;
            player._personality = personality;
            // The three components become red, green and blue; the three-argument Color
            // constructor leaves alpha at 1.
            player._color = new Color(color.x, color.y, color.z);
            // Recorded in the same order as Create's parameters, with the resolved id rather than
            // -1, so rebuilding from a save reuses this player's id.
            player._constructorParameters = new object[] {
                SavegamePrefabIdentifier.Create(prefab),
                SavegamePrefabIdentifier.Create(personality),
                player.actorName,
                color,
                id
            };

            ManagerBehaviour<ActorManager>.instance.RegisterActor(player);

            return player;
        }

        /// <summary>
        /// Constructed and called once when the game starts.
        /// </summary>
        public void Initialize(bool isLoadedFromSavegame) {
            // A loaded game keeps the deserialized brain instance and only a new game creates one;
            // both paths then initialize it with this player.
            if (!isLoadedFromSavegame) {
                _brainInstance = new AiPlayerBrainInstance();
            }

            _brainInstance.Initialize(this, brain, isLoadedFromSavegame);
        }

        /// <summary>
        /// Gets the current state of the brain.
        /// </summary>
        /// <returns></returns>
        public AiPlayerBrainState GetState() {
            return _brainInstance.state;
        }

        /// <summary>
        /// Gets the current state of the brain as a specific type of state.
        /// </summary>
        /// <returns></returns>
        public T GetState<T>() where T : AiPlayerBrainState {
            // Throws InvalidCastException if the brain's current state is a non-null object of a
            // type other than T.
            return (T)GetState();
        }

        /// <summary>
        /// Called for each turn of the player.
        /// </summary>
        /// <returns></returns>
        public void TakeTurn() {
            _brainInstance.TakeTurn();
        }

        /// <summary>
        /// Ticks the AI once and returns the result.
        /// </summary>
        /// <returns></returns>
        public AiPlayerTurnResult Tick() {
            return _brainInstance.Tick();
        }

        /// <summary>
        /// Dumb 1:1 forward to the building queue.
        /// </summary>
        /// <param name="region"></param>
        public void SetStartingRegion(Region region) {
            Debug.Log(String.Format("{0} chose '{1}' as starting region.",
                this, region.settlement.settlementName));
            buildingQueue.BuildHq(region);
        }

        public void AddRegion(Region region) {
            _ownedRegions.Add(region);
            zones.AddRegion(region);

            regionAdded?.Invoke(region);
        }

        public void RemoveRegion(Region region) {
            // If the region is not in the list, nothing is removed from it, but the zone manager
            // call and the regionRemoved event still happen.
            _ownedRegions.Remove(region);
            zones.RemoveRegion(region);

            regionRemoved?.Invoke(region);
        }

        /// <summary>
        /// Returns the current shared variable value of our behaviour tree.
        /// </summary>
        public BehaviourTreeAiPlayerBrainState GetBehaviourTreeState() {
            BehaviorTree tree = GetComponent<BehaviorTree>();
            // Reads the shared variable named "state" from the BehaviorTree component on the same
            // object and casts its value.
            var stateVariable = tree.GetVariable("state");
            return (BehaviourTreeAiPlayerBrainState)stateVariable.GetValue();
        }

        protected override void OnDestroy() {
            base.OnDestroy();
            _brainInstance.Dispose();
        }
    }
}
