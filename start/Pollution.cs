using ProjectAutomata;
using UnityEngine;

namespace Start
{
	/// <summary>
	/// What pollution does where it lies (the mine, its polluter, in start/World.cs): a field on polluted ground yields less (its
	/// harvester's efficiency drops by a step for each polluted tile), a house on polluted ground dies, judged each day's end by the
	/// pollution effects handler of the field's or the house's owner.
	/// </summary>
	public static class Pollution
	{
		static T Data<T>(string name) where T : Object => GameData.instance.GetAsset<T>(name);

		/// <summary>Once per process, after the base content is loaded.</summary>
		public static void Register()
		{
			HarvesterPollutionEffect field = Data<ProjectAutomata.Building>("field").gameObject.AddComponent<HarvesterPollutionEffect>();
			field.pollutionThreshold = 0.5f;
			field.pollutionEfficiencyReduction = 0.5f;
			Data<ProjectAutomata.Building>("house").gameObject.AddComponent<ResidentialBuildingPollutionEffect>();
			Data<Settlement>("settlement").gameObject.AddComponent<PollutionEffectsHandler>();
		}
	}
}
