/*
 * Colors a Graphic once at Start from the current theme's provider for type, using variation 0.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ProjectAutomata
{
	public class SimpleThemeVisualController : MonoBehaviour
	{
		private void Reset()
		{
			// Reset fills graphic from this object so a newly added component is wired up.
			if (!this.graphic)
			{
				this.graphic = base.GetComponent<Graphic>();
			}
		}

		private void Start()
		{
			Theme theme = GameOptions.theme;
			if (theme)
			{
				UIColorVariationProvider uicolorProvider = theme.GetUIColorProvider(this.type);
				if (uicolorProvider != null)
				{
					UIColorVariation variation = uicolorProvider.GetVariation(0, null);
					// useDisabled takes precedence over everything; otherwise useActive picks
					// active, or inactive when swapActive is set, and plain normal is the
					// fallback.
					this.graphic.color = ((!this.useDisabled) ? ((!this.useActive) ? variation.normal : ((!this.swapActive) ? variation.active : variation.inactive)) : variation.disabled);
				}
			}
		}

		public string type;

		public bool useActive;

		public bool swapActive;

		public bool useDisabled;

		public Graphic graphic;
	}
}
