/*
 * Holds the per-player data the behaviour tree works on: the player, its BehaviorTree component,
 * and two saved lists of product goals, one active and one on hold. Initialize must run first. It
 * subscribes to the player's region events and puts this object into the tree's "state" variable
 * so tasks can read it. Putting a goal on hold moves it from the active list to the hold list.
 * Gaining a region clears the hold list. Losing a region drops, from both lists, every goal whose
 * destination building is in that region. Lookups match goals by reference on both product and
 * destination.
 */
using System.Collections.Generic;
using BehaviorDesigner.Runtime;

namespace ProjectAutomata
{
    public class BehaviourTreeAiPlayerBrainState : AiPlayerBrainState
    {
        public AiPlayer player { get; private set; }
        public BehaviorTree tree { get; private set; }

        [SavegameSerialized]
        private List<AiProductGoal> _productGoals = new List<AiProductGoal>();

        [SavegameSerialized]
        private List<AiProductGoal> _productGoalsOnHold = new List<AiProductGoal>();
        /// <summary>
        /// Builds a new wrapper around the active list on every access; held goals are not
        /// included.
        /// </summary>
        public ReadOnlyList<AiProductGoal> productGoals => new ReadOnlyList<AiProductGoal>(_productGoals);

        public AiPlayerPersonality personality => player.personality;

        public override void Initialize(AiPlayer player, AiPlayerBrain brainImpl, bool isLoadedFromSavegame = false)
        {
            base.Initialize(player, brainImpl, isLoadedFromSavegame);
            this.player = player;
            this.player.regionAdded += OnRegionAdded;
            this.player.regionRemoved += OnRegionRemoved;
            // Requires a BehaviorTree component on the player's object; tasks reach this state
            // through its "state" variable.
            tree = this.player.GetComponent<BehaviorTree>();
            tree.SetVariableValue("state", this);
        }

        public override void Dispose()
        {
            // Removes the handlers added in Initialize, so region changes no longer reach a
            // disposed state.
            player.regionAdded -= OnRegionAdded;
            player.regionRemoved -= OnRegionRemoved;
            base.Dispose();
        }

        private void OnRegionAdded(Region region)
        {
            // ResumeAllProductGoals only empties the hold list; held goals are not put back into
            // the active list.
            ResumeAllProductGoals();
        }

        private void OnRegionRemoved(Region region)
        {
            RemoveRegionProductGoals(region);
        }

        private void RemoveRegionProductGoals(Region region)
        {
            RemoveRegionProductGoals(region, _productGoals);
            RemoveRegionProductGoals(region, _productGoalsOnHold);
        }

        private void RemoveRegionProductGoals(Region region, List<AiProductGoal> goals)
        {
            // Walks backwards so RemoveAt does not shift entries still to be visited; e.g. goals
            // in regions [A, B, A] with A removed lose index 2, then index 0, leaving [B].
            for (int i = goals.Count - 1; i >= 0; i--)
            {
                AiProductGoal productGoal = goals[i];
                Region goalRegion = productGoal.destination.building.region;
                if (goalRegion != region)
                {
                    continue;
                }

                goals.RemoveAt(i);
            }
        }

        public void AddProductGoal(AiProductGoal productGoal)
        {
            _productGoals.Add(productGoal);
        }

        public void RemoveProductGoal(AiProductGoal productGoal)
        {
            _productGoals.Remove(productGoal);
        }

        public bool IsPursuingProductGoal(ProductDefinition product, BuildingLogistics destination)
        {
            return FindIndex(_productGoals, product, destination) >= 0;
        }

        public void PutProductGoalOnHold(AiProductGoal productGoal)
        {
            // Remove takes out only the first equal entry, and the goal is added to the hold list
            // even if it was not active.
            _productGoals.Remove(productGoal);
            _productGoalsOnHold.Add(productGoal);
        }

        public void ResumeAllProductGoals()
        {
            _productGoalsOnHold.Clear();
        }

        public bool IsProductGoalOnHold(ProductDefinition product, BuildingLogistics destination)
        {
            return FindIndex(_productGoalsOnHold, product, destination) >= 0;
        }

        public bool IsProductGoalPursuedOrOnHold(ProductDefinition product, BuildingLogistics destination)
        {
            return IsPursuingProductGoal(product, destination) || IsProductGoalOnHold(product, destination);
        }

        /// <summary>
        /// Returns the first index whose product and destination are the very objects given, or -1;
        /// distinct but equal objects do not match.
        /// </summary>
        private int FindIndex(List<AiProductGoal> productGoals, ProductDefinition product, BuildingLogistics destination)
        {
            for (int i = 0; i < productGoals.Count; i++)
            {
                AiProductGoal goal = productGoals[i];
                if (ReferenceEquals(goal.product, product) && ReferenceEquals(goal.destination, destination))
                {
                    return i;
                }
            }

            return -1;
        }
    }
}
