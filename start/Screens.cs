using System.Collections.Generic;
using System.Linq;
using ProjectAutomata;
using UnityEngine;
using static Start.Scenes;

namespace Start
{
	/// <summary>
	/// Screens of the game and the main menu: the running scenario's panel (ScenarioPanelViewModel: its objectives by category, its
	/// permanent events, its rules).
	/// </summary>
	public static class Screens
	{
		/// <summary>Once a process, after the base content: the content's scenario holds the export boom for its whole run.</summary>
		public static void Register()
		{
			Data<ScenarioDefinition>("firstmillion").scenarioParameters.permanentEvents = new[] { new ScenarioWorldEvent { data = Data<StaticWorldEventData>("exportBoom") } };
			GameData.instance.RegisterObject(Asset<ScenarioCategory>("scenarioevents", c => c.categoryName = "Events"));
			GameData.instance.RegisterObject(Asset<ScenarioCategory>("optional", c => c.categoryName = "Optional"));
			// The texts of its objective (its assets of its target) and of its time limit (the time left), in a category of its own.
			Data<ScenarioCategory>("money").uiDescriptionFormat = "Hold ${0:N0} in assets";
			Data<ScenarioCategory>("money").uiStatusFormat = "${0:N0} of ${1:N0}";
			ScenarioCategory time = Asset<ScenarioCategory>("timelimit", c => { c.categoryName = "Time"; c.uiStatusFormat = "{0} left"; });
			Data<ScenarioTimeConstraint>("time").category = time;
			GameData.instance.RegisterObject(time);
		}

		/// <summary>The main menu's parts: the scenario screen's category of permanent events and of optional objectives.</summary>
		public static void MainMenuSetup(MainMenu menu)
		{
			ScenarioLoadUIViewModel scenarios = menu.GetComponentInChildren<ScenarioLoadUIViewModel>(true);
			scenarios.eventsCategory = Data<ScenarioCategory>("scenarioevents");
			scenarios.optionalObjectiveCategory = Data<ScenarioCategory>("optional");
		}

		/// <summary>The game scene's parts.</summary>
		public static void Setup(GameObject ui)
		{
			GameObject panel = Child("ScenarioPanel", ui, false);
			ScenarioPanelViewModel scenario = panel.AddComponent<ScenarioPanelViewModel>();
			scenario.optionalCategory = Data<ScenarioCategory>("optional");
			scenario.eventsCategory = Data<ScenarioCategory>("scenarioevents");
			scenario.colors = new ScenarioPanelViewModel.Colors { ObjectiveNormalColor = Color.white, ObjectiveCompletedColor = Color.green, ObjectiveCriticalColor = Color.red };
			GameScene.Set(scenario, "scenarioLocalizations", Asset<ScenarioLocalizations>("scenariotexts", l => l.scenarioPanel = new ScenarioLocalizations.ScenarioPanelProperties
				{ demolishing = "Demolishing", bankruptcy = "Bankruptcy", loans = "Loans", seed = "Seed", money = "Starting money", demand = "Demand", prices = "Prices", upkeep = "Upkeep", terraforming = "Terraforming" }));
			GameScene.Set(scenario, "generalLocalizations", generalLocalizations);
			panel.SetActive(true);
			UIButton("ScenarioTab", panel, scenario.OpenObjectivesTab);
			UIButton("RulesTab", panel, scenario.OpenPropertiesTab);
			Economy.Lines(panel, _ => !scenario.initialized ? new string[0] : scenario.objectivesTab
				? scenario.objectiveCategories.Concat(scenario.eventCategories).SelectMany(c => c.elements.Select(e =>
					$"{c.name}: {e.description} {e.status} {e.constraintStatus}".TrimEnd() + (e.completed ? " (done)" : "")))
				: scenario.properties.Select(p => $"{p.name}: {p.value}"));
		}
	}
}
