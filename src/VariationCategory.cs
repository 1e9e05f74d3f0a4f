using UnityEngine;

namespace ProjectAutomata
{
	/// <summary>
	/// Names a group of variations, for example the look of a resource node while it is being
	/// built.
	/// </summary>
	[CreateAssetMenu(fileName = "New Variation Category", menuName = "Variations/Variation Category")]
	public class VariationCategory : ScriptableObject
	{
	}
}
