using ProjectAutomata;
using UnityEngine;
using static Start.Scenes;

namespace Start
{
	/// <summary>
	/// Pollution's polluters and effects beside the mine (start/World.cs): the farm pollutes its ground while it works; a field on
	/// polluted ground grows nothing (its harvester's efficiency drops by a step for each polluted tile, and a field has one), and the
	/// help tells the player the first time; a house on polluted ground dies. The field's and the house's owners (the player, the town)
	/// judge their buildings at each day's end through their pollution effects handler.
	/// </summary>
	public static class Pollution
	{
		/// <summary>Once per process, after the base content is loaded.</summary>
		public static void Register()
		{
			PolluterBuilding polluter = Data<ProjectAutomata.Building>("farm").gameObject.AddComponent<PolluterBuilding>();
			polluter.pollutionRate = 1f;
			polluter.aiPollutionFactor = 1f;
			polluter._updateRate = 1f;
			polluter.efficiencyFormula = Data<Formula>("pollution");
			HarvesterPollutionEffect field = Data<ProjectAutomata.Building>("field").gameObject.AddComponent<HarvesterPollutionEffect>();
			field.pollutionThreshold = 0.5f;
			field.pollutionEfficiencyReduction = 1f;
			Data<ProjectAutomata.Building>("house").gameObject.AddComponent<ResidentialBuildingPollutionEffect>();
			Data<Settlement>("settlement").gameObject.AddComponent<PollutionEffectsHandler>();
			HelpInfo polluted = Scenes.Asset<HelpInfo>("pollutedfield", i => { i._category = Data<HelpCategory>("help"); i.info = "A field on polluted ground grows nothing."; i.guid = "pollutedfield"; });
			GameData.instance.RegisterObject(polluted);
			GameData.instance.RegisterObject(Scenes.Asset<PollutionEfficiencyCriticalCondition>("pollutedfieldhelp", c => { c.info = polluted; c.humanOnly = true; }));
		}
	}
}
