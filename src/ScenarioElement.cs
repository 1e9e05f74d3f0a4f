/*
 * Base for scenario elements such as objectives: each computes a score and by default takes its
 * description, icon and status text from its category.
 */
using UnityEngine;
using SVGImporter;

namespace ProjectAutomata
{
	public abstract class ScenarioElement : ScriptableObject
	{
		[GameDataObjectProperty(typeof(ScenarioCategory))]
		public ScenarioCategory category;

		public abstract int CalculateScore();

		public virtual string GetDescription()
		{
			return category.uiDescriptionFormat;
		}

		public virtual SVGAsset GetIcon()
		{
			return category?.svgIcon;
		}

		public virtual string GetStatus()
		{
			return !category ? string.Empty : category.uiStatusFormat;
		}

		public virtual bool pollingEnabled => false;
	}
}
