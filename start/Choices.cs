using System.Collections.Generic;
using ProjectAutomata;
using ProjectAutomata.UI;
using UI.DataBindings;
using UnityEngine;
using static Start.Scenes;
using static Start.Contracts;
using Level = ProjectAutomata.BuildingEfficiencyViewModel.BuildingEfficiencyValueViewModel;

namespace Start
{
	/// <summary>
	/// The player's production and trade choices: a producer's efficiency level (the building panel's Efficiency tab, for the
	/// content's producers with a BuildingEfficiency: its upkeep and production time now, and a row a level, named after its
	/// percentage, whose click chooses it; a level whose tech tree unlock is not yet researched is refused); the research speed (the
	/// tech tree panel's Research part: the research under way, its remaining days and cost, and a button a speed, ResearchSpeed1 for
	/// stopped to ResearchSpeed6, whose unlock in the content, Research labs, must be researched first).
	/// </summary>
	public static class Choices
	{
		/// <summary>Once a process, after the base content.</summary>
		public static void Register()
		{
			BuildingPanelModule module = Warehouses.Module("Efficiency", 3, typeof(BuildingEfficiency));
			GameObject prefab = module.gameObject;
			RecipeUserUIView production = prefab.AddComponent<RecipeUserUIView>();
			prefab.AddComponent<DataBindingStaticRoot>().boundObject = production;
			Texts(prefab, typeof(RecipeUserUIView), "Efficiency", nameof(RecipeUserUIView.efficiencyPercentage), "efficiency: ", "Upkeep", nameof(RecipeUserUIView.upkeep), "upkeep: ", "ProductionTime", nameof(RecipeUserUIView.formattedProductionTime), "days: ");
			GameObject levels = Child("Levels", prefab);
			BuildingEfficiencyViewModel view = levels.AddComponent<BuildingEfficiencyViewModel>();
			levels.AddComponent<DataBindingStaticRoot>().boundObject = view;
			PanelBuilding.Add(levels, production, view);
			GameObject level = EngineLoop.NewPrefab("Level");
			level.AddComponent<DataBindingListElement>();
			Tools.Leaf<EntryName>(level, typeof(Level), nameof(Level.value));
			Texts(level, typeof(Level), "Value", nameof(Level.value), "% ", "Upkeep", nameof(Level.upkeepCost), "upkeep ", "Days", nameof(Level.productionTime), "days ", "Unlocked", nameof(Level.unlocked), "unlocked ", "Selected", nameof(Level.isSelected), "selected ");
			Invoke(level, null, typeof(Level), nameof(Level.Select));
			List(levels, "Values", typeof(BuildingEfficiencyViewModel), nameof(BuildingEfficiencyViewModel.values), level);
			GameData.instance.RegisterObject(module);
			Distributor();
			GameData.instance.RegisterObject(Economy.Entry("researchpaid", "Research", "research", Data<TotalBudgetCategoryInfo>("expenses"), true, 3));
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

		/// <summary>The game scene's part, after the tech tree panel (start/Systems.cs).</summary>
		public static void Setup(GameObject managers, GameObject ui)
		{
			TechTreeManagerConfig config = managers.GetComponentInChildren<TechTreeManager>(true).config;
			config.efficiencyUnlocks = new System.Collections.Generic.List<TechTreeUnlock> { null, null, null, null, null, Data<TechTreeUnlock>("researchlabs") };
			GameObject panel = ui.transform.Find("TechTreePanel").gameObject;
			// A second column in the tree's grid, for Overtime beside the pumps.
			GameScene.Set(panel.GetComponentInChildren<TechTreeUnlockGrid>(true), "_columnCount", 2);
			GameObject research = Child("ResearchSpeed", panel);
			research.AddComponent<DataBindingStaticRoot>().boundObject = research.AddComponent<ResearchUIViewModel>();
			Texts(research, typeof(ResearchUIViewModel), "Speed", nameof(ResearchUIViewModel.efficiency), "speed: ", "Stopped", nameof(ResearchUIViewModel.isResearchStopped), "stopped: ", "Days", nameof(ResearchUIViewModel.remainingTime), "days left: ", "Cost", nameof(ResearchUIViewModel.remainingCost), "cost left: ");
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
