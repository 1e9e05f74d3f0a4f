/*
 * Builds the game's first scenes and their content in code, without scene files. Register stores
 * the version and the GDB content asset with Resources, then registers a setup callback for the
 * intro and the main menu and hands on to GameScene.Register. Asset makes every ScriptableObject:
 * it names the instance and runs a callback that fills it in. The setups make inactive roots and
 * children, set the fields that the components read, and wake the roots with Activate.
 * MainMenuSetup builds the menu's dialog, navigation, new game screens and mod loader, and lets
 * the other setup classes add their parts before anything is activated.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using ProjectAutomata;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Video;

namespace Start
{
	/// <summary>
	/// The game's first scenes as C# setups: the game objects and components that a scene holds, with the
	/// field values that their code reads, and the assets that the code loads through Resources.
	/// </summary>
	public static class Scenes
	{
		/// <summary>
		/// The same name is registered as a scene, loaded by the intro and given to MainMenu as its
		/// own scene name, so all three stay in step through this constant.
		/// </summary>
		public const string MainMenuScene = "MainMenu";
		/// <summary>
		/// Static so that one instance of each key action goes both into the GDB list and onto the
		/// main menu's toggle and delete buttons.
		/// </summary>
		static readonly InputButton toggleVersion = KeyAction("ToggleVersion", KeyCode.F9), deletePlayerPrefs = KeyAction("DeletePlayerPrefs", KeyCode.F10);

		/// <summary>The general texts that the new game screens, the world generation and the game's UI read.</summary>
		public static readonly GeneralLocalizations generalLocalizations = Asset<GeneralLocalizations>("GeneralLocalizations", l =>
		{
			// The one localization asset, built at class initialization, is shared by both new
			// game screens, their world panels and the heightmap parts, so a text set here reaches
			// all of them.
			l.ui = new GeneralLocalizations.UI { enabled = "Enabled", disabled = "Disabled", warning = "Warning", ok = "OK", cancel = "Cancel", reset = "Reset",
				resetHelpTooltip = "Reset to the defaults", none = "None", couldNotStartGame = "Could not start the game", invalidHeightmap = "The heightmap could not be read", select = "Select" };
			l.time = new GeneralLocalizations.Time { year = "year", years = "years", day = "day", days = "days", month = "month", months = "months" };
			l.terrain = new GeneralLocalizations.Terrain { ground = "Ground", water = "Water", all = "All" };
			l.worldGen = new GeneralLocalizations.WorldGen { worldGenFail = "The world could not be generated", noRegionsFound = "No regions were found",
				invalidHeightmap = "The heightmap could not be read", notEnoughTiles = "Not enough land for the regions", notEnoughFlatSpots = "Not enough flat land for the region centres",
				regionsTooClose = "The regions are too close to each other" };
		});

		/// <summary>
		/// Order matters: the GDB list is complete, with the new game options and Options' assets
		/// appended, before it is registered, and the scene setups only run later, when their
		/// scenes load.
		/// </summary>
		public static void Register()
		{
			Resources.Register("Version", Asset<GameVersion>("Version", v => { v.releaseType = GameVersion.ReleaseType.PUBLIC; v.major = 1; v.build = "0000"; }));
			// The list starts with the English language and the two key actions; the AddRange
			// calls below append to this same list.
			GameData gameData = Asset<GameData>("GDB", g => g.objects = new List<UnityEngine.Object>
			{
				Asset<Language>("lang_en-US", l => { l.keycode = "en-US"; l.displayName = "English"; }),
				toggleVersion,
				deletePlayerPrefs,
			});
			gameData.objects.AddRange(NewGameOptions());
			gameData.objects.AddRange(Options.Assets());
			Resources.Register("GDB", gameData);
			SceneManager.RegisterScene("Intro", IntroSetup);
			SceneManager.RegisterScene(MainMenuScene, MainMenuSetup);
			GameScene.Register();
		}

		// The new game's options, filtered by game mode: the world panel's (map size, road side, rivals, town names), the difficulty
		// panel's with its presets (each preset picks a value index of each option: 0 the easiest), and the data that the options list.
		static readonly GameMode career = Asset<GameMode>("career", m => m.categoryName = "Career"), freePlay = Asset<GameMode>("freeplay", m => m.categoryName = "Free play");
		/// <summary>
		/// The local functions Option and Difficulty capture assets and append each asset they
		/// make, so the returned list holds the modes, the presets, then every option and preset
		/// value in call order.
		/// </summary>
		static IEnumerable<UnityEngine.Object> NewGameOptions()
		{
			GameMode[] all = { career, freePlay }, careerOnly = { career };
			List<UnityEngine.Object> assets = new List<UnityEngine.Object> { career, freePlay };
			// Presets sort by descending uiOrder; the last one, which the panel switches to once an option differs, holds no values.
			Preset[] presets = new[] { "Easy", "Normal", "Hard", "Custom" }.Select((name, i) => Asset<Preset>(name, p => { p.displayName = name; p.uiOrder = 3 - i; })).ToArray();
			assets.AddRange(presets);
			// set runs last, after the shared fields, so an option's callback can override any of
			// them, as the hidden options do.
			T Option<T>(string id, int order, string displayName, string[] valueNames, GameMode[] modes, Action<T> set) where T : NewGameOption
			{
				T option = Asset<T>(id, o => { o.uiOrdering = order; o.displayName = displayName; o.description = ""; o.valueNames = valueNames; o.includedModes = modes; set(o); });
				assets.Add(option);
				return option;
			}
			// picks holds one value index for each preset, in preset order; with three picks,
			// Easy, Normal and Hard each get a PresetValue and Custom gets none.
			void Difficulty<TValue, TOption>(string id, int order, string displayName, string[] valueNames, TValue[] values, float[] scores, int[] picks, GameMode[] modes)
				where TOption : DifficultyOption<TValue>
			{
				// The score modifiers line up with the value indexes; an empty scores array gives
				// an option no score effect.
				TOption option = Option<TOption>(id, order, displayName, valueNames, modes, o => { o.values = values; o.scoreModifiers = scores; o.difficultyModifiers = new float[0]; });
				// The lambda below reads the shared loop variable i, but it is correct because
				// Asset calls it before the loop advances. For startingLoan, this makes
				// Easy_startingLoan pick index 0 ($3M), Normal_startingLoan 1 ($2M) and
				// Hard_startingLoan 2 ($1M).
				for (int i = 0; i < picks.Length; i++)
					assets.Add(Asset<PresetValue>(presets[i].name + "_" + id, v => { v.preset = presets[i]; v.option = option; v.valueIndex = picks[i]; }));
			}

			string[] sizeNames = { "Small", "Medium", "Large" };
			// Each map size is named by its index in sizeNames, so Composition.mapSizes needs at
			// most three entries or the lookup throws; the shown text is the name with the size
			// value in brackets.
			Option<WorldOptionInt>("mapSize", 0, "Map size", Composition.mapSizes.Select((s, i) => sizeNames[i] + " (" + s + ")").ToArray(), all, o => o.values = Composition.mapSizes);
			// Both hidden options keep one value per map size (1f and false), so their arrays
			// match the length of the mapSize option's values.
			Option<WorldOptionFloat>("mapSizePollutionIntensity", 0, "Pollution by map size", new string[0], all, o => { o.hidden = true; o.values = Composition.mapSizes.Select(s => 1f).ToArray(); });
			Option<WorldOptionBool>("staticBatching", 0, "Static batching", new string[0], all, o => { o.hidden = true; o.values = Composition.mapSizes.Select(s => false).ToArray(); });
			// Value index 0 stores RIGHT_HANDED and index 1 stores LEFT_HANDED as ints, matching
			// the order of the names.
			Option<WorldOptionInt>("roadOrientation", 1, "Traffic drives on the", new[] { "Right", "Left" }, all, o => o.values = new[] { (int)DriveLaneSide.RIGHT_HANDED, (int)DriveLaneSide.LEFT_HANDED });
			// This option holds no values itself; it names the AINumberGenerator type by its full
			// name and names that type's display name and order fields, which the two generators
			// below set.
			Option<DynamicWorldOption>("aiPlayers", 2, "Rivals", new string[0], careerOnly, o => { o.typeFullName = typeof(AINumberGenerator).FullName; o.nameField = "displayName"; o.uiOrderField = "uiOrder"; });
			// The world composition, no choice on the panel: its one value, the standard composition, is set once the content has loaded (ScenarioEditor).
			Option<WorldOptionGameObject>("composition", 0, "Composition", new string[0], all, o => o.hidden = true);
			Option<DynamicWorldOption>("townNameGenerator", 3, "Town names", new string[0], all, o => { o.typeFullName = typeof(SettlementNameList).FullName; o.nameField = "displayName"; o.uiOrderField = "uiOrder"; });
			// For each map size, aiCount is 0.
			assets.Add(Asset<AINumberGenerator>("noRivals", g => { g.displayName = "None"; g.uiOrder = 0; g.sizeMappings = Composition.mapSizes.Select(s => new AINumberGenerator.AINumberSizeMapping { mapSize = s, aiCount = 0 }).ToArray(); }));
			// aiCount is the size's index plus one: one rival on the first map size, two on the
			// second, three on the third.
			assets.Add(Asset<AINumberGenerator>("someRivals", g => { g.displayName = "Some"; g.uiOrder = 1; g.sizeMappings = Composition.mapSizes.Select((s, i) => new AINumberGenerator.AINumberSizeMapping { mapSize = s, aiCount = i + 1 }).ToArray(); }));

			// The preset row itself has empty score and difficulty modifier arrays.
			Option<DynamicDifficultyOptionPreset>("preset", 0, "Difficulty", new string[0], all, o => { o.scoreModifiers = new float[0]; o.difficultyModifiers = new float[0]; });
			string[] lowNormalHigh = { "Low", "Normal", "High" }, onOff = { "On", "Off" };
			// Scores by value index: index 0 gives -0.1, index 1 gives 0 and index 2 gives +0.1,
			// so the easiest choice lowers the score.
			float[] easierHarder = { -0.1f, 0f, 0.1f };
			// The loan values descend so that index 0 is the easiest, as for the presets' picks.
			Difficulty<float, DifficultyOptionFloat>("startingLoan", 1, "Starting loan", new[] { "$3M", "$2M", "$1M" }, new[] { 3f, 2f, 1f }, easierHarder, new[] { 0, 1, 2 }, careerOnly);
			// Picks {1,1,1} set every preset to Normal (0f), and the empty scores array gives
			// prices no score effect.
			Difficulty<float, DifficultyOptionFloat>("prices", 2, "Prices", lowNormalHigh, new[] { -0.25f, 0f, 0.25f }, new float[0], new[] { 1, 1, 1 }, all);
			Difficulty<float, DifficultyOptionFloat>("upkeep", 3, "Upkeep", lowNormalHigh, new[] { 0.75f, 1f, 1.25f }, easierHarder, new[] { 0, 1, 2 }, all);
			Difficulty<float, DifficultyOptionFloat>("dispatch", 4, "Dispatch costs", lowNormalHigh, new[] { 0.75f, 1f, 1.25f }, easierHarder, new[] { 0, 1, 2 }, all);
			// The stored value equals the index: 0 Plenty, 1 Normal, 2 Scarce.
			Difficulty<int, DifficultyOptionInt>("resourceFrequency", 5, "Resources", new[] { "Plenty", "Normal", "Scarce" }, new[] { 0, 1, 2 }, easierHarder, new[] { 0, 1, 2 }, all);
			// Every preset picks Off (index 1); choosing On gives a score of -0.2.
			Difficulty<bool, DifficultyOptionBool>("infiniteResources", 6, "Infinite resources", onOff, new[] { true, false }, new[] { -0.2f, 0f }, new[] { 1, 1, 1 }, all);
			Difficulty<WorldEventDifficultyValue, DifficultyOptionWorldEventDifficultyValue>("eventDifficulty", 7, "Events", new[] { "Easy", "Normal", "Hard" },
				new[] { new WorldEventDifficultyValue { chanceModifier = 0.5f, effect = 0 }, new WorldEventDifficultyValue { chanceModifier = 1f, effect = 1 },
					new WorldEventDifficultyValue { chanceModifier = 1.5f, effect = 2 } }, easierHarder, new[] { 0, 1, 2 }, all);
			Difficulty<PollutionIntensity, DifficultyOptionPollutionIntensity>("pollutionIntensity", 8, "Pollution", new[] { "Off", "Normal", "High" },
				new[] { new PollutionIntensity { intensity = 0f, falloff = 1f }, new PollutionIntensity { intensity = 1f, falloff = 1f }, new PollutionIntensity { intensity = 1.5f, falloff = 0.75f } },
				easierHarder, new[] { 0, 1, 2 }, all);
			// Picks {0,0,0} keep terraforming On in every preset, with no score effect; the
			// traffic line below works the same way.
			Difficulty<bool, DifficultyOptionBool>("terraforming", 9, "Terraforming", onOff, new[] { true, false }, new float[0], new[] { 0, 0, 0 }, all);
			Difficulty<bool, DifficultyOptionBool>("traffic", 10, "Traffic", onOff, new[] { true, false }, new float[0], new[] { 0, 0, 0 }, all);
			// Easy turns easy chains On and Normal and Hard turn them Off; On gives a score of
			// -0.2.
			Difficulty<bool, DifficultyOptionBool>("easyChains", 11, "Easy production chains", onOff, new[] { true, false }, new[] { -0.2f, 0f }, new[] { 0, 1, 1 }, all);
			return assets;
		}

		/// <summary>Types a line into the game's console and prints what the console writes (its copies of the engine's log aside).</summary>
		public static void Console(string text)
		{
			Debug.Log("console> " + text);
			// The line count before the command marks where the command's own output starts, and
			// Skip(from) prints only the lines added after it.
			int from = DevConsole.Console.lines.Count;
			DevConsole.Console.ExecuteCommand(text);
			// The game's console runs a line within a frame, whose end destroys what the command let go (a window closed with its building).
			EngineLoop.FlushDestroyed();
			// The pattern drops lines shaped like "[x] [Log]: hello", the console's copies of the
			// log. A plain line "done" prints as "console: done".
			foreach (string line in DevConsole.Console.lines.Skip(from).ToArray())
				if (!System.Text.RegularExpressions.Regex.IsMatch(line, @"^\[[^\]]*\] \[\w+\]: ")) System.Console.WriteLine("console: " + line);
		}

		/// <summary>
		/// The name is set before the callback runs, so a callback can already read it, and the
		/// instance is returned unsaved to any asset file.
		/// </summary>
		internal static T Asset<T>(string name, Action<T> set) where T : ScriptableObject
		{
			T asset = ScriptableObject.CreateInstance<T>();
			asset.name = name;
			set(asset);
			return asset;
		}

		// A content asset by its name.
		internal static T Data<T>(string name) where T : UnityEngine.Object => GameData.instance.GetAsset<T>(name);

		/// <summary>
		/// A single key each; the display name is the asset name.
		/// </summary>
		static InputButton KeyAction(string name, KeyCode key) => Asset<InputButton>(name, b => { b.displayName = name; b.keys = new[] { new Key { keyCode = key } }; });

		// A scene's objects are made inactive and filled in first; Activate then wakes them, as a scene load does.
		internal static GameObject Root(string name)
		{
			GameObject go = new GameObject(name);
			go.SetActive(false);
			return go;
		}

		/// <summary>
		/// The child keeps its local transform (worldPositionStays false). It only becomes active
		/// in the hierarchy when its root is activated, while a child made with active false stays
		/// hidden after Activate until code shows it.
		/// </summary>
		internal static GameObject Child(string name, GameObject parent, bool active = true)
		{
			GameObject go = new GameObject(name);
			go.transform.SetParent(parent.transform, false);
			go.SetActive(active);
			return go;
		}

		/// <summary>
		/// Roots are woken one by one in argument order.
		/// </summary>
		internal static void Activate(params GameObject[] roots)
		{
			foreach (GameObject root in roots) root.SetActive(true);
		}

		static void IntroSetup()
		{
			// The intro root plays a video on a RawImage child, and IntroScene moves on to the
			// main menu scene after its delay of 3.
			GameObject intro = Root("Intro");
			IntroScene scene = intro.AddComponent<IntroScene>();
			scene.sceneToLoad = MainMenuScene;
			scene.delay = 3f;
			scene.videoPlayer = intro.AddComponent<VideoPlayer>();
			scene.uiImage = Child("Video", intro).AddComponent<RawImage>();
			Activate(intro);
		}

		internal static TextMeshProUGUI Label(string name, GameObject parent) => Child(name, parent).AddComponent<TextMeshProUGUI>();

		/// <summary>
		/// The object's name also becomes the button's visible label text.
		/// </summary>
		internal static Button UIButton(string name, GameObject parent, UnityEngine.Events.UnityAction onClick)
		{
			GameObject go = Child(name, parent);
			Label("Label", go).text = name;
			Button button = go.AddComponent<Button>();
			button.onClick.AddListener(onClick);
			return button;
		}

		/// <summary>
		/// A mode's new game screen: the world and difficulty panels, whose rows are made from the option assets of the mode, and Play.
		/// </summary>
		static DifficultyScreenViewModel NewGameScreen(string name, GameObject parent, DifficultyScreenViewModel.GameMode mode, GameMode modeAsset, EasyDialog dialog)
		{
			// The screen starts inactive; the game modes navigation shows it.
			GameObject screen = Child(name, parent, false);
			DifficultyScreenViewModel model = screen.AddComponent<DifficultyScreenViewModel>();
			model.gameMode = mode;
			model.localizations = generalLocalizations;
			model.dialog = dialog;

			WorldOptionsUI world = model.worldOptions = OptionsPanel<WorldOptionsUI, WorldOptionDescription, EnumOptionUI>("WorldOptions", screen);
			world.gameMode = modeAsset;
			world.optionsType = "world";
			world.generalLocalizations = generalLocalizations;
			Ai.Menu(world);

			DifficultyOptionsUI difficulty = model.difficultyOptions = OptionsPanel<DifficultyOptionsUI, DifficultyOptionDescription, DifficultyEnumOptionUI>("DifficultyOptions", screen);
			difficulty.gameMode = modeAsset;
			difficulty.optionsType = "difficulty";
			// The score text sits inside the difficulty panel, under its own object.
			difficulty.scoreModifierText = Label("Score", difficulty.gameObject);

			// Listeners run in the order they are added, so Play stages the world before
			// LogStagedWorld reads it.
			Button play = UIButton("Play", screen, model.Play);
			play.onClick.AddListener(LogStagedWorld);
			return model;
		}

		public static TPanel OptionsPanel<TPanel, TDescription, TRow>(string name, GameObject parent) where TPanel : OptionsUI where TDescription : OptionDescription where TRow : EnumOptionUI
		{
			GameObject go = Child(name, parent);
			TPanel panel = go.AddComponent<TPanel>();
			panel.optionParent = Child("Options", go).transform;
			panel.descriptionController = Child("Description", go).AddComponent<TDescription>();
			panel.descriptionController.headline = Label("Headline", panel.descriptionController.gameObject);
			panel.descriptionController.description = Label("Text", panel.descriptionController.gameObject);

			// The row prefab: the option's name, and its value that the selection control steps through.
			GameObject row = EngineLoop.NewPrefab(typeof(TRow).Name.Replace("UI", ""));
			TRow ui = row.AddComponent<TRow>();
			ui.label = EngineLoop.NewPrefab("Name", row.transform).AddComponent<TextMeshProUGUI>();
			ui.selectionControl = row.AddComponent<EnumSelectionControl>();
			ui.selectionControl.label = EngineLoop.NewPrefab("Value", row.transform).AddComponent<TextMeshProUGUI>();
			WorldScene.NextButton(row, ui.label, ui.selectionControl.Next);
			// Only difficulty rows get a score text of their own.
			if (ui is DifficultyEnumOptionUI difficultyRow) difficultyRow.scoreModifierText = EngineLoop.NewPrefab("Score", row.transform).AddComponent<TextMeshProUGUI>();
			// A single prefab entry, for the Enum type, so every row of this panel is built from
			// this prefab.
			panel.prefabs = new[] { new OptionsUI.OptionPrefab { optionType = OptionsUI.OptionType.Enum, prefab = ui } };
			return panel;
		}

		/// <summary>Prints the world source that Play staged for the game scene, and stages it again for that scene to take.</summary>
		static void LogStagedWorld()
		{
			// If Play staged nothing, for example because it failed, nothing is printed or staged.
			if (!WorldStartupParameters.IsStaged()) return;
			WorldStartupParameters.WorldSource source = WorldStartupParameters.Retrieve().worldSource;
			WorldStartupParameters.Stage(source);
			// Only a generated world is described in detail; any other source is restaged without
			// output. A null town name list prints as an empty name.
			if (source is WorldStartupParameters.WorldSourceGenerate generate)
				Debug.Log("Staged " + source.GetType().Name + ": composition " + generate.userSpecification.composition.name
					+ " (" + string.Join(", ", generate.userSpecification.composition.GetComponents<WGBehaviour>().Select(b => b.GetType().Name)) + "), town names "
					+ generate.worldParameters.settlementNames?.displayName + ", world " + Newtonsoft.Json.JsonConvert.SerializeObject(generate.worldParameters)
					+ ", difficulty " + Newtonsoft.Json.JsonConvert.SerializeObject(generate.difficultyParameters)
					+ ", options " + string.Join(", ", generate.optionSelections.Select(o => o.Key + "=" + o.Value)));
		}

		static void MainMenuSetup()
		{
			GameObject audio = Root("Audio");
			// The snapshots and clips are bare objects with names only, enough for the fields that
			// the sound managers read.
			audio.AddComponent<SoundManager>().defaultSnapshot = new AudioMixerSnapshot { name = "Default" };
			audio.GetComponent<SoundManager>().speedSnapshots = new[] { "Paused", "Speed 1", "Speed 2", "Speed 3" }.Select(n => new AudioMixerSnapshot { name = n }).ToArray();
			MusicSoundManager music = Child("Music", audio).AddComponent<MusicSoundManager>();
			music.audioSource = music.gameObject.AddComponent<AudioSource>();
			music.introClip = new AudioClip { name = "Intro" };
			music.musicClips = new[] { new AudioClip { name = "Theme 1" }, new AudioClip { name = "Theme 2" } };

			GameObject init = Root("Initializers");
			init.AddComponent<GameOptionsInitializer>();
			// A single entry: 1920x1080 at scale 1.
			init.AddComponent<UIScaleInitializer>().resolutions = new[] { new UIScaleInitializer.Entry { width = 1920, height = 1080, scale = 1f } };
			init.AddComponent<MouseCursorInitializer>();

			GameObject menuRoot = Root("MainMenu");
			MainMenu menu = menuRoot.AddComponent<MainMenu>();
			// The main object is the menu's root, and the popups that Screens adds hang under it.
			menu.mainMenuMainObject = menuRoot;
			menu.mainMenuSceneName = MainMenuScene;
			menu.mainMenuWrappedObject = Child("Wrapped", menuRoot, false);
			menu.saveGameDialog = Child("SaveGameDialog", menuRoot, false);
			menu.toggleVersionButton = toggleVersion;
			menu.deletePlayerPrefsButton = deletePlayerPrefs;
			menu.dialogs = menuRoot.AddComponent<MainMenuDialogConfig>();
			menu.dialogs.exitToDesktop = new MainMenuDialogConfig.DialogConfig { title = "Exit", body = "Exit to desktop?" };

			GameObject dialogObject = Child("Dialog", menuRoot, false);
			// Both new game screens share this dialog.
			EasyDialog dialog = menu.dialog = dialogObject.AddComponent<EasyDialog>();
			dialog.headlineText = Label("Headline", dialogObject);
			dialog.messageText = Label("Message", dialogObject);
			dialog.option1GameObject = UIButton("Option1", dialogObject, dialog.OnOption1Clicked).gameObject;
			dialog.option2GameObject = UIButton("Option2", dialogObject, dialog.OnOption2Clicked).gameObject;
			// The search includes inactive objects because the dialog object starts inactive; it
			// finds the label that UIButton made.
			dialog.option1Text = dialog.option1GameObject.GetComponentInChildren<TextMeshProUGUI>(true);
			dialog.option2Text = dialog.option2GameObject.GetComponentInChildren<TextMeshProUGUI>(true);

			// One view a navigation entry, as MainMenu.ViewId numbers them; the game modes view shows on enable.
			NavigationMenuUI navigation = menu.mainNavigation = Child("Navigation", menu.mainMenuWrappedObject).AddComponent<NavigationMenuUI>();
			GameObject views = Child("Views", menu.mainMenuWrappedObject);
			// One entry for each number from 0 to MOD_MANAGER; a number with no ViewId name gets
			// the name "View" plus that number, so with MOD_MANAGER at n there are n + 1 views.
			navigation.menu = Enumerable.Range(0, (int)MainMenu.ViewId.MOD_MANAGER + 1).Select(i => new NavigationMenuUI.MenuEntry
			{
				content = new[] { Child(Enum.IsDefined(typeof(MainMenu.ViewId), i) ? ((MainMenu.ViewId)i).ToString() : "View" + i, views, false) },
			}).ToArray();
			navigation.selectedOnEnable = 0;
			UIButton("Mods", menu.mainMenuWrappedObject, () => menu.NavigateTo(MainMenu.ViewId.MOD_MANAGER));

			// The game modes view: a button a mode, each showing that mode's new game screen.
			GameObject modesView = navigation.menu[(int)MainMenu.ViewId.GAME_MODES].content[0];
			NavigationMenuUI modes = menu.gameModesNavigation = Child("GameModes", modesView).AddComponent<NavigationMenuUI>();
			// Screens.MainMenuSetup finds this screen by the name "CareerGame", so the name has to
			// stay.
			DifficultyScreenViewModel careerGame = NewGameScreen("CareerGame", modes.gameObject, DifficultyScreenViewModel.GameMode.CAREER, career, dialog);
			DifficultyScreenViewModel freePlayGame = NewGameScreen("FreePlayGame", modes.gameObject, DifficultyScreenViewModel.GameMode.FREEPLAY, freePlay, dialog);
			// Entry 0 is career and entry 1 is free play, which is what the Select(0) and
			// Select(1) buttons below rely on.
			modes.menu = new[] { careerGame, freePlayGame }.Select(s => new NavigationMenuUI.MenuEntry { content = new[] { s.gameObject } }).ToArray();
			UIButton("Career", modesView, () => modes.Select(0));
			UIButton("FreePlay", modesView, () => modes.Select(1));
			// The menu's difficulty panel is the career screen's.
			menu.difficultyOptionsUI = careerGame.difficultyOptions;
			UIButton("Exit", menu.mainMenuWrappedObject, menu.Exit);

			GameObject events = Root("EventSystem");
			// Without an EventSystem in the scene, the UI buttons get no clicks.
			events.AddComponent<EventSystem>();

			GameObject console = Root("Console");
			PAConsole paConsole = console.AddComponent<PAConsole>();
			paConsole.tilePosDebugGameObject = Child("TilePosDebug", console, false);
			paConsole.pathfindingQueryDebugger = Child("PathfindingQueryDebugger", console, false);

			// The mods load from the persistent data folder, where the start's build puts data/mods; the menu shows once they are loaded.
			GameObject loader = Root("ModLoader");
			ModLoader modLoader = loader.AddComponent<ModLoader>();
			modLoader.modLoadPath = "mods/";
			modLoader.prefabFolder = Child("Prefabs", loader, false);
			// The other setup classes add to the menu and the loader before any root is active, so
			// their components wake together with the rest.
			Options.MainMenuSetup(menu, modLoader);
			modLoader.onContentLoaded.AddListener(() => Debug.Log("Mod folder " + System.IO.Path.Combine(Application.persistentDataPath, modLoader.modLoadPath) + " read: "
				+ string.Join(", ", modLoader.allMods.Select(m => m.description.name + (m.isEnabled ? "" : " (disabled)")))));
			// A single Composition.Standard() result is shared by the menu and both screens
			// through the chained assignment, and it is set before the next listener shows the
			// menu.
			modLoader.onContentLoaded.AddListener(() => menu.standardComposition = careerGame.standardComposition = freePlayGame.standardComposition = Composition.Standard());
			modLoader.onContentLoaded.AddListener(menu.Show);
			Tools.MainMenuSetup(menu);
			Systems.MainMenuSetup(menu);
			GameTools.MainMenuSetup(menu);
			Scenario.MainMenuSetup(menu, modLoader);
			Tutorials.MainMenuSetup(menu, modLoader);
			Screens.MainMenuSetup(menu, modLoader);

			// These roots wake in this order; the playtime recorder root that Screens may create
			// activates itself.
			Activate(audio, init, menuRoot, events, console, loader);
		}
	}
}
