/*
 * Holds the data for one objective or event row; ScenarioPanelViewModel fills it, and index points
 * back into the scenario manager's objective or permanent-event list.
 */
using UnityEngine;

namespace ProjectAutomata
{
	public class ScenarioComponentEntryUIView
	{
		public int index { get; set; }
		public float progress { get; set; }
		public float constraintProgress { get; set; }
		public string description { get; set; }
		public string status { get; set; }
		public string constraintStatus { get; set; }
		public SVGImporter.SVGAsset icon { get; set; }
		public Color color { get; set; }
		public bool completed { get; set; }
		public bool optional { get; set; }
	}
}
