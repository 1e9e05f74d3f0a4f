using UnityEngine;

namespace ProjectAutomata {
	/// <summary>
	/// Names the child object that holds a building's visuals.
	/// </summary>
	public class BuildingVisuals : BuildingBehaviour {
		public GameObject visualization;
	}
}
