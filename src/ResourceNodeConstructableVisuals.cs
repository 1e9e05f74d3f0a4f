/*
 * Shows the under-construction variation while a constructable node is still building, then swaps
 * to the regular variation when construction completes; nodes already finished use the regular one
 * from the start.
 */
using UnityEngine;

namespace ProjectAutomata {
	public class ResourceNodeConstructableVisuals : ResourceNodeVisuals {
		[GameDataObjectProperty(typeof(VariationCategory))]
		public VariationCategory beingConstructedVisualizationsCategory;

		private int _tileIndex;

		public override void Initialize(ResourceNode node, int tileIndex) {
			_tileIndex = tileIndex;

			visualizationsCategory = beingConstructedVisualizationsCategory;
			var constructing = node as ResourceNodeConstructable;
			if (constructing) {
				if (!constructing.canBeHarvested) {
					constructing.OnConstructionCompleted.AddListener(ConstructionCompleted);
				} else {
					visualizationsCategory = null;
				}
			}

			base.Initialize(node, tileIndex);
		}

		/// <summary>
		/// Tears down the construction visual and rebuilds with a null category, reusing the stored
		/// tile index.
		/// </summary>
		private void ConstructionCompleted(ResourceNode node) {
			Clear();
			visualizationsCategory = null;
			base.Initialize(node, _tileIndex);
		}
	}
}
