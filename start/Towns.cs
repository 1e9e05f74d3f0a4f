using System.Collections.Generic;
using System.Linq;
using ProjectAutomata;
using UnityEngine;
using static Start.Scenes;

namespace Start
{
	/// <summary>
	/// Towns in the game scene: the town center panel's advancement tab (SettlementAdvancementUIView: the contracts, the tier change,
	/// the shop chosen for the next tier), the icons of the advancement's contracts over the town center, and the advancement's entry in
	/// the events list (SettlementAdvancementWorldEventViewModel, data/base/content/world-event-townAdvanced.json).
	/// </summary>
	public static class Towns
	{
		/// <summary>The shop tab's view shows the shop of the panel's building, as the engine scene's binding hands it on.</summary>
		class ShopTab : ShopBuildingPanelViewModel
		{
			public ShopUIViewModel ui;

			void Update() => ui.shop = moduleTarget;
		}

		/// <summary>Once a process, after the base content.</summary>
		public static void Register()
		{
			GameObject tab = EngineLoop.NewPrefab("AdvancementTab");
			tab.AddComponent<RectTransform>();
			BuildingPanelModule module = tab.AddComponent<BuildingPanelModule>();
			module.moduleName = "Advancement";
			module.typeRules = new List<BuildingPanelModule.ModuleTypeRule> { new BuildingPanelModule.ModuleTypeRule { typeName = typeof(TownCenter).FullName, onlyPlayerOwned = false } };
			module.prefabRules = new List<BuildingPanelModule.ModulePrefabRule>();
			tab.AddComponent<SettlementAdvancementUIView>();
			Economy.Lines(tab, go => AdvancementLines(go.GetComponent<SettlementAdvancementUIView>()));
			// The next tier's shops to choose from, the contracts to pay out (a button finds the open panel's tab when clicked, as the
			// prefab's copy keeps the prefab's listeners).
			for (int i = 0; i < 2; i++)
			{
				int slot = i;
				UIButton("Shop" + (i + 1), tab, () => Object.FindObjectOfType<SettlementAdvancementUIView>().possibleShops[slot].SelectShop());
				UIButton("PayOut" + (i + 1), tab, () => PayOut(Object.FindObjectOfType<SettlementAdvancementUIView>().contracts[slot]));
			}
			Data<Building>("towncenter").GetComponent<TownCenter>().advancementModule = module;

			// The advancement's contracts show their icons over the town center; a click opens its panel on the advancement tab.
			GameObject iconObject = Object.Instantiate(Data<Settlement>("settlement").GetComponent<SettlementContractManager>().iconPrefab.gameObject, EngineLoop.NewPrefab("Icons").transform);
			iconObject.name = "AdvancementContract";
			iconObject.GetComponent<SettlementActionIcon>().contractsModule = module;
			iconObject.GetComponentInChildren<TMPro.TextMeshProUGUI>(true).text = "Advancement contract";
			SettlementAdvancement advancement = Data<Settlement>("settlement").GetComponent<SettlementAdvancement>();
			advancement.contractIconPrefab = iconObject.GetComponent<SettlementActionIcon>();
			advancement.payoutPriceMarkup = 2f;
			advancement.completedWorldEvent = Data<StaticWorldEventData>("townAdvanced");
			GameData.instance.RegisterObject(module);

			// A shop's panel (a click on its name label opens the building panel) has its Shop tab: the products with their prices and modifiers.
			BuildingPanelModule shopModule = Warehouses.Module("Shop", 0, typeof(Shop));
			shopModule.typeRules[0].onlyPlayerOwned = false;
			Child("NameLabel", Data<Building>("grocer").gameObject).AddComponent<NameLabel>();
			shopModule.gameObject.AddComponent<ShopTab>().ui = shopModule.gameObject.AddComponent<ShopUIViewModel>();
			Economy.Lines(shopModule.gameObject, go => new[] { $"{go.GetComponent<ShopTab>().building?.buildingName} in {go.GetComponent<ShopTab>().building?.settlement?.settlementName}" }.Concat(go.GetComponent<ShopUIViewModel>().products.Select(p =>
				$"{p.product.productName}: {Currency.ToString(p.price, CurrencyFormat.AUTO)}, modifier {p.priceModifier:+0%;-0%;0%}, demand {p.demand}, stored {p.storedCount}/{p.storageCapacity}")));
			// The sales screen's entry: what the shops sold.
			foreach (Object asset in new Object[] { shopModule, Asset<TotalSalesEntryInfo>("shopsales", e => { e.entryName = "Sales"; e.color = Color.green; e.entryType = BudgetEntryType.SALES; }) })
				GameData.instance.RegisterObject(asset);
		}

		static IEnumerable<string> AdvancementLines(SettlementAdvancementUIView view) => new[] { $"{view.settlementName}: {view.currentTier} to {view.nextTier}" }
			.Concat(view.contracts.Select(c => $"Contract {c.amountString}: {c.delivered} delivered, pay out {c.payoutSum}"))
			.Concat(view.possibleShops.Select(s => "Shop " + s.name + (s.selected ? " (chosen)" : "")));

		static void PayOut(ContractUIView contract)
		{
			if (!contract.canPayOut) Debug.Log($"Pay out refused: {contract.payoutSum} for {contract.amountString}");
			contract.PayOutContract();
		}

		/// <summary>The scene's part: the events list knows the advancement's event.</summary>
		public static void Setup(GameObject ui)
		{
			ui.GetComponentInChildren<WorldEventManagerViewModel>(true).townAdvancementEvent = Data<StaticWorldEventData>("townAdvanced");
			GameObject hud = ui.transform.Find("HUD").gameObject;

			// The shops of every town (ShopsOverviewUIView): the towns with their shop counts, the shops of the one selected.
			GameObject overview = Child("ShopsOverview", hud, false);
			ShopsOverviewUIView shops = overview.AddComponent<ShopsOverviewUIView>();
			UIButton("Shops", hud, () => overview.SetActive(!overview.activeSelf));
			UIButton("NextTown", overview, () => shops.OnSettlementCategorySelected(shops.settlements[(shops.settlements.FindIndex(c => c.isSelected) + 1) % shops.settlements.Count]));
			Economy.Lines(overview, _ => shops.settlements.Select(c => $"{c.elementName}: {c.subElementsCount} shops" + (c.isSelected ? " (selected)" : ""))
				.Append("Shops " + string.Join(", ", shops.selectedShops?.Select(b => b.buildingName) ?? new string[0])));

			// Sales by town, then shop, then product (TotalSalesViewModel), over the last year: a click on the town that sold most,
			// then on its first shop, then on that shop's first product.
			GameObject panel = Child("SalesPanel", hud, false);
			panel.AddComponent<RectTransform>();
			TotalSalesViewModel sales = panel.AddComponent<TotalSalesViewModel>();
			sales.OnModelSelected = new BaseBudgetPanelScreen.BudgetDataUpdatedEvent();
			sales.OnScreenVisible = new BaseBudgetPanelScreen.BudgetScreenVisibleEvent();
			sales.secondaryCollectionColors = new[] { Color.green, Color.blue, Color.yellow };
			sales.mainCollectionName = "Sales";
			sales.SettlementCollectionName = "Towns";
			sales.ShopCollectionName = "Shops";
			sales.ProductCollectionName = "Products";
			List<BudgetVMEntryCollection> shown = new List<BudgetVMEntryCollection>();
			sales.OnModelSelected.AddListener(collections => shown = collections);
			UIButton("Sales", hud, () => { panel.SetActive(!panel.activeSelf); if (panel.activeSelf) { sales.SetDataPeriod(new GamePeriod(1, 0, 0)); sales.Show(); } else sales.Hide(); });
			UIButton("SalesTown", panel, () =>
			{
				string best = shown.First(c => c.name == sales.SettlementCollectionName).entries.OrderByDescending(e => e.aggregatedData).First().name;
				sales.SelectSettlement(sales.settlements.First(t => t.settlementName == best));
			});
			UIButton("SalesShop", panel, () => sales.SelectShop(sales.settlements.First(t => t.selected).shops[0]));
			UIButton("SalesProduct", panel, () => sales.SelectProduct(sales.settlements.First(t => t.selected).shops.First(b => b.selected).productsSold[0]));
			Economy.Lines(panel, _ => shown.SelectMany(c => c.entries.Select(e => $"{c.name} {e.name}: {e.aggregatedDataString}")));
		}
	}
}
