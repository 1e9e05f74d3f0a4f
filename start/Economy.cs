using System;
using System.Collections.Generic;
using System.Linq;
using ProjectAutomata;
using TMPro;
using UnityEngine;
using static Start.Scenes;

namespace Start
{
	/// <summary>
	/// The economy's part of the game scene: the shop that towns build for each tier, the needs of the town tier, the budget's categories,
	/// the money manager's bill categories, and the town, loans and budget panels with the game's own view models.
	/// </summary>
	public static class Economy
	{
		static UIGraphLine linePrefab;

		/// <summary>Once a process, after the base content: what refers to it and has no content model.</summary>
		public static void Register()
		{
			// Towns of every tier build the grocer; the town tier needs bread to be reached.
			Shop grocer = Data<Building>("grocer").GetComponent<Shop>();
			grocer.settlementTypes = new List<SettlementType> { Data<SettlementType>("town") };
			grocer.settlementTiers = GameData.instance.GetAssets<SettlementTier>();
			// The market comes with the town tier: the shop that the town's advancement builds.
			Shop market = Data<Building>("market").GetComponent<Shop>();
			market.settlementTypes = grocer.settlementTypes;
			market.settlementTiers = new List<SettlementTier> { Data<SettlementTier>("town") };
			Data<SettlementTier>("town").neededProducts = new[] { new SettlementTier.RandomProductAmount { product = Data<ProductDefinition>("bread"), amountRange = new RangedInt(5, 10) } };

			GameObject line = EngineLoop.NewPrefab("GraphLine");
			line.AddComponent<RectTransform>();
			line.AddComponent<UILineRenderer>();
			linePrefab = line.AddComponent<UIGraphLine>();

			// Towns house their people: the urban planner asks for houses as the town grows (its growth need), and the first ones at
			// the initial build; a house holds its tier's capacity. The village tier starts at no people, the town tier within reach.
			BuildingCategory residential = Asset<BuildingCategory>("residential", c => c.categoryName = "Residential");
			DataCategory townBuildings = Asset<DataCategory>("townbuildings", c => c.categoryName = "Town");
			GameData.instance.RegisterObject(residential);
			GameData.instance.RegisterObject(townBuildings);
			Building house = Data<Building>("house");
			house.gameObject.AddComponent<ResidentialBuilding>();
			house.category = residential;
			Data<Building>("towncenter").category = grocer.building.category = townBuildings;
			market.building.category = townBuildings;
			Data<SettlementResidentialPrefabCollection>("houses").prefabs.Add(house);
			Data<SettlementTier>("village").threshold = new RangedInt(0, 0);
			Data<SettlementTier>("town").threshold = new RangedInt(2000, 3000);
			Data<SettlementConfig>("townconfig").needs = new SettlementNeed[] { Data<SettlementGrowthNeed>("growth") };
			GameObject settlement = Data<Settlement>("settlement").gameObject;
			SettlementUrbanPlanner planner = settlement.AddComponent<SettlementUrbanPlanner>();
			planner.residentialCategory = residential;
			planner.housesTag = Data<BuildingTag>("houses");
			settlement.AddComponent<ResidentialBlockPlanner>();
			settlement.AddComponent<UrbanAreaInitialBuilder>();

			// Towns lend money and are paid back, through their money agent.
			if (!Data<Settlement>("settlement").GetComponent<MoneyAgent>()) Data<Settlement>("settlement").gameObject.AddComponent<MoneyAgent>().infiniteMoney = true;

			// The budget's income and expense categories, the overview's categories.
			TotalBudgetCategoryInfo income = Asset<TotalBudgetCategoryInfo>("income", c => { c.categoryName = "Income"; c.orderIndex = 0; });
			TotalBudgetCategoryInfo expenses = Asset<TotalBudgetCategoryInfo>("expenses", c => { c.categoryName = "Expenses"; c.orderIndex = 1; });
			UnityEngine.Object[] assets = { income, expenses,
				Entry("sales", "Sales", "trade", income, false, 0), Entry("loanstaken", "Loans taken", "loans", income, false, 1),
				Entry("loanspaid", "Loans paid", "loans", expenses, true, 0),
				Entry("contractsincome", "Contracts", "contracts", income, false, 2), Entry("contractspaid", "Contracts", "contracts", expenses, true, 2),
				Asset<MoneyOverviewCategory>("salesoverview", c => { c.displayName = "Sales"; c.type = MoneyOverviewCategory.Type.REOCCURRING; c.billCategories = new List<MoneyBillCategory> { Data<MoneyBillCategory>("trade") }; }),
				Asset<MoneyOverviewCategory>("loansoverview", c => { c.displayName = "Loans"; c.type = MoneyOverviewCategory.Type.ONE_TIME; c.billCategories = new List<MoneyBillCategory> { Data<MoneyBillCategory>("loans") }; }) };
			foreach (UnityEngine.Object asset in assets)
				GameData.instance.RegisterObject(asset);
			// Upkeep, where the content has its category (the buildings' upkeep, data/base/content/prod-upkeep.json).
			if (Data<MoneyBillCategory>("upkeep"))
				GameData.instance.RegisterObject(Entry("upkeeppaid", "Upkeep", "upkeep", expenses, true, 1));
			Trade.Register();

			// The town's tab of the town center's panel (start/Contracts.cs makes the panel), first among its tabs: the settlement's module.
			GameObject tab = EngineLoop.NewPrefab("TownTab");
			tab.AddComponent<RectTransform>();
			BuildingPanelModule module = tab.AddComponent<BuildingPanelModule>();
			module.moduleName = "Town";
			module.uiOrder = -1;
			module.typeRules = new List<BuildingPanelModule.ModuleTypeRule> { new BuildingPanelModule.ModuleTypeRule { typeName = typeof(TownCenter).FullName, onlyPlayerOwned = false } };
			module.prefabRules = new List<BuildingPanelModule.ModulePrefabRule>();
			tab.AddComponent<SettlementUiViewModel>().shopTag = Data<BuildingTag>("shop");
			Lines(tab, go => TownLines(go.GetComponentInParent<BuildingPanelViewModel>(), go.GetComponent<SettlementUiViewModel>()));
			GameData.instance.RegisterObject(module);
		}

		static IEnumerable<string> TownLines(BuildingPanelViewModel panel, SettlementUiViewModel town) => new[] { panel.settlementName, "Tier " + panel.settlementTier,
			"Population " + town.population + " in " + town.settlement.buildings.houses.Count() + " houses", town.prosperity, "Needs " + string.Join(", ", town.seekedProduct.Select(p => p.productName)),
			"Shops " + string.Join(", ", town.settlement.buildings.shops.Select(b => b.buildingName)) };

		internal static TotalBudgetEntry Entry(string name, string title, string category, TotalBudgetCategoryInfo parent, bool expense, int order) =>
			Asset<TotalBudgetEntry>(name, e => { e.entryName = title; e.category = Data<MoneyBillCategory>(category); e.parent = parent; e.isExpense = expense; e.orderIndex = order; e.color = expense ? Color.red : Color.green; });

		/// <summary>The scene's economy: the bill categories of the money manager, the loans and budget panels opened from the HUD.</summary>
		public static void Setup(GameObject managers, GameObject actors, GameObject hud)
		{
			// The player's bills are kept for the budget.
			Set(actors.transform.Find("Player").GetComponent<MoneyAgent>(), "_keepsHistoricalData", true);
			MoneyManager money = managers.GetComponentInChildren<MoneyManager>(true);
			money.productTradeCategory = Data<MoneyBillCategory>("trade");
			Trade.Setup(actors, hud);

			// Loans: the open loans with a repay button each, the towns' offers, the confirmation popup.
			GameObject loans = Child("LoansPanel", hud, false);
			LoansPanelUIViewModel loansView = loans.AddComponent<LoansPanelUIViewModel>();
			Set(loansView, "_settlementLoanTemplate", Data<LoanInfo>("settlementloan"));
			Set(loansView, "_minimumAmount", 100000f);
			Set(loansView, "_minimumDuration", 12);
			UIButton("Loans", hud, () => loans.SetActive(!loans.activeSelf));
			Lines(loans, _ => loansView.loans.Select(l => $"{l.title}: {l.amount} left, {l.monthlyPayment} a month, {l.aprString}%")
				.Concat(loansView.settlementLoansPanelVisible ? loansView.availableSettlementLoans.Select(o => $"Offer {o.settlementName}: up to {o.amountString}, {o.aprString}%") : new string[0])
				.Concat(loansView.confirmLoanPopupVisible ? new[] { $"Take {loansView.selectedLoan.selectedAmountString} from {loansView.selectedLoan.settlementName} over {loansView.selectedLoan.selectedDuration} months?" } : new string[0])
				.Append(loansView.canTakeNewLoan ? "New loans possible" : "No new loans"));
			for (int i = 0; i < 3; i++)
			{
				int slot = i;
				UIButton("Repay" + (i + 1), loans, () => loansView.loans[slot].Repay());
				UIButton("Offer" + (i + 1), loans, () => loansView.BeginTakeLoan(loansView.availableSettlementLoans[slot]));
			}
			UIButton("Offers", loans, loansView.ToggleSettlementLoansPanel);
			UIButton("TakeLoan", loans, loansView.ConfirmTakeLoan);
			UIButton("CancelLoan", loans, loansView.CancelTakeLoan);

			// Budget: income and expenses by bill category over the period chosen on the timeline, drawn on the graph.
			GameObject budget = Child("BudgetPanel", hud, false);
			budget.AddComponent<RectTransform>();
			TotalBudgetViewModel screen = budget.AddComponent<TotalBudgetViewModel>();
			screen.OnModelSelected = new BaseBudgetPanelScreen.BudgetDataUpdatedEvent();
			screen.OnScreenVisible = new BaseBudgetPanelScreen.BudgetScreenVisibleEvent();
			GameObject graphObject = Child("Graph", budget);
			graphObject.AddComponent<RectTransform>();
			UIGraph graph = graphObject.AddComponent<UIGraph>();
			graph._verticalLinesGenerator = graph._horizontalLinesGenerator = ScriptableObject.CreateInstance<UIGraphFixedGridLinesGenerator>();
			graph.linePrefab = linePrefab;
			BudgetGraphViewModel graphView = budget.AddComponent<BudgetGraphViewModel>();
			graphView.graphInfo = new[] { new BudgetGraphViewModel.GraphInfo { graph = graph, entryType = BudgetViewModelEntry.EntryType.Currency } };
			BudgetTimelineViewModel timeline = budget.AddComponent<BudgetTimelineViewModel>();
			timeline.OnTimelineChanged = new BudgetTimelineViewModel.TimelineChangeEvent();
			timeline.timeSizeElements = new[] { new BudgetTimelineViewModel.TimelineSizeElement { months = 3, title = "3 months" },
				new BudgetTimelineViewModel.TimelineSizeElement { months = 12, title = "12 months" }, new BudgetTimelineViewModel.TimelineSizeElement { title = "All", isAllMonths = true } };
			timeline.OnTimelineChanged.AddListener(screen.SetDataPeriod);
			timeline.OnTimelineChanged.AddListener(graphView.SetDataPediod);
			screen.OnModelSelected.AddListener(graphView.SetBudgetEntries);
			List<BudgetVMEntryCollection> shown = new List<BudgetVMEntryCollection>();
			screen.OnModelSelected.AddListener(collections => shown = collections);
			foreach (BudgetTimelineViewModel.TimelineSizeElement element in timeline.timeSizeElements)
				UIButton(element.title.Replace(" ", ""), budget, element.ToggleEnabled);
			UIButton("Budget", hud, () => { budget.SetActive(!budget.activeSelf); if (budget.activeSelf) screen.Show(); else screen.Hide(); });
			Lines(budget, _ => shown.SelectMany(c => c.entries.Select(e => $"{c.name} {e.name}: {e.aggregatedDataString}"))
				.Append("Graph " + (graph.gameObject.activeSelf ? $"{graph.verticalRange.minValue:0}..{graph.verticalRange.maxValue:0}" : "empty")));
		}

		// What the panels' list rows show: labels under a "Lines" child, rewritten each frame from the view models.
		// (kept by the panel's name, as a copy of the panel keeps the name but no delegate).
		static readonly Dictionary<string, Func<GameObject, IEnumerable<string>>> lineTexts = new Dictionary<string, Func<GameObject, IEnumerable<string>>>();

		internal static void Lines(GameObject panel, Func<GameObject, IEnumerable<string>> texts)
		{
			lineTexts[panel.name] = texts;
			Child("Lines", panel).AddComponent<LinesView>().panel = panel.name;
		}

		class LinesView : MonoBehaviour
		{
			public string panel;
			readonly List<TextMeshProUGUI> labels = new List<TextMeshProUGUI>();

			void LateUpdate()
			{
				string[] lines = lineTexts[panel](transform.parent.gameObject).ToArray();
				while (labels.Count < lines.Length)
					labels.Add(Label("Line" + labels.Count, gameObject));
				for (int i = 0; i < labels.Count; i++)
				{
					labels[i].gameObject.SetActive(i < lines.Length);
					if (i < lines.Length) labels[i].text = lines[i];
				}
			}
		}

		static void Set(object o, string field, object value) => GameScene.Set(o, field, value);
	}
}
