/*
 * Supplies the hover-tooltip base with content from a new InfoText prefab instance: the child Text
 * named Headline gets the upper-cased headline and the one named Text gets the text field.
 */
using UnityEngine;
using UnityEngine.UI;
namespace ProjectAutomata;
public class OpenInfoTooltipOnHover : OpenTooltipBase
{
	[Header("Static info")]
	public string headline;
	[Multiline]
	public string text;
	protected override GameObject PrepareContent()
	{
		GameObject gameObject = Object.Instantiate(Tooltip.LoadContentPrefab("InfoText"));
		// Only direct children are visited, so any deeper Text component is left unchanged.
		foreach (Transform item in gameObject.transform)
		{
			Text component = item.GetComponent<Text>();
			if (component != null)
			{
				if (component.gameObject.name.Equals("Headline"))
				{
					component.text = headline.ToUpper();
				}
				else if (component.gameObject.name.Equals("Text"))
				{
					component.text = text;
				}
			}
		}
		return gameObject;
	}
}
