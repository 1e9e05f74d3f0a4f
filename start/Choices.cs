using System.Collections.Generic;
using ProjectAutomata;
using ProjectAutomata.UI;
using UI;
using UI.DataBindings;
using UnityEngine;
using static Start.Scenes;
using static Start.Contracts;
using Level = ProjectAutomata.BuildingEfficiencyViewModel.BuildingEfficiencyValueViewModel;

namespace Start
{
	/// <summary>
	/// The player's production and trade choices: a producer's efficiency level, the research speed, the grain distributor and the
	/// wholesaler, each with its part of the panels.
	/// </summary>
	public static class Choices
	{
		/// <summary>Once a process, after the base content.</summary>
		public static void Register()
		{
			Efficiency();
			Distributor();
			Wholesaler();
			// The research's daily cost among the budget's expenses.
			GameData.instance.RegisterObject(Economy.Entry("researchpaid", "Research", "research", Data<TotalBudgetCategoryInfo>("expenses"), true, 3));
		}

		/// <summary>
		/// The building panel's Efficiency tab, for the content's producers with a BuildingEfficiency: its efficiency, upkeep and
		/// production time now, and a row a level, named after its percentage, whose click chooses it (a level whose tech tree unlock
		/// is not yet researched is refused).
		/// </summary>
		static void Efficiency()
		{
			BuildingPanelModule module = Warehouses.Module("Efficiency", 3, typeof(BuildingEfficiency));
			GameObject prefab = module.gameObject;
			RecipeUserUIView production = prefab.AddComponent<RecipeUserUIView>();
			prefab.AddComponent<DataBindingStaticRoot>().boundObject = production;
			Texts(prefab, typeof(RecipeUserUIView), "Efficiency", nameof(RecipeUserUIView.efficiencyPercentage), "efficiency: ", "Upkeep", nameof(RecipeUserUIView.upkeep), "upkeep: ",
				"ProductionTime", nameof(RecipeUserUIView.formattedProductionTime), "days: ");
			GameObject levels = Child("Levels", prefab);
			BuildingEfficiencyViewModel view = levels.AddComponent<BuildingEfficiencyViewModel>();
			levels.AddComponent<DataBindingStaticRoot>().boundObject = view;
			PanelBuilding.Add(levels, production, view);
			GameObject level = EngineLoop.NewPrefab("Level");
			level.AddComponent<DataBindingListElement>();
			Tools.Leaf<EntryName>(level, typeof(Level), nameof(Level.value));
			Texts(level, typeof(Level), "Value", nameof(Level.value), "% ", "Upkeep", nameof(Level.upkeepCost), "upkeep ", "Days", nameof(Level.productionTime), "days ",
				"Unlocked", nameof(Level.unlocked), "unlocked ", "Selected", nameof(Level.isSelected), "selected ");
			Invoke(level, null, typeof(Level), nameof(Level.Select));
			List(levels, "Values", typeof(BuildingEfficiencyViewModel), nameof(BuildingEfficiencyViewModel.values), level);
			GameData.instance.RegisterObject(module);
		}

		/// <summary>
		/// The grain distributor's parts that have no content model: its range (a discoverer, with three range levels, the widest after
		/// the tech tree's Wide distribution), what it distributes (grain from the farms in range to the factories in range whose recipe
		/// needs it) and its analysis; its panel's Distribution tab lists its sources and users and its range levels (a click on one,
		/// named Range and the radius, chooses it).
		/// </summary>
		static void Distributor()
		{
			GameObject prefab = Data<Building>("graindistributor").gameObject;
			prefab.AddComponent<BuildingDiscoverer>().baseRadius = 4f;
			prefab.AddComponent<TransportPriorityResolver>();
			prefab.AddComponent<BuildingAnalysis>();
			BuildingAoEModifier range = prefab.AddComponent<BuildingAoEModifier>();
			range.modifierValues = new List<float> { 0f, 2f, 4f };
			range.unlocks = new List<TechTreeUnlock> { null, null, Data<TechTreeUnlock>("distribution") };
			range.initialIndex = 1;
			ProductDistributor distributor = prefab.AddComponent<ProductDistributor>();
			distributor.distributedProducts = new List<ProductDefinition> { Data<ProductDefinition>("grain") };
			distributor.sourceCategories = new List<DataCategory> { Data<DataCategory>("farms") };
			distributor.targetCategories = new List<DataCategory> { Data<DataCategory>("factories") };
			distributor.distributionAnalysisItemDef = Data<AnalysisItemDefinition>("Distributed");

			BuildingPanelModule module = Warehouses.Module("Distribution", 3, typeof(ProductDistributor));
			GameObject dispatch = EngineLoop.NewPrefab("Dispatch");
			dispatch.AddComponent<DataBindingListElement>();
			Texts(dispatch, typeof(DispatchViewModel), "Building", nameof(DispatchViewModel.targetBuildingName), "", "Product", nameof(DispatchViewModel.productName), " ",
				"Amount", nameof(DispatchViewModel.estimatedAmount), " x", "Distance", nameof(DispatchViewModel.distance), " tiles ");
			foreach (ProductDistributorViewModel.ContentType type in new[] { ProductDistributorViewModel.ContentType.SOURCES, ProductDistributorViewModel.ContentType.TARGETS })
			{
				GameObject part = Child(type == ProductDistributorViewModel.ContentType.SOURCES ? "Sources" : "Users", module.gameObject);
				ProductDistributorViewModel view = part.AddComponent<ProductDistributorViewModel>();
				view.contentType = type;
				part.AddComponent<DataBindingStaticRoot>().boundObject = view;
				Text(part, "Count", typeof(ProductDistributorViewModel), nameof(ProductDistributorViewModel.slotCount), part.name + ": ");
				List(part, "List", typeof(ProductDistributorViewModel), nameof(ProductDistributorViewModel.dispatches), dispatch);
			}
			GameObject levels = Child("Range", module.gameObject);
			UnlockableModifierViewModel ranges = levels.AddComponent<UnlockableModifierViewModel>();
			levels.AddComponent<DataBindingStaticRoot>().boundObject = ranges;
			AoESliderViewModel slider = levels.AddComponent<AoESliderViewModel>();
			slider.labelFormat = "Range{0}";
			slider.tooltipFormat = "{0} tiles";
			RangeLevels hand = levels.AddComponent<RangeLevels>();
			hand.panel = module.gameObject.GetComponentInChildren<ProductDistributorViewModel>(true);
			hand.slider = slider;
			hand.view = ranges;
			GameObject level = EngineLoop.NewPrefab("RangeLevel");
			level.AddComponent<DataBindingListElement>();
			Tools.Leaf<EntryName>(level, typeof(UnlockableModifierViewModel.UnlockableModifierViewModelElement), "label");
			Texts(level, typeof(UnlockableModifierViewModel.UnlockableModifierViewModelElement), "Tiles", "tooltip", "", "Unlocked", "unlocked", "unlocked ", "Selected", "selected", "selected ");
			level.AddComponent<RangeLevel>();
			List(levels, "Levels", typeof(UnlockableModifierViewModel), nameof(UnlockableModifierViewModel.elements), level);
			GameData.instance.RegisterObject(module);
		}

		/// <summary>
		/// The wholesaler's parts that have no content model: its bill category, its warehouse client and its panel's tabs. Its owner's
		/// Buy requests tab lists the requests (product, price with the markup, stored and requested amounts; More and Less change the
		/// amount) and a last, empty row whose Choose opens the product picker (start of the game scene) with the products it may buy,
		/// one already requested refused with the reason; another company's players see its Wholesale tab instead: what it buys and
		/// at what price.
		/// </summary>
		static void Wholesaler()
		{
			GameObject prefab = Data<Building>("wholesaler").gameObject;
			prefab.AddComponent<WholesalerWarehouseClient>();
			ProjectAutomata.Wholesaler wholesaler = prefab.GetComponent<ProjectAutomata.Wholesaler>();
			wholesaler.buyBillCategory = Data<MoneyBillCategory>("wholesale");

			BuildingPanelModule requests = Warehouses.Module("Buy requests", 3, typeof(ProjectAutomata.Wholesaler));
			requests.gameObject.AddComponent<DataBindingStaticRoot>().boundObject = requests.gameObject.AddComponent<BuyRequestsPanelViewModel>();
			GameObject row = EngineLoop.NewPrefab("Request");
			row.AddComponent<RectTransform>();
			row.AddComponent<DataBindingListElement>();
			Texts(row, typeof(BuyRequestViewModel), "Product", nameof(BuyRequestViewModel.requestName), "", "Price", nameof(BuyRequestViewModel.priceString), "price ",
				"Markup", nameof(BuyRequestViewModel.markupString), "markup ", "Stored", nameof(BuyRequestViewModel.storedAmount), "stored ",
				"Requested", nameof(BuyRequestViewModel.requestedAmount), "requested ", "Unlimited", nameof(BuyRequestViewModel.infiniteAmount), "unlimited ",
				"Active", nameof(BuyRequestViewModel.isRequestActive), "active ");
			RequestRow hand = row.AddComponent<RequestRow>();
			hand.requested = row.transform.Find("Requested").gameObject;
			hand.slot = row.AddComponent<ProductSelectionSlot>();
			hand.slot.anchor = row.GetComponent<RectTransform>();
			hand.slot.dontOpenIfOnlyOneSelectionAvailable = false;
			hand.choice = row.AddComponent<BuyRequestProductSelectionSlotCustomBehaviour>();
			hand.choice.disabledProductTooltip = "Already requested";
			GameObject chosen = Child("Chosen", row);
			chosen.AddComponent<DataBindingStaticRoot>().boundObject = hand;
			hand.slot.invokeOnSelect = chosen.AddComponent<DataBindingInvoker>();
			hand.slot.invokeOnSelect.dataBinding = chosen.GetComponent<DataBindingStaticRoot>();
			hand.slot.invokeOnSelect.method = SerializableMethodInfo.Get(typeof(RequestRow).GetMethod(nameof(RequestRow.SetProduct)));
			hand.choose = ClickCall.Add(row, "Choose", hand.slot, nameof(ProductSelectionSlot.StartSelection));
			hand.more = ClickCall.Add(row, "More", hand, nameof(RequestRow.More));
			hand.less = ClickCall.Add(row, "Less", hand, nameof(RequestRow.Less));
			List(requests.gameObject, "Requests", typeof(BuyRequestsPanelViewModel), nameof(BuyRequestsPanelViewModel.requests), row);
			GameData.instance.RegisterObject(requests);

			BuildingPanelModule sale = Warehouses.Module("Wholesale", 3, typeof(ProjectAutomata.Wholesaler));
			sale.typeRules[0].onlyPlayerOwned = false;
			sale.gameObject.AddComponent<DataBindingStaticRoot>().boundObject = sale.gameObject.AddComponent<WholesalerUIViewHelper>();
			GameObject product = EngineLoop.NewPrefab("Bought");
			product.AddComponent<DataBindingListElement>();
			Text(Member(product, "Product", typeof(WholesalerUIViewHelper.ProductViewModel), nameof(WholesalerUIViewHelper.ProductViewModel.product)), "Name", typeof(ProductDefinition), nameof(ProductDefinition.productName));
			Texts(product, typeof(WholesalerUIViewHelper.ProductViewModel), "Price", nameof(WholesalerUIViewHelper.ProductViewModel.priceString), "price ",
				"Markup", nameof(WholesalerUIViewHelper.ProductViewModel.priceModifierString), "markup ", "Stored", nameof(WholesalerUIViewHelper.ProductViewModel.storageTooltip), "stored ");
			List(sale.gameObject, "Products", typeof(WholesalerUIViewHelper), nameof(WholesalerUIViewHelper.products), product);
			GameData.instance.RegisterObject(sale);
			wholesaler.wholesalerModule = sale;
		}

		/// <summary>
		/// The game scene's part, after the tech tree panel (start/Systems.cs): the product pickers, and the research speed in the tech
		/// tree panel (the speed, the research's remaining days and cost, and a button a speed, ResearchSpeed1 for stopped to
		/// ResearchSpeed6, whose unlock in the content, Research labs, must be researched first).
		/// </summary>
		public static void Setup(GameObject managers, GameObject ui)
		{
			TechTreeManagerConfig config = managers.GetComponentInChildren<TechTreeManager>(true).config;
			config.efficiencyUnlocks = new List<TechTreeUnlock> { null, null, null, null, null, Data<TechTreeUnlock>("researchlabs") };
			ProductPickers(ui);
			GameObject panel = ui.transform.Find("TechTreePanel").gameObject;
			// A second column in the tree's grid, for Overtime beside the pumps.
			GameScene.Set(panel.GetComponentInChildren<TechTreeUnlockGrid>(true), "_columnCount", 2);
			GameObject research = Child("ResearchSpeed", panel);
			research.AddComponent<DataBindingStaticRoot>().boundObject = research.AddComponent<ResearchUIViewModel>();
			Texts(research, typeof(ResearchUIViewModel), "Speed", nameof(ResearchUIViewModel.efficiency), "speed: ", "Stopped", nameof(ResearchUIViewModel.isResearchStopped), "stopped: ",
				"Days", nameof(ResearchUIViewModel.remainingTime), "days left: ", "Cost", nameof(ResearchUIViewModel.remainingCost), "cost left: ");
			GameObject slider = Child("Slider", research);
			ResearchEfficiencySliderViewModel speeds = slider.AddComponent<ResearchEfficiencySliderViewModel>();
			slider.AddComponent<DataBindingStaticRoot>().boundObject = speeds;
			for (int i = 0; i < config.efficiencyValues.Length; i++)
			{
				int index = i;
				UIButton("ResearchSpeed" + (i + 1), slider, () => speeds.SetEfficiency(index));
				Text(slider, "Open" + (i + 1), typeof(ResearchEfficiencySliderViewModel), "value" + (i + 1) + "Unlocked", config.efficiencyValues[i] + "x open: ");
			}
		}

		/// <summary>The product pickers (a simple one, a list of products, and the advanced one by category), which hide once awake.</summary>
		static void ProductPickers(GameObject ui)
		{
			GameObject picker = Child("ProductPicker", ui);
			ProductSelectionTooltip simple = picker.AddComponent<ProductSelectionTooltip>();
			picker.AddComponent<DataBindingStaticRoot>().boundObject = simple;
			GameObject entry = EngineLoop.NewPrefab("Pick");
			entry.AddComponent<DataBindingListElement>();
			Texts(entry, typeof(ProductSelectionTooltip.ProductViewModel), "Tooltip", nameof(ProductSelectionTooltip.ProductViewModel.tooltip), "",
				"Enabled", nameof(ProductSelectionTooltip.ProductViewModel.enabled), "enabled ");
			entry.AddComponent<PickerEntry>();
			List(picker, "Products", typeof(ProductSelectionTooltip), nameof(ProductSelectionTooltip.currentProducts), entry);
			Child("AdvancedProductPicker", ui).AddComponent<ProductSelectionTooltip>().type = ProductSelectionTooltipType.ADVANCED;
		}

		/// <summary>Labels bound to members of the type, given as name, member and prefix in turn.</summary>
		static void Texts(GameObject parent, System.Type type, params string[] labels)
		{
			for (int i = 0; i < labels.Length; i += 3)
				Text(parent, labels[i], type, labels[i + 1], labels[i + 2]);
		}
	}

	/// <summary>Hands the panel's building to the range slider and its modifier and labels to the range levels, as the tab's prefab binds them.</summary>
	public class RangeLevels : MonoBehaviour
	{
		public BuildingPanelModuleViewModel panel;
		public AoESliderViewModel slider;
		public UnlockableModifierViewModel view;

		void Update()
		{
			slider.building = panel.building;
			view.labelProvider = slider;
			view.tooltipProvider = slider;
			view.modifier = slider.modifier;
		}
	}

	/// <summary>A range level: a click chooses it (a locked one is refused by the modifier).</summary>
	public class RangeLevel : MonoBehaviour, UnityEngine.EventSystems.IPointerClickHandler
	{
		public void OnPointerClick(UnityEngine.EventSystems.PointerEventData eventData) =>
			GetComponentInParent<UnlockableModifierViewModel>().SetIndex(((UnlockableModifierViewModel.UnlockableModifierViewModelElement)GetComponent<DataBindingListElement>().element).index);
	}

	/// <summary>
	/// A buy request's row, as its prefab binds it: hands the wholesaler and the products it may buy to the row's product choice, and
	/// sets the chosen product (the empty row's makes a new request) and the amount.
	/// </summary>
	public class RequestRow : MonoBehaviour
	{
		public ProductSelectionSlot slot;
		public BuyRequestProductSelectionSlotCustomBehaviour choice;
		public GameObject choose, more, less, requested;

		BuyRequestViewModel request => GetComponent<DataBindingListElement>().element as BuyRequestViewModel;

		void Update()
		{
			if (request == null) return;
			name = request.hasRequest ? "Request " + request.requestName : "New request";
			// Its buttons named after it, so that a script clicks the row's own.
			choose.name = "Choose " + name;
			more.name = "More " + name;
			less.name = "Less " + name;
			// The amount buttons on a row that holds a request only (the empty row has none), the amount shown unless it is unlimited.
			more.SetActive(request.hasRequest);
			less.SetActive(request.hasRequest);
			requested.SetActive(!request.infiniteAmount);
			choice.wholesaler = request.wholesaler;
			slot.simpleSelections = request.selectableProducts;
		}

		public void SetProduct() => request.SetProduct(slot.justSelectedDefinition);
		public void More() => request.IncrementRequestAmount(1);
		public void Less() => request.DecrementRequestAmount(1);
	}

	/// <summary>A button in a list entry's prefab: a click calls a method of a part of the same entry (a reference that a copy of the entry keeps to its own).</summary>
	public class ClickCall : MonoBehaviour, UnityEngine.EventSystems.IPointerClickHandler
	{
		public MonoBehaviour target;
		public string method;

		public static GameObject Add(GameObject parent, string name, MonoBehaviour target, string method)
		{
			GameObject go = Child(name, parent);
			Label("Label", go).text = name;
			ClickCall click = go.AddComponent<ClickCall>();
			click.target = target;
			click.method = method;
			return go;
		}

		public void OnPointerClick(UnityEngine.EventSystems.PointerEventData eventData) => target.GetType().GetMethod(method).Invoke(target, null);
	}

	/// <summary>An entry of the product picker, named after its product: a click picks it, unless the picker's slot disables it (the reason logged).</summary>
	public class PickerEntry : MonoBehaviour, UnityEngine.EventSystems.IPointerClickHandler
	{
		ProductSelectionTooltip.ProductViewModel entry => GetComponent<DataBindingListElement>().element as ProductSelectionTooltip.ProductViewModel;

		void Update()
		{
			if (entry != null) name = "Pick " + entry.product.productName;
		}

		public void OnPointerClick(UnityEngine.EventSystems.PointerEventData eventData)
		{
			if (entry.enabled) GetComponentInParent<ProductSelectionTooltip>().SelectProduct(entry.product);
			else Debug.Log(entry.product.productName + " refused: " + entry.tooltip);
		}
	}

	/// <summary>Hands a panel tab's building to a view model (its building property) that the panel does not know, as the tab's prefab binds it.</summary>
	public class PanelBuilding : MonoBehaviour
	{
		public BuildingPanelModuleViewModel panel;
		public MonoBehaviour target;

		public static void Add(GameObject go, BuildingPanelModuleViewModel panel, MonoBehaviour target)
		{
			PanelBuilding hand = go.AddComponent<PanelBuilding>();
			hand.panel = panel;
			hand.target = target;
		}

		void Update()
		{
			if (panel.building) target.GetType().GetProperty("building").SetValue(target, panel.building);
		}
	}
}
