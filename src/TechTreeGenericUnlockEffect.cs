/*
 * A component that ties a list of effect actions to one generic unlock and forwards to each action
 * in array order. The actions are either applied to a game object or used to restore an instance's
 * affected values from its prefab.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectAutomata
{
	public class TechTreeGenericUnlockEffect : MonoBehaviour
	{
		[global::ProjectAutomata.GameDataObjectProperty(typeof(global::ProjectAutomata.TechTreeGenericUnlock), null)]
		public global::ProjectAutomata.TechTreeGenericUnlock genericUnlock;

		[FormerlySerializedAs("_actions")]
		public global::ProjectAutomata.TechTreeGenericUnlockEffectAction[] actions;

		public void RevertAllAffectedFieldsAndProperties(global::UnityEngine.GameObject prefab, global::UnityEngine.GameObject instance)
		{
			global::ProjectAutomata.TechTreeGenericUnlockEffectAction[] array = actions;
			foreach (global::ProjectAutomata.TechTreeGenericUnlockEffectAction techTreeGenericUnlockEffectAction in array)
			{
				// Errors are not suppressed on revert. A missing component is still logged unless
				// that action sets ignoreIfComponentIsNotFound.
				techTreeGenericUnlockEffectAction.RevertAllAffectedFieldsAndProperties(prefab, instance, false);
			}
		}

		public void Execute(global::UnityEngine.GameObject go, bool supressErrors = false)
		{
			global::ProjectAutomata.TechTreeGenericUnlockEffectAction[] array = actions;
			foreach (global::ProjectAutomata.TechTreeGenericUnlockEffectAction techTreeGenericUnlockEffectAction in array)
			{
				// Each action finds its own components on go. An action that finds no match only
				// logs and returns, so later actions still run.
				techTreeGenericUnlockEffectAction.Execute(go, supressErrors);
			}
		}
	}
}
