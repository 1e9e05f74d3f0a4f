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
			GameData.instance.RegisterObject(Economy.Entry("researchpaid", "Research", "research", Data<TotalBudgetCategoryInfo>("expenses"), true, 3));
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
