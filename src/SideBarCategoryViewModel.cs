/*
 * Base for side-bar entries: a selection flag plus name, icon and sub-element count supplied by
 * subclasses; Update is an empty hook by default.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ProjectAutomata
{
	public abstract class SideBarCategoryViewModel
	{
		public bool isSelected { get; set; }

		public abstract string elementName { get; }

		public abstract SVGImporter.SVGAsset svgIcon { get; }

		public abstract int subElementsCount { get; }

		public virtual void Update()
		{
		}
	}
}
