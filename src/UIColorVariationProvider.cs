using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
	/// <summary>
	/// The colours of a UI element in each of its states.
	/// </summary>
	[Serializable]
	public struct UIColorVariation
	{
		public Color normal;
		public Color hover;
		public Color click;
		public Color active;
		public Color inactive;
		public Color disabled;
	}

	/// <summary>
	/// The colour variations of a theme for the UI elements that name key; the seed picks one.
	/// </summary>
	[Serializable]
	public class UIColorVariationProvider : IVariationProvider<UIColorVariation>
	{
		public string key;
		public List<UIColorVariation> variations = new List<UIColorVariation>();

		public UIColorVariation GetVariation(int seed = 0, VariationCategory category = null)
		{
			return variations.Count == 0 ? default(UIColorVariation) : variations[Mathf.Abs(seed) % variations.Count];
		}
	}
}
