/*
 * Unlocks, by spending tech points, each free unlock in the AI personality that the player's tech
 * tree agent has not unlocked yet. Items already unlocked are skipped, and the task always
 * succeeds.
 */
using BehaviorDesigner.Runtime.Tasks;

namespace ProjectAutomata {
	[TaskCategory("Rise of Industry")]
	[TaskName("Free Unlocks")]
	public class FreeUnlocksAction : AiPlayerAction {
		protected override TaskStatus OnUpdate(BehaviourTreeAiPlayerBrainState state) {

			var techTreeAgent = state.player.Get<ITechTreeAgent>();
			foreach (var unlock in state.personality.freeUnlocks) {
				if (!techTreeAgent.IsUnlocked(unlock)) {
					techTreeAgent.UnlockSpendingPoints(unlock);
				}
			}
			return TaskStatus.Success;
		}
	}
}
