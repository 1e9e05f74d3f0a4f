/*
 * Defines an asset-stored analysis item with its overall processing type, UI label and item type.
 */
using UnityEngine;

namespace ProjectAutomata
{
	public class AnalysisItemDefinition : ScriptableObject
	{
		public AnalysisItemOverallProcessingType processingType;

		public string uiLabel;

		public AnalysisItemType type;
	}
}
