/*
 * Runs an AI player's turn through a behaviour tree that is stepped by hand. TakeTurn enables the
 * tree only if it is inactive. Each Tick then advances a running tree one step and reports
 * THINKING. Once the tree ends in success or failure, Tick disables it, puts it back to Inactive
 * and reports DONE, so the next TakeTurn can start it again. The tree comes from the state object
 * that CreateEmptyState creates for the player.
 */
using BehaviorDesigner.Runtime;
using System;
using UnityEngine;

namespace ProjectAutomata
{
    [CreateAssetMenu(menuName = "Rise of Industry/AI/Behaviour Tree Brain")]
    public class BehaviourTreeAiPlayerBrain : AiPlayerBrain
    {
        public override AiPlayerBrainState CreateEmptyState()
        {
            return new BehaviourTreeAiPlayerBrainState();
        }

        public override void TakeTurn(AiPlayer player)
        {
            BehaviourTreeAiPlayerBrainState state = player.GetState<BehaviourTreeAiPlayerBrainState>();
            BehaviorTree tree = state.tree;
            // A tree still running from an earlier turn is left alone; only an inactive one is
            // enabled.
            if (tree.ExecutionStatus == BehaviorDesigner.Runtime.Tasks.TaskStatus.Inactive)
            {
                tree.EnableBehavior();
            }
        }

        public override AiPlayerTurnResult Tick(AiPlayer player)
        {
            BehaviourTreeAiPlayerBrainState state = player.GetState<BehaviourTreeAiPlayerBrainState>();
            BehaviorTree tree = state.tree;
            switch (tree.ExecutionStatus)
            {
                case BehaviorDesigner.Runtime.Tasks.TaskStatus.Inactive:
                    return AiPlayerTurnResult.IDLE;

                case BehaviorDesigner.Runtime.Tasks.TaskStatus.Running:
                    // Advances the running tree by one step on each call.
                    BehaviorManager.instance.Tick(tree);
                    return AiPlayerTurnResult.THINKING;

                case BehaviorDesigner.Runtime.Tasks.TaskStatus.Success:
                case BehaviorDesigner.Runtime.Tasks.TaskStatus.Failure:
                    tree.DisableBehavior();
                    // Resetting the status makes later Ticks report IDLE until TakeTurn enables
                    // the tree again.
                    tree.ExecutionStatus = BehaviorDesigner.Runtime.Tasks.TaskStatus.Inactive;
                    return AiPlayerTurnResult.DONE;

                default:
                    throw new InvalidOperationException();
            }
        }
    }
}
