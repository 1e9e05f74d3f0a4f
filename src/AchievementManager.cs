namespace ProjectAutomata
{
	/// <summary>
	/// Stand-in for the platform achievements, which are not rebuilt: it only keeps whether
	/// achievements are enabled for the running game, and never unlocks or grants any.
	/// </summary>
	public class AchievementManager : ManagerBehaviour<AchievementManager>
	{
		public bool achievementsEnabled;
	}
}
