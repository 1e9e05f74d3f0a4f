/*
 * Holds recipe filter data: a match-all flag and listed recipes, plus the inherited amount.
 */
using UnityEngine;

namespace ProjectAutomata
{
	[System.Serializable]
	public class WorldEventRecipeFilter : WorldEventEffectFilterWithAmount
	{
		public bool fromAll;
		[GameDataObjectProperty(typeof(Recipe))]
		public Recipe[] fromRecipes;
	}
}
