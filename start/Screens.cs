using System.Collections.Generic;
using System.Linq;
using ProjectAutomata;
using UnityEngine;
using static Start.Scenes;

namespace Start
{
	/// <summary>
	/// Screens of the game and the main menu: the running scenario's panel (ScenarioPanelViewModel: its objectives by category, its
	/// permanent events, its rules); the flyby camera (FlybyCameraMode, switched to and back by its key, F); the main menu's popups
	/// (MainMenuTutorialPopup at the first start of a version, MainMenuReviewPopup once the playtime is reached); the career screen's
	/// heightmap picker (HeightmapSelectionViewModel over the images in StreamingAssets/Heightmaps, data/StreamingAssets) and the
	/// composition of a heightmap world (WGImportHeightMap in place of the standard composition's land, coast and smoothing).
	/// </summary>
	public static class Screens
	{
		static InputButton Key(string name, KeyCode key, AxisType axis = AxisType.None) =>
			Asset<InputButton>(name, b => { b.displayName = name; b.keys = new[] { new ProjectAutomata.Key { keyCode = key, axisType = axis } }; });

		/// <summary>Once a process, after the base content: the content's scenario holds the export boom for its whole run.</summary>
		public static void Register()
		{
			Data<ScenarioDefinition>("firstmillion").scenarioParameters.permanentEvents = new[] { new ScenarioWorldEvent { data = Data<StaticWorldEventData>("exportBoom") } };
			// The flyby camera's keys: F switches to it and back; the camera keys move it, E and Q fly up and down, Shift runs, the mouse
			// looks around.
			foreach (InputButton button in new[] { Key("ToggleFlyby", KeyCode.F), Key("FlyUp", KeyCode.E), Key("FlyDown", KeyCode.Q), Key("FlybyRun", KeyCode.LeftShift),
				Key("LookYaw", KeyCode.None, AxisType.MouseX), Key("LookPitch", KeyCode.None, AxisType.MouseY) })
				GameData.instance.RegisterObject(button);
			GameData.instance.RegisterObject(Asset<ScenarioCategory>("scenarioevents", c => c.categoryName = "Events"));
			GameData.instance.RegisterObject(Asset<ScenarioCategory>("optional", c => c.categoryName = "Optional"));
			// The texts of its objective (its assets of its target) and of its time limit (the time left), in a category of its own.
			Data<ScenarioCategory>("money").uiDescriptionFormat = "Hold ${0:N0} in assets";
			Data<ScenarioCategory>("money").uiStatusFormat = "${0:N0} of ${1:N0}";
			ScenarioCategory time = Asset<ScenarioCategory>("timelimit", c => { c.categoryName = "Time"; c.uiStatusFormat = "{0} left"; });
			Data<ScenarioTimeConstraint>("time").category = time;
			GameData.instance.RegisterObject(time);
		}

		/// <summary>
		/// The main menu's parts: the popups, and the scenario screen's category of permanent events and of optional objectives. The
		/// review popup reads the playtime, whose recorder the menu starts (the one kept from a game, over scene loads, stays).
		/// </summary>
		public static void MainMenuSetup(MainMenu menu, ModLoader modLoader)
		{
			DifficultyScreenViewModel career = menu.GetComponentsInChildren<DifficultyScreenViewModel>(true).First(s => s.name == "CareerGame");
			GameObject picker = Child("HeightmapPicker", career.gameObject, false);
			HeightmapSelectionViewModel heightmaps = picker.AddComponent<HeightmapSelectionViewModel>();
			heightmaps.localizations = generalLocalizations;
			heightmaps.worldOptions = career.worldOptions;
			Child("Preview", picker).AddComponent<WorldOptionsHeightmapPreviewUI>();
			UIButton("Heightmaps", career.gameObject, () => picker.SetActive(!picker.activeSelf));
			UIButton("PrevHeightmap", picker, heightmaps.PrevHeightmap);
			UIButton("NextHeightmap", picker, heightmaps.NextHeightmap);
			Economy.Lines(picker, _ => new[] { "Heightmap " + heightmaps.selectedHeightmapName, heightmaps.isLoadingHeightmap ? "Loading" :
				$"Preview {heightmaps.selectedHeightmapTexture.width}x{heightmaps.selectedHeightmapTexture.height}", "Water level " + heightmaps.waterLevel });
			modLoader.onContentLoaded.AddListener(() => career.heightmapComposition = HeightmapComposition());

			if (!PlaytimeRecorder.instance)
			{
				GameObject playtime = Root(nameof(PlaytimeRecorder));
				playtime.AddComponent<PlaytimeRecorder>();
				playtime.SetActive(true);
			}
			GameObject popups = Child("Popups", menu.mainMenuMainObject);
			MainMenuTutorialPopup tutorial = Popup<MainMenuTutorialPopup>("TutorialPopup", popups, "Play the tutorial?");
			UIButton("PlayTutorial", tutorial.popup, () => { tutorial.ClosePopup(); menu.StartTutorial(0); });
			UIButton("NoThanks", tutorial.popup, tutorial.ClosePopup);
			// The review is asked for after a few seconds of play (0.001 hours), as a run of the start is short.
			MainMenuReviewPopup review = Popup<MainMenuReviewPopup>("ReviewPopup", popups, "Enjoying the game? Leave a review!");
			GameScene.Set(review, "requiredPlayHours", 0.001f);
			UIButton("Later", review.popup, review.ClosePopup);
			UIButton("NeverAsk", review.popup, () => { review.neverShowAgain = true; review.ClosePopup(); });

			ScenarioLoadUIViewModel scenarios = menu.GetComponentInChildren<ScenarioLoadUIViewModel>(true);
			scenarios.eventsCategory = Data<ScenarioCategory>("scenarioevents");
			scenarios.optionalObjectiveCategory = Data<ScenarioCategory>("optional");
		}

		/// <summary>The standard composition with the heights imported from the chosen image (its grey at the water level is the ground's height).</summary>
		static GameObject HeightmapComposition()
		{
			GameObject composition = Composition.Standard();
			composition.name = "HeightmapComposition";
			foreach (WGBehaviour land in new WGBehaviour[] { composition.GetComponent<WGBaseLand>(), composition.GetComponent<WGCoastline>(), composition.GetComponent<WGSmooth>() })
				Object.DestroyImmediate(land);
			WGImportHeightMap import = composition.AddComponent<WGImportHeightMap>();
			import.localizations = generalLocalizations;
			GameScene.Set(import, "maxHeight", 8);
			return composition;
		}

		static T Popup<T>(string name, GameObject parent, string text) where T : MainMenuPopupController
		{
			GameObject go = Child(name + "Controller", parent, false);
			T controller = go.AddComponent<T>();
			controller.popup = Child(name, go, false);
			Label("Text", controller.popup).text = text;
			go.SetActive(true);
			return controller;
		}

		/// <summary>The game scene's parts.</summary>
		public static void Setup(GameObject camera, GameObject ui)
		{
			// A world that fails to generate names its fault in the main menu's dialog.
			Object.FindObjectOfType<World>(true).generalLocalizations = generalLocalizations;
			GameScene.Set(camera.GetComponent<CameraManager>(), "_toggleFlyby", Data<InputButton>("ToggleFlyby"));
			FlybyCameraMode flyby = camera.GetComponentInChildren<FlybyCameraMode>(true);
			GameScene.Set(flyby, "_input", new FlybyCameraMode.InputSettings { moveLeftButton = Data<InputButton>("CameraLeft"), moveRightButton = Data<InputButton>("CameraRight"),
				moveForwardButton = Data<InputButton>("CameraUp"), moveBackButton = Data<InputButton>("CameraDown"), flyUpButton = Data<InputButton>("FlyUp"),
				flyDownButton = Data<InputButton>("FlyDown"), runButton = Data<InputButton>("FlybyRun"), yawAxis = Data<InputButton>("LookYaw"), pitchAxis = Data<InputButton>("LookPitch") });
			GameScene.Set(flyby, "_physicsRaycaster", camera.AddComponent<UnityEngine.EventSystems.PhysicsRaycaster>());
			GameScene.Set(flyby, "_fov", new FlybyCameraMode.LerpSettings { min = 30f, max = 60f });
			// The camera's mode (CameraModeViewModel) and where the camera is, over the HUD.
			GameObject mode = Child("CameraMode", ui);
			CameraModeViewModel modeView = mode.AddComponent<CameraModeViewModel>();
			Economy.Lines(mode, _ => new[] { (modeView.isFlybyModeActive ? "Flyby" : "Locked") + $" camera at {camera.transform.position.x:0.0}, {camera.transform.position.y:0.0}, {camera.transform.position.z:0.0}" });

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
