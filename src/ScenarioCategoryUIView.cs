/*
 * Groups scenario entry rows under one category with a display name and a minimized flag that
 * ToggleMinimized flips.
 */
using System.Collections.Generic;

namespace ProjectAutomata
{
	public class ScenarioCategoryUIView
	{
		public ScenarioCategory category { get; set; }
		public string name { get; set; }
		public List<ScenarioComponentEntryUIView> elements = new List<ScenarioComponentEntryUIView>();
		public bool minimized { get; set; }

		public void ToggleMinimized()
		{
			minimized = !minimized;
		}
	}
}
