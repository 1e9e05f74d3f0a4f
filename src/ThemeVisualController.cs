/*
 * Replaces the hover-state colors with the current theme's variation 0 for type before the base
 * setup runs.
 */
using UnityEngine;

namespace ProjectAutomata
{
	public class ThemeVisualController : VisualController
	{
		protected new void Awake()
		{
			Theme theme = GameOptions.theme;
			if (theme)
			{
				UIColorVariationProvider uicolorProvider = theme.GetUIColorProvider(this.type);
				if (uicolorProvider != null)
				{
					UIColorVariation variation = uicolorProvider.GetVariation(0, null);
					this.NormalColor = variation.normal;
					this.HoverColor = variation.hover;
					this.ClickColor = variation.click;
				}
			}
			// The colors are assigned before base.Awake so that setup sees the theme values.
			base.Awake();
		}

		public string type;
	}
}
