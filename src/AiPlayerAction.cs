/*
 * Base for the AI behaviour tree actions: the framework's parameterless OnUpdate hands the shared
 * brain state to each subclass's own OnUpdate.
 */
using BehaviorDesigner.Runtime.Tasks;
namespace ProjectAutomata {
	public abstract class AiPlayerAction : Action {
		public SharedBehaviourTreeAiPlayerBrainState state;

		protected abstract TaskStatus OnUpdate(BehaviourTreeAiPlayerBrainState state);

		public override TaskStatus OnUpdate() {
			return OnUpdate(state.Value);
		}
	}
}
