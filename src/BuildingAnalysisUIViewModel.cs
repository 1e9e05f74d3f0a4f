/*
 * Holds one display row per analysis item of the current building and refreshes each row's
 * last-month and overall values every frame. Update builds the row array on the first frame a
 * BuildingAnalysis is available, then calls AnalysisItem.Update on every row, whose string
 * properties format the values by item type.
 */
using UnityEngine;
using System.Linq;

namespace ProjectAutomata {
	public class BuildingAnalysisUIViewModel : BuildingPanelModuleViewModel {

		// Fields
		private LazyComponentRef<BuildingAnalysis> _analysis;

		public BuildingAnalysisUIViewModel.AnalysisItem[] items = new AnalysisItem[0];

		// Nested Types
		public class AnalysisItem {
			public AnalysisItemDefinition itemDef;
			public double lastMonth;
			public double overall;

			// Properties
			public string label {
				get {
					return itemDef.uiLabel;
				}
			}

			public string lastMonthStr {
				get {
					return GetString(lastMonth);
				}
			}

			public string overallStr {
				get {
					return GetString(overall);
				}
			}

			// Constructors
			public AnalysisItem(AnalysisItemDefinition itemDef) {
				this.itemDef = itemDef;
			}

			// Methods
			public void Update(BuildingAnalysis analysis) {
				lastMonth = analysis.GetLastMonthValue(itemDef);
				overall = analysis.GetOverallValue(itemDef);
			}

			/// <summary>
			/// AMOUNT keeps up to two decimals (3.14159 gives "3.14", 2.0 gives "2"), PERCENTAGE
			/// truncates to an integer (45.9 gives "45%"), CURRENCY goes through Currency.ToString
			/// in AUTO format.
			/// </summary>
			private string GetString(double value) {
				switch(itemDef.type) {
					case AnalysisItemType.AMOUNT:
						return value.ToString("0.##");
					case AnalysisItemType.PERCENTAGE:
						return string.Format("{0}%", (int)value);
					case AnalysisItemType.CURRENCY:
						return Currency.ToString(value, CurrencyFormat.AUTO);
					default:
						return value.ToString();
				}
			}
		}

		// Properties
		public BuildingAnalysis analysis {
			get {
				// Returns null when no building is assigned or it has been destroyed.
				if(!building) {
					return null;
				}
				return _analysis.Get(building);
			}
		}

		// Methods
		private void Update() {
			// Rows are rebuilt while the array is empty, so an analysis with no item definitions
			// is queried again every frame.
			if(items == null || items.Length <= 0) {
				if(!analysis) {
					return;
				}
				items = (from itemDef in analysis.GetAllAnalysisItemDefs()
				select new AnalysisItem(itemDef) {
					itemDef = itemDef
				}).ToArray();
				// init
				foreach(AnalysisItem item in items) {
					item.Update(analysis);
				}
			} else {
				// update
				foreach(AnalysisItem item in items) {
					item.Update(analysis);
				}
			}
		}
	}
}
