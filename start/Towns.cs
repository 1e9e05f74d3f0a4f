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
			for (int i = 0; i < 2; i++)
			{
				int slot = i;
				UIButton("Shop" + (i + 1), tab, () => Object.FindObjectOfType<SettlementAdvancementUIView>().possibleShops[slot].SelectShop());
				UIButton("PayOut" + (i + 1), tab, () => PayOut(Object.FindObjectOfType<SettlementAdvancementUIView>().contracts[slot]));
			}
			Data<Building>("towncenter").GetComponent<TownCenter>().advancementModule = module;

			// (A button of the tab finds the panel's tab when clicked, as the prefab's copy keeps the prefab's listeners.)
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
		}
	}
}
