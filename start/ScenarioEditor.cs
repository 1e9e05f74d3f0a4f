using System.Linq;
using System.Reflection;
using ProjectAutomata;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using static Start.Scenes;

namespace Start
{
	/// <summary>
	/// The scenario editor: in the game modes view its screen (ScenarioEditorGenerationOptions with the scenario, world and difficulty
	/// panels and the objectives list) generates a world in editing mode; in the game its panel (ScenarioEditorViewModel) exports the
	/// scenario with the game's ScenarioExporter into the ExportedScenarios mod, which the scenario view lists once the game starts again.
	/// </summary>
	public static class ScenarioEditor
	{
		/// <summary>Once a process, after the scenario content: what the objectives list gives a product (with its texts in the scenario's panel: the product and amount, the count of the target), and the exported scenarios' category.</summary>
		public static void Register()
		{
			ScenarioCategory products = Asset<ScenarioCategory>("productobjectives", c => { c.categoryName = "Products"; c.objectiveMeasure = "units";
				c.uiDescriptionFormat = "Produce {1:N0} {0}"; c.uiStatusFormat = "{1:N0} of {2:N0}"; });
			Data<ScenarioCategory>("money").objectiveMeasure = "$";
			foreach (Object asset in new Object[] { products, Asset<ScenarioProductObjective>("produce", o => { o.category = products; o.maxScoreReward = 1000; }),
				Asset<ScenarioCategory>("userscenarios", c => c.categoryName = "Your scenarios") })
				GameData.instance.RegisterObject(asset);
		}

		public static void MainMenuSetup(MainMenu menu, ModLoader modLoader)
		{
			GameObject modesView = menu.mainNavigation.menu[(int)MainMenu.ViewId.GAME_MODES].content[0];
			GameObject screen = Child("ScenarioEditorScreen", modesView, false);
			ScenarioExporter exporter = screen.AddComponent<ScenarioExporter>();
			ScenarioEditorGenerationOptions editor = screen.AddComponent<ScenarioEditorGenerationOptions>();
			editor.scenarioExporter = exporter;
			editor.easyDialog = menu.dialog;
			editor.generalLocalizations = generalLocalizations;
			editor.localizations = new ScenarioEditorGenerationOptions.Localizations { noObjectiveSelectedWarning = "Select an objective first.", emptyName = "The scenario needs a name.",
				emptyId = "The scenario needs an id.", duplicateId = "A scenario with this id exists.", duplicateIdFile = "A scenario with this id has been exported.",
				noMandatoryObjectives = "At least one objective must not be optional." };
			editor.productObjectivePrefab = Data<ScenarioProductObjective>("produce");
			editor.moneyObjectivePrefab = Data<ScenarioProfitObjective>("profit");
			editor.timeConstraintPrefab = Data<ScenarioTimeConstraint>("time");

			ScenarioOptionsUI options = editor.scenarioOptionsUi = OptionsPanel<ScenarioOptionsUI, ScenarioOptionDescription, EnumOptionUI>("ScenarioOptions", screen);
			options.localizations = new ScenarioOptionsUI.Localizations { enabled = "On", disabled = "Off" };
			foreach (ScenarioOptionsUI.Localizations.EnumOption option in new[] { options.localizations.coastAmount, options.localizations.riverFrequency,
				options.localizations.resourceAmount, options.localizations.resourceRichness })
				option.values = option == options.localizations.coastAmount ? new[] { "None", "One", "Two", "Three" } : new[] { "Low", "Normal", "High" };
			options.values = new ScenarioOptionsUI.Values { defaultCostAmount = 2, defaultRiverFrequency = 1, defaultResourceAmount = 1, defaultResourceRichness = 1,
				riverFrequency = new[] { 0.5f, 1f, 1.5f }, resourceAmount = new[] { 0.5f, 1f, 1.5f }, resourceRichness = new[] { 0.5f, 1f, 1.5f } };
			options.blacklistedBuildingCategories = new DataCategory[0];
			options.moneyObjectiveCategory = Data<ScenarioCategory>("money");
			options.productCateogry = Data<ScenarioCategory>("productobjectives");
			options.activeActionsToggleGroup = options.gameObject.AddComponent<ToggleGroup>();
			options.activeActionsToggleGroup.allowSwitchOff = true;
			options.restrictedBuildings = Child("Buildings", screen, false).AddComponent<ValueMaskListViewUI>();
			options.permanentEvents = Child("Events", screen, false).AddComponent<ScenarioEventsListViewUI>();
			options.objectivesList = Child("Objectives", screen, false).AddComponent<ScenarioObjectivesListViewUI>();
			options.objectivesList.localizations = new ScenarioObjectivesListViewUI.Localizations();
			options.prefabs = options.prefabs.Concat(new[] { Prefab<StringOptionUI>(OptionsUI.OptionType.String), Prefab<StringOptionUI>(OptionsUI.OptionType.StringArea),
				Prefab<IntOptionUI>(OptionsUI.OptionType.Int), Prefab<ActionOptionUI>(OptionsUI.OptionType.Action), Prefab<DynamicPercentageOptionUI>(OptionsUI.OptionType.DynamicPercentage) }).ToArray();

			GameMode mode = Data<GameMode>("career");
			WorldOptionsUI world = editor.worldOptionsUi = OptionsPanel<WorldOptionsUI, WorldOptionDescription, EnumOptionUI>("WorldOptions", screen);
			world.gameMode = mode;
			world.optionsType = "world";
			world.generalLocalizations = generalLocalizations;
			DifficultyOptionsUI difficulty = editor.difficultyOptionsUi = OptionsPanel<DifficultyOptionsUI, DifficultyOptionDescription, DifficultyEnumOptionUI>("DifficultyOptions", screen);
			difficulty.gameMode = mode;
			difficulty.optionsType = "difficulty";
			difficulty.scoreModifierText = Label("Score", difficulty.gameObject);
			options.permanentEvents.difficultyOptionsUi = difficulty;
			UIButton("Generate", screen, editor.StartGeneration);

			// The scenario view reads the exported scenarios (no category: the user scenarios') and plays them on the world they hold.
			ScenarioLoadUIViewModel scenarios = modesView.GetComponentInChildren<ScenarioLoadUIViewModel>(true);
			scenarios.scenarioExporter = exporter;
			scenarios.userScenarioCategory = Data<ScenarioCategory>("userscenarios");
			scenarios.worldDataComposition = EngineLoop.NewPrefab("WorldDataComposition");
			scenarios.worldDataComposition.AddComponent<WGComposition>();
			scenarios.worldDataComposition.AddComponent<ScenarioWorldDataProvider>();
			scenarios.worldDataComposition.AddComponent<WGImportTerrain>();
			scenarios.worldDataComposition.AddComponent<WGWorldFinish>().queue = 1;
			scenarios.worldDataComposition.AddComponent<WGImportWorld>().queue = 2;
			modLoader.onContentLoaded.AddListener(() => Data<WorldOptionGameObject>("composition").values = new[] { editor.standardComposition = Composition.Standard() });

			UIButton("ScenarioEditor", modesView, () =>
			{
				bool first = !screen.activeSelf && options.objectivesList.categories == null;
				screen.SetActive(true);
				if (first) Show(options);
			});
		}

		public static OptionsUI.OptionPrefab Prefab<T>(OptionsUI.OptionType type) where T : OptionUI
		{
			GameObject row = EngineLoop.NewPrefab(type + "Option");
			T ui = row.AddComponent<T>();
			ui.label = EngineLoop.NewPrefab("Name", row.transform).AddComponent<TextMeshProUGUI>();
			TMP_InputField field = EngineLoop.NewPrefab("Field", row.transform).AddComponent<TMP_InputField>();
			if (ui is StringOptionUI text) text.field = field;
			if (ui is IntOptionUI number) number.inputField = field;
			if (ui is ActionOptionUI action)
			{
				action.toggle = EngineLoop.NewPrefab("Select", row.transform).AddComponent<Toggle>();
				action.actionText = EngineLoop.NewPrefab("Label", action.toggle.transform).AddComponent<TextMeshProUGUI>();
				action.toggle.onValueChanged.AddListener(action.SetActiveValue);
			}
			if (ui is DynamicPercentageOptionUI percentage)
			{
				percentage.sliderUi = row.AddComponent<FloatSlider>();
				percentage.sliderUi.slider = row.AddComponent<Slider>();
				percentage.sliderUi.valueText = EngineLoop.NewPrefab("Value", row.transform).AddComponent<TextMeshProUGUI>();
			}
			return new OptionsUI.OptionPrefab { optionType = type, prefab = ui };
		}

		// The rows that the panel built on its first showing: a field named after its option, an action's toggle after its text (its
		// list shows while it is on), and a row an objective of the objectives list, which a click selects, with its amount and years.
		static void Show(ScenarioOptionsUI options)
		{
			System.Action refresh = null;
			foreach (ScenarioObjectivesListViewUI.ObjectiveEntry entry in options.objectivesList.categories.SelectMany(c => c.objectiveEntries))
			{
				string name = entry.name.Replace(" ", "");
				TextMeshProUGUI label = null;
				void Refresh() => label.text = $"{entry.name}: {entry.amount:N0} {entry.measure} in {entry.timeString}" + (entry.selected ? " (selected)" : "");
				Button row = UIButton(entry.name, options.objectivesList.gameObject, () => { entry.ToggleSelected(); Refresh(); });
				label = row.GetComponentInChildren<TextMeshProUGUI>(true);
				foreach ((string suffix, System.Action<string> set) in new (string, System.Action<string>)[] { ("Amount", entry.SetAmountParsed), ("Years", entry.SetTimeParsed) })
					Child(name + suffix, row.gameObject).AddComponent<TMP_InputField>().onValueChanged.AddListener(t => { set(t); Refresh(); });
				refresh += Refresh;
			}
			foreach (OptionUI row in options.GetComponentsInChildren<OptionUI>(true))
			{
				TMP_InputField field = row.transform.Find("Field")?.GetComponent<TMP_InputField>();
				if (field && (row is StringOptionUI || row is IntOptionUI)) field.name = row.label.text.Replace(" ", "");
				if (row is ActionOptionUI action)
				{
					action.toggle.name = action.actionText.text.Replace(" ", "");
					bool objectives = action.label.text == options.localizations.objectives.name.ToUpper();
					GameObject list = (objectives ? options.objectivesList as MonoBehaviour
						: action.label.text == options.localizations.buildings.name.ToUpper() ? options.restrictedBuildings : options.permanentEvents).gameObject;
					action.toggle.onValueChanged.AddListener(on => { list.SetActive(on); if (objectives) refresh(); });
				}
			}
		}

		/// <summary>The game scene's editor panel, shown in editing mode: Export and Regenerate.</summary>
		public static void Setup(GameObject ui)
		{
			GameObject panel = Child("ScenarioEditor", ui, false);
			ScenarioEditorViewModel editor = panel.AddComponent<ScenarioEditorViewModel>();
			editor.scenarioExporter = panel.AddComponent<ScenarioExporter>();
			editor.dialog = MainMenu.instance.dialog;
			editor.generalLocalizations = generalLocalizations;
			editor.localizations = new ScenarioEditorViewModel.Localizations { scenarioExported = "Scenario exported",
				reloadGameInfo = "The scenario can be played once the game starts again. Restart now?", exit = "Restart" };
			UIButton("ExportScenario", panel, editor.ExportMap);
			UIButton("RegenerateMap", panel, editor.RegenerateMap);
			ui.AddComponent<EditorPanel>().panel = panel;
		}

		/// <summary>
		/// A new start of the game, as the export's dialog offers it (the game starts its program again and quits): the scenes'
		/// objects, the game data and the mod loader go, and the intro loads as at the start of a process.
		/// </summary>
		public static void Restart()
		{
			Debug.Log("restart");
			foreach (Transform root in Object.FindObjectsOfType<Transform>(true).Where(t => t.parent == null))
				Object.DestroyImmediate(root.gameObject);
			Object.DestroyImmediate(GameData.instance);
			ModLoader.instance = null;
			foreach ((System.Type type, string field) in new[] { (typeof(I18n), "_quittingApp"), (typeof(InputManager), "_hasInstance"), (typeof(MainMenu), "returnedFromGame"), (typeof(MainMenuReviewPopup), "popupDisplayed") })
				type.GetField(field, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
			typeof(MainMenuPopupController).GetProperty("playedOnce", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
			Time.timeScale = 1f;
			SceneManager.LoadScene(0);
		}
	}

	/// <summary>Shows the editor panel in editing mode, as the game's interface binds it to MainUI.isScenarioEditorActive.</summary>
	public class EditorPanel : MonoBehaviour, IWorldReadyListener
	{
		public GameObject panel;

		public void OnWorldBecameReady(bool isLoadedFromSavegame) => panel.SetActive(ScenarioManager.instance.isEditing);
	}
}
