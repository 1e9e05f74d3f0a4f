using System;
using System.Linq;
using System.Reflection;
using ProjectAutomata;
using TMPro;
using UI;
using UI.DataBindings;
using UnityEngine;
using UnityEngine.EventSystems;
using static Start.Scenes;

namespace Start
{
	/// <summary>
	/// The game's systems: the speed keys, the calendar's log, autosave and quicksave with their keys, the tech tree panel, and the
	/// main menu's save dialog (the menu is the pause menu in the game) and load view.
	/// </summary>
	public static class Systems
	{
		/// <summary>The navigation entry of the load view, one that MainMenu.ViewId leaves unnamed.</summary>
		public const int LoadView = 1;
		static readonly ButtonCategory speedKeys = Asset<ButtonCategory>("speed", c => c.categoryName = "Game speed");
		static readonly InputButton pause = Key("Pause", KeyCode.Space, 0), speed1 = Key("Speed1", KeyCode.Alpha1, 1), speed2 = Key("Speed2", KeyCode.Alpha2, 2),
			speed3 = Key("Speed3", KeyCode.Alpha3, 3), quicksave = Key("Quicksave", KeyCode.F5, 4), quickload = Key("Quickload", KeyCode.F8, 5);

		static InputButton Key(string name, KeyCode key, int order) => Asset<InputButton>(name, b =>
		{
			b.displayName = name;
			b.category = speedKeys;
			b.uiOrder = order;
			b.keys = new[] { new Key { keyCode = key } };
		});

		/// <summary>Once a process: the keys in the game data, the savegame format; the saves go to the stand-in's application data folder (the user's, in a built game).</summary>
		public static void Register()
		{
			Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", System.IO.Directory.CreateDirectory(System.IO.Path.Combine(Application.rootPath, "appdata")).FullName);
			// The game's savegame format: the one after the last savegame updater's (125).
			GameVersion.Get().savegameVersion = 126;
			foreach (UnityEngine.Object asset in new UnityEngine.Object[] { speedKeys, pause, speed1, speed2, speed3, quicksave, quickload })
				GameData.instance.RegisterObject(asset);
		}

		/// <summary>The game scene's part: the speed keys, the save animations and their keys, and the calendar's log.</summary>
		public static void GameSceneSetup(GameObject managers, GameObject ui)
		{
			TechTreePanel(managers, ui);
			SpeedControls speed = managers.GetComponentInChildren<SpeedControls>(true);
			speed.pauseButton = pause;
			speed.speedButtons = new[] { speed1, speed2, speed3 };
			AutosaveManager autosave = managers.GetComponentInChildren<AutosaveManager>(true);
			autosave.uiAnimation = Child("AutosaveAnimation", autosave.gameObject, false).AddComponent<Animator>();
			QuicksaveManager quick = managers.GetComponentInChildren<QuicksaveManager>(true);
			quick.uiAnimation = Child("QuicksaveAnimation", quick.gameObject, false).AddComponent<Animator>();
			quick.quickSaveButton = quicksave;
			quick.quickLoadButton = quickload;
			managers.AddComponent<CalendarLog>();
			// The town center's ambience source, a part of its prefab that the content's town center model leaves out (a loaded game sets its sound).
			TownCenter center = GameData.instance.GetAsset<Building>("towncenter")?.GetComponent<TownCenter>();
			if (center && !center.audioSource) center.audioSource = center.gameObject.AddComponent<ProximityBasedAudioSource>();
			// The game's interface selects its input fields through the event system.
			Activate(Root("EventSystem").AddComponent<EventSystem>().gameObject);
		}

		/// <summary>
		/// The tech tree panel (TechTree in the HUD opens it): the tree's unlocks in its grid, a row an unlock (named after it: a click selects
		/// it), Research for the selected one; the research manager's config with its bill category and notification from the content.
		/// </summary>
		static void TechTreePanel(GameObject managers, GameObject ui)
		{
			managers.GetComponentInChildren<TechTreeManager>(true).config = Asset<TechTreeManagerConfig>("techtree", c =>
			{
				c.efficiencyUnlocks = new System.Collections.Generic.List<TechTreeUnlock>();
				c.researchCostsBillCategory = c.refundBillCategory = GameData.instance.GetAsset<MoneyBillCategory>("research");
				c.researchCompletedNotification = GameData.instance.GetAsset<NotificationSpecification>("researchcompleted");
			});
			// The sounds of starting research and of an unlock by tier: blank clips.
			AudioManager audio = managers.GetComponentInChildren<AudioManager>(true);
			audio.startResearchEvent = Asset<SimpleAudioEvent>("startresearch", e => e.clips = new[] { new AudioClip { name = "Start research" } });
			audio._techTreeTierUnlockClips = Enumerable.Range(0, 4).Select(t => new AudioClip { name = "Unlock tier " + t }).ToArray();
			GameObject panel = Child("TechTreePanel", ui, false);
			TechTreeMainUIViewModel main = panel.AddComponent<TechTreeMainUIViewModel>();
			TechTreeUnlockGrid grid = Child("Grid", panel).AddComponent<TechTreeUnlockGrid>();
			TechTreeUnlockGridLineRenderer lines = grid.gameObject.AddComponent<TechTreeUnlockGridLineRenderer>();
			Set(lines, "_grid", grid.gameObject.AddComponent<UnityEngine.UI.GridLayoutGroup>());
			Set(lines, "_lineRenderer", grid.gameObject.AddComponent<UILineRenderer>());
			Set(grid, "_columnCount", 1);
			Set(grid, "_lineRenderer", lines);
			Set(main, "_grid", grid);
			Set(main, "_unlockTooltip", Child("Tooltip", panel).AddComponent<TechTreeUnlockTooltipViewModel>());
			panel.AddComponent<TechTreeRows>();
			UIButton("Research", panel, () => main.selectedUnlock?.Research());
			UIButton("TechTree", ui.transform.Find("HUD").gameObject, () => panel.SetActive(!panel.activeSelf));
		}

		static void Set(object o, string field, object value) => GameScene.Set(o, field, value);

		/// <summary>
		/// The main menu's part: Save (in the game, where Escape shows the menu) opens the save dialog with its name field; Load opens the
		/// load view, a row a savegame (named after it: a click selects it, a second click loads it).
		/// </summary>
		public static void MainMenuSetup(MainMenu menu)
		{
			MainMenuDialogConfig dialogs = menu.dialogs;
			dialogs.loadOutdatedSavegame = new MainMenuDialogConfig.DialogConfig { title = "Outdated savegame", body = "This savegame is from an older version. Load it anyway?", option1 = "Load", option2 = "Cancel" };
			dialogs.loadedSavegameMissingMods = new MainMenuDialogConfig.DialogConfig { title = "Missing mods", body = "This savegame needs mods that are missing: {0}. Load it anyway?", option1 = "Load", option2 = "Cancel" };
			dialogs.loadedSavegameOutdatedMods = new MainMenuDialogConfig.DialogConfig { title = "Outdated mods", body = "This savegame was made with other mod versions: {0}. Load it anyway?", option1 = "Load", option2 = "Cancel" };
			dialogs.overwriteSavegame = new MainMenuDialogConfig.DialogConfig { title = "Overwrite", body = "Overwrite this savegame?", option1 = "Overwrite", option2 = "Cancel" };
			dialogs.loadSavegameInGame = new MainMenuDialogConfig.DialogConfig { title = "Load", body = "Load this savegame? Unsaved progress is lost.", option1 = "Load", option2 = "Cancel" };
			dialogs.deleteAllSavegames = new MainMenuDialogConfig.DialogConfig { title = "Delete", body = "Delete all savegames?", option1 = "Delete", option2 = "Cancel" };

			GameObject view = menu.mainNavigation.menu[LoadView].content[0];
			view.name = "LoadView";
			menu.savegameUi = Savegames(view, menu);
			UIButton("DeleteAll", view, menu.savegameUi.PurgeSavegames);
			UIButton("Load", menu.mainMenuWrappedObject, () => menu.mainNavigation.Select(LoadView));

			SavegameUI save = Savegames(menu.saveGameDialog, menu);
			GameObject nameObject = Child("SaveName", menu.saveGameDialog);
			TMP_InputField field = nameObject.AddComponent<TMP_InputField>();
			field.textComponent = Label("Text", nameObject);
			// The name field takes the world's name when the dialog opens; Enter or the button saves under the name in the field.
			SavegameInputFieldUI input = nameObject.AddComponent<SavegameInputFieldUI>();
			SavegameInputFieldUI.TriggerSaveEvent trigger = new SavegameInputFieldUI.TriggerSaveEvent();
			trigger.AddListener(() => { save.CreateSavegame(field.text); menu.saveGameDialog.SetActive(false); });
			typeof(SavegameInputFieldUI).GetField("_inputField", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(input, field);
			typeof(SavegameInputFieldUI).GetField("triggerSave", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(input, trigger);
			UIButton("SaveButton", menu.saveGameDialog, trigger.Invoke);
			UIButton("Save", menu.mainMenuWrappedObject, () => { if (menu.canSaveGame) menu.saveGameDialog.SetActive(true); });
		}

		static SavegameUI Savegames(GameObject parent, MainMenu menu)
		{
			SavegameUI ui = parent.AddComponent<SavegameUI>();
			ui.dialog = menu.dialog;
			ui.dialogs = menu.dialogs;
			parent.AddComponent<DataBindingStaticRoot>().boundObject = ui;
			GameObject row = EngineLoop.NewPrefab("Savegame");
			row.AddComponent<DataBindingListElement>();
			row.AddComponent<SavegameRow>();
			GameObject list = Child("Savegames", parent);
			DataBindingListLeaf leaf = list.AddComponent<DataBindingListLeaf>();
			leaf.targetField = SerializableFieldPropertyInfo.Get(typeof(SavegameUI).GetField(nameof(SavegameUI.savegames)));
			leaf.elementPrefab = row.GetComponent<DataBindingListElement>();
			return ui;
		}
	}

	/// <summary>A savegame's row: named and labelled after the save's name and time; a click selects it, a click on the selected one loads it.</summary>
	public class SavegameRow : MonoBehaviour, IPointerClickHandler
	{
		SavegameUI.SavegameUIEntry entry => GetComponent<DataBindingListElement>().element as SavegameUI.SavegameUIEntry;

		void Start()
		{
			name = entry.header.name;
			Label("Label", gameObject).text = entry.header.name + " (" + entry.timeString + ")";
		}

		public void OnPointerClick(PointerEventData eventData) => GetComponentInParent<SavegameUI>().SetSavegameEntryAndLoadGameWhenAlreadySet(entry);
	}

	/// <summary>
	/// The grid's unlocks of the selected tree as rows (the grid shows the tree that the panel selects): each labelled with the unlock's name
	/// and state (locked, researching with its progress, unlocked); a click selects it.
	/// </summary>
	public class TechTreeRows : MonoBehaviour
	{
		void Update()
		{
			TechTreeMainUIViewModel main = GetComponent<TechTreeMainUIViewModel>();
			TechTreeUnlockGrid grid = GetComponentInChildren<TechTreeUnlockGrid>();
			grid.selectedTechTree = main.selectedTree;
			foreach (TechTreeUnlockUIViewModel unlock in grid.unlocks.Where(u => !u.empty))
			{
				Transform row = grid.transform.Find(unlock.unlock.name);
				if (row == null)
				{
					row = UIButton(unlock.unlock.name, grid.gameObject, () => main.SelectUnlock(unlock)).transform;
					row.gameObject.SetActive(true);
				}
				row.GetComponentInChildren<TextMeshProUGUI>().text = unlock.unlockName + ": " + (Player.localPlayer.techTree.IsUnlocked(unlock.unlock) ? "unlocked" : unlock.researching
					? "researching " + Mathf.RoundToInt(unlock.researchProgress * 100f) + "%" : "locked") + (main.selectedUnlock == unlock ? " (selected)" : "");
			}
			// What the unlocks give: the buildings that the player may build, and their prices.
			TextMeshProUGUI buildings = transform.Find("Buildings")?.GetComponent<TextMeshProUGUI>() ?? Label("Buildings", gameObject);
			TechTreeAgent agent = Player.localPlayer.GetComponent<TechTreeAgent>();
			buildings.text = string.Join(", ", grid.unlocks.Where(u => !u.empty).SelectMany(u => u.unlock is TechTreeBuildingUnlock b ? new[] { b.building }
				: u.unlock is TechTreeBuildingPriceUnlock p ? p.buildings : new Building[0]).Distinct().Select(b => b.buildingName + (agent.IsBuildingUnlocked(b) ? "" : " (locked)")
				+ " " + Currency.ToString(agent.GetBuildingCost(b), CurrencyFormat.AUTO)));
		}
	}

	/// <summary>Logs the months and years as the time manager's events pass them.</summary>
	public class CalendarLog : MonoBehaviour, IWorldReadyListener
	{
		public void OnWorldBecameReady(bool isLoadedFromSavegame)
		{
			TimeManager.instance.onMonthStart += date => Debug.Log("Month start: " + date.ToUiString());
			TimeManager.instance.onYearStart += date => Debug.Log("Year start: " + date.ToUiString());
			Debug.Log("World ready" + (isLoadedFromSavegame ? " (loaded)" : "") + ": " + TimeManager.instance.dateVisual + ", buildings "
				+ string.Join(", ", FindObjectsOfType<Building>().Select(b => b.name).OrderBy(n => n)));
		}
	}
}
