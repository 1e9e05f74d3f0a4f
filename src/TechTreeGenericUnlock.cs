/*
 * A tech-tree unlock asset with no effect of its own beyond notifying users. Unlock asks the
 * TechTreeManager singleton for every user of the unlocking agent and passes each one through
 * OnTechTreeUserRegistered. Both that path and a direct call to that hook end in the user's
 * OnGenericUnlock with this asset.
 */
namespace ProjectAutomata
{
	[global::UnityEngine.CreateAssetMenu(fileName = "New Generic Unlock", menuName = "Rise of Industry/Tech Tree/Unlocks/Generic Unlock")]
	public class TechTreeGenericUnlock : TechTreeUnlock
	{
		[global::UnityEngine.Header("Unlock info")]
		[global::ProjectAutomata.GameDataObjectProperty(typeof(global::ProjectAutomata.TechTreeGenericUnlock), null)]
		public global::ProjectAutomata.TechTreeGenericUnlock[] overrides;

		public override void Unlock(global::ProjectAutomata.TechTreeAgent unlocker)
		{
			// The manager singleton must already exist when Unlock runs.
			global::System.Collections.Generic.IEnumerable<global::ProjectAutomata.TechTreeUser> usersForAgent = global::ProjectAutomata.ManagerBehaviour<global::ProjectAutomata.TechTreeManager>.instance.GetUsersForAgent(unlocker);
			foreach (global::ProjectAutomata.TechTreeUser item in usersForAgent)
			{
				OnTechTreeUserRegistered(item, unlocker);
			}
		}

		public override void OnTechTreeUserRegistered(global::ProjectAutomata.TechTreeUser user, global::ProjectAutomata.TechTreeAgent unlocker)
		{
			user.OnGenericUnlock(this);
		}
	}
}
