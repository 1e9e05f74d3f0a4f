/*
 * Picks the most urgent product goal that is not yet satisfied and stores it in result. It fails
 * when there are no goals or every goal is satisfied. It works on a pooled copy sorted by urgency
 * and returns that copy to the pool on both paths.
 */
using System;
using BehaviorDesigner.Runtime.Tasks;
namespace ProjectAutomata {
	[TaskCategory("Rise of Industry")]
	[TaskName("Choose Product Goal")]
	public class ChooseProductGoalAction : AiPlayerAction {
		public SharedAiProductGoal result;

		protected override TaskStatus OnUpdate(BehaviourTreeAiPlayerBrainState state) {
			var player = state.player;
			var candidates = ListPool<AiProductGoal>.Get(state.productGoals);
			// Comparing y to x sorts the highest urgency first.
			candidates.Sort((x, y) => y.GetUrgency(player).CompareTo(x.GetUrgency(player)));
			foreach (var candidate in candidates) {
				if (!candidate.IsSatisfied(player)) {
					result.Value = candidate;
					ListPool<AiProductGoal>.Return(candidates);
					return TaskStatus.Success;
				}
			}
			ListPool<AiProductGoal>.Return(candidates);
			return TaskStatus.Failure;
		}
	}
}
