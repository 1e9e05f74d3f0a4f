/*
 * Presents a settlement as a side-bar entry: its name, a supplied icon and its shops as
 * sub-elements.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
	public class SettlementSideBarCategory : SideBarCategoryViewModel
	{
		public SettlementSideBarCategory(SettlementBase settlement, SVGImporter.SVGAsset icon)
		{
			this._icon = icon;
			this._settlement = settlement;
		}

		public override string elementName
		{
			get
			{
				return this._settlement.settlementName;
			}
		}

		public override int subElementsCount
		{
			get
			{
				// A settlement with no shop list counts as zero sub-elements rather than throwing.
				List<Shop> shops = this._settlement.buildings.shops;
				return (shops != null) ? shops.Count : 0;
			}
		}

		public override SVGImporter.SVGAsset svgIcon
		{
			get
			{
				return this._icon;
			}
		}

		public List<Shop> shops
		{
			get
			{
				return this._settlement.buildings.shops;
			}
		}

		private SVGImporter.SVGAsset _icon;

		private SettlementBase _settlement;
	}
}
