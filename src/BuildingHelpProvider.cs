/*
 * Chooses which help entry to show for a building: when showAIControlInfo is set and the building
 * belongs to someone other than the local player, the shared AI-controlled entry replaces help.
 */
using UnityEngine;

namespace ProjectAutomata
{
	public class BuildingHelpProvider : MonoBehaviour, IHelpProvider
	{
		[GameDataObjectProperty(typeof(HelpInfo))]
		public HelpInfo help;

		public bool showAIControlInfo;

		private LazyComponentRef<Building> _building;

		public HelpInfo GetHelp()
		{
			if (this.showAIControlInfo)
			{
				Building building = this._building.Get(this);
				if (building && building.GetOwner() != Player.localPlayer)
				{
					return ManagerBehaviour<HelpManager>.instance.aiControlledBuilding;
				}
			}
			return this.help;
		}
	}
}
