using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ProjectAutomata;
using TMPro;
using UI;
using UI.DataBindings;
using ProjectAutomata.ScenarioEndPanel;
using UnityEngine;
using static Start.Scenes;

namespace Start
{
	/// <summary>
	/// The end of the game's part of the game scene: the goal that ends a career game (bread sold by the player in a year), the score
	/// formula (data/base/content/scenario-score.json), and the end game panel with the game's EndGameUI: goal, total assets and score.
	/// </summary>
	public static class Scenario
	{
		/// <summary>Once a process, after the base content.</summary>
		public static void Register()
		{
			GameData.instance.RegisterObject(Asset<ProductSoldEndGameCondition>("sellbread", c =>
			{
				c.product = Data<ProductDefinition>("bread");
				c.amount = 10;
				c.checkPeriod = GamePeriod.year;
				c.description = "Sell %a %p in a year";
			}));

			// A scenario of the main menu's scenario mode: one objective, a million in assets within a year.
			ScenarioCategory category = Asset<ScenarioCategory>("money", c => c.categoryName = "Money");
			ScenarioProfitObjective profit = Asset<ScenarioProfitObjective>("profit", o => { o.category = category; o.maxScoreReward = 1000; });
			ScenarioTimeConstraint time = Asset<ScenarioTimeConstraint>("time", t => { t.category = category; t.maxScorePenalty = 500; });
			ScenarioDefinition scenario = Asset<ScenarioDefinition>("firstmillion", d =>
			{
				d.id = "firstmillion";
				d.category = category;
				d.scenarioParameters = new ScenarioParameters
				{
					scenarioName = "First million", scenarioDescription = "Hold a million in assets.",
					objectives = new[] { new ScenarioParameters.ObjectiveConstraintPair(profit, time) }, constraints = new ScenarioConstraint[0],
					permanentEvents = new ScenarioWorldEvent[0], restrictedBuildings = new Building[0], restrictedTags = new BuildingTag[0], restrictedBuildingCategories = new DataCategory[0]
				};
				d.scenarioData = new ScenarioData
				{
					objectivesData = new IScenarioObjectiveData[] { new ScenarioProfitObjective.Data { targetMoney = 1000000 } },
					constraintsData = new IScenarioConstraintData[] { new ScenarioTimeConstraint.Data(GamePeriod.year) }, globalConstraintsData = new IScenarioConstraintData[0]
				};
				d.worldParameters = new WorldParameters { size = 128, regionSize = 1f, lane = DriveLaneSide.LEFT_HANDED, regions = true, seed = 6978613, settlementNames = GameData.instance.GetAssets<SettlementNameList>().FirstOrDefault() };
				d.difficultyParameters = new DifficultyParameters { dispatch = 0.75f, upkeep = 0.75f, loan = 3f, pollutionFalloff = 1f, terraforming = true, traffic = true, easyChains = true };
				d.optionSelections = new List<KeyValuePair<string, int>>();
			});
			foreach (UnityEngine.Object asset in new UnityEngine.Object[] { category, profit, time, scenario })
				GameData.instance.RegisterObject(asset);
			ScenarioEditor.Register();
		}

		/// <summary>The scenario mode in the main menu's game modes view: its scenarios by name, and Play for the selected one.</summary>
		public static void MainMenuSetup(MainMenu menu, ModLoader modLoader)
		{
			GameObject modesView = menu.mainNavigation.menu[(int)MainMenu.ViewId.GAME_MODES].content[0];
			GameObject screen = Child("ScenarioGame", modesView, false);
			ScenarioLoadUIViewModel view = screen.AddComponent<ScenarioLoadUIViewModel>();
			Set(view, "scenarioLocalizations", ScriptableObject.CreateInstance<ScenarioLocalizations>());
			Set(view, "generalLocalizations", generalLocalizations);
			view.scenarioTitle = Label("Title", screen);
			view.scenarioInfo = Label("Info", screen);
			// A scenario's world comes with its towns built (its world data, from the editor); a scenario without one gets the standard
			// composition without towns, as the game builds no towns in a scenario.
			modLoader.onContentLoaded.AddListener(() =>
			{
				view.scenarioDefaultComposition = Composition.Standard();
				UnityEngine.Object.DestroyImmediate(view.scenarioDefaultComposition.GetComponent<WGSettlements>());
				// The content's scenarios and the mods' (the exported ones among them).
				foreach (ScenarioDefinition scenario in GameData.instance.GetAssets<ScenarioDefinition>())
					UIButton(scenario.scenarioParameters.scenarioName, screen, () => view.SetSelectedScenario(view.categories.SelectMany(c => c.scenarios).First(s => s.scenarioDefinition == scenario)));
			});
			UIButton("Scenario", modesView, () => screen.SetActive(true));
			UIButton("PlayScenario", screen, view.LoadSelectedScenario);
			ScenarioEditor.MainMenuSetup(menu, modLoader);
		}

		public static void Setup(GameObject managers, GameObject ui)
		{
			EndGameManager endGame = managers.GetComponentInChildren<EndGameManager>(true);
			endGame.scoreFormula = Data<Formula>("score");

			GameObject panel = Child(endGame.endGamePanelName, ui, false);
			panel.AddComponent<RectTransform>();
			EndGameUI view = panel.AddComponent<EndGameUI>();
			panel.AddComponent<DataBindingStaticRoot>().boundObject = view;
			foreach (string member in new[] { nameof(EndGameUI.description), nameof(EndGameUI.totalAssets), nameof(EndGameUI.scoreString) })
				BoundLabel(member, panel, typeof(EndGameUI).GetProperty(member));
			UIButton("KeepPlaying", panel, view.KeepPlaying);
			// The scenario end panel: the scenario's name and score.
			GameObject end = Child("ScenarioEnd", ui, false);
			end.AddComponent<RectTransform>();
			ScenarioEndUIViewModel endView = end.AddComponent<ScenarioEndUIViewModel>();
			endView.scenarioPanel = end;
			endView.generalLocalizations = generalLocalizations;
			endView.localizations = new ScenarioEndUIViewModel.Localizations { doneIn = "Done in {0}", notCompleted = "Not completed" };
			end.AddComponent<DataBindingStaticRoot>().boundObject = endView;
			foreach (string member in new[] { nameof(ScenarioEndUIViewModel.scenarioName), nameof(ScenarioEndUIViewModel.score) })
				BoundLabel(member, end, typeof(ScenarioEndUIViewModel).GetProperty(member));
			FullscreenPanelManager panels = ui.GetComponentInChildren<FullscreenPanelManager>(true);
			FieldInfo entries = typeof(FullscreenPanelManager).GetField("_entries", BindingFlags.Instance | BindingFlags.NonPublic);
			entries.SetValue(panels, ((FullscreenPanelManager.FullscreenPanelConfigEntry[])entries.GetValue(panels)).Concat(new[] {
				new FullscreenPanelManager.FullscreenPanelConfigEntry { id = endGame.endGamePanelName, panel = panel.GetComponent<RectTransform>(), pauseGame = true },
				new FullscreenPanelManager.FullscreenPanelConfigEntry { id = "ScenarioEnd", panel = end.GetComponent<RectTransform>(), pauseGame = true } }).ToArray());
			ScenarioEditor.Setup(ui);
		}

		static void BoundLabel(string name, GameObject parent, PropertyInfo property)
		{
			TextMeshProUGUI label = Label(name, parent);
			DataBindingTMProTextLeaf leaf = label.gameObject.AddComponent<DataBindingTMProTextLeaf>();
			leaf.text = label;
			leaf.targetField = SerializableFieldPropertyInfo.Get(property);
		}

		static void Set(object o, string field, object value) => GameScene.Set(o, field, value);
	}
}
