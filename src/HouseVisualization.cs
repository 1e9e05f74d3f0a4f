/*
 * Picks a house model at random from either the corner list or the central list and stores its
 * index, so a loaded game rebuilds the same model. The chosen prefab is instantiated as a child of
 * the building.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
	[SavegameEntityComponent]
	public class HouseVisualization : UrbanBuildingVisualization
	{
		protected override GameObject GetVisualizationPrefab()
		{
			List<GameObject> visualizations = this.GetVisualizations(this._corner);
			this._visualizationIndex = UnityEngine.Random.Range(0, visualizations.Count);
			return visualizations[this._visualizationIndex];
		}

		protected override GameObject GetSavegameVisualizationPrefab()
		{
			List<GameObject> visualizations = this.GetVisualizations(this._corner);
			// An index outside the current list is logged and replaced with 0 instead of throwing.
			if (this._visualizationIndex < 0 || this._visualizationIndex >= visualizations.Count)
			{
				Debug.LogError(string.Format("Invalid visualization index {0}.", this._visualizationIndex));
				this._visualizationIndex = 0;
			}
			return visualizations[this._visualizationIndex];
		}

		protected override GameObject GetVisualizationRuntimeInstance(GameObject visualizationPrefab)
		{
			return UnityEngine.Object.Instantiate<GameObject>(visualizationPrefab, base.transform);
		}

		private List<GameObject> GetVisualizations(bool corner)
		{
			List<GameObject> list;
			// A corner building falls back to the central list when no corner models are set. If
			// the chosen list is empty, the method throws.
			if (corner && this.cornerVisualizations.Count > 0)
			{
				list = this.cornerVisualizations;
			}
			else
			{
				list = this.centralVisualizations;
			}
			if (list.Count == 0)
			{
				throw new InvalidOperationException();
			}
			return list;
		}

		public List<GameObject> centralVisualizations;

		public List<GameObject> cornerVisualizations;

		[SavegameSerialized]
		private int _visualizationIndex;
	}
}
