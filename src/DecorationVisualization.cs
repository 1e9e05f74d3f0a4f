/*
 * Returns the single visualization object assigned to the component in every case, so that
 * existing object is rotated and positioned in place rather than a copy being instantiated.
 */
using UnityEngine;

namespace ProjectAutomata
{
	[SavegameEntityComponent]
	public class DecorationVisualization : UrbanBuildingVisualization
	{
		protected override GameObject GetVisualizationPrefab()
		{
			return this.visualization;
		}

		protected override GameObject GetSavegameVisualizationPrefab()
		{
			return this.visualization;
		}

		protected override GameObject GetVisualizationRuntimeInstance(GameObject visualizationPrefab)
		{
			return this.visualization;
		}

		public GameObject visualization;
	}
}
