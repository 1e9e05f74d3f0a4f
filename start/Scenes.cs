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
		public const string MainMenuScene = "MainMenu";
		static readonly InputButton toggleVersion = KeyAction("ToggleVersion", KeyCode.F9), deletePlayerPrefs = KeyAction("DeletePlayerPrefs", KeyCode.F10);

		public static void Register()
		{
			Resources.Register("Version", Asset<GameVersion>("Version", v => { v.releaseType = GameVersion.ReleaseType.PUBLIC; v.major = 1; v.build = "0000"; }));
			GameData gameData = Asset<GameData>("GDB", g => g.objects = new List<UnityEngine.Object>
			{
				Asset<Language>("lang_en-US", l => { l.keycode = "en-US"; l.displayName = "English"; }),
				toggleVersion,
				deletePlayerPrefs,
			});
			Resources.Register("GDB", gameData);
			SceneManager.RegisterScene("Intro", IntroSetup);
			SceneManager.RegisterScene(MainMenuScene, MainMenuSetup);
			GameScene.Register();
		}

		/// <summary>Types a line into the game's console and prints what the console writes (its copies of the engine's log aside).</summary>
		public static void Console(string text)
		{
			Debug.Log("console> " + text);
			int from = DevConsole.Console.lines.Count;
			DevConsole.Console.ExecuteCommand(text);
			foreach (string line in DevConsole.Console.lines.Skip(from).ToArray())
				if (!System.Text.RegularExpressions.Regex.IsMatch(line, @"^\[[^\]]*\] \[\w+\]: ")) System.Console.WriteLine("console: " + line);
		}

		internal static T Asset<T>(string name, Action<T> set) where T : ScriptableObject
		{
			T asset = ScriptableObject.CreateInstance<T>();
			asset.name = name;
			set(asset);
			return asset;
		}

		static InputButton KeyAction(string name, KeyCode key) => Asset<InputButton>(name, b => { b.displayName = name; b.keys = new[] { new Key { keyCode = key } }; });

		// A scene's objects are made inactive and filled in first; Activate then wakes them, as a scene load does.
		internal static GameObject Root(string name)
		{
			GameObject go = new GameObject(name);
			go.SetActive(false);
			return go;
		}

		internal static GameObject Child(string name, GameObject parent, bool active = true)
		{
			GameObject go = new GameObject(name);
			go.transform.SetParent(parent.transform, false);
			go.SetActive(active);
			return go;
		}

		internal static void Activate(params GameObject[] roots)
		{
			foreach (GameObject root in roots) root.SetActive(true);
		}

		static void IntroSetup()
		{
			GameObject intro = Root("Intro");
			IntroScene scene = intro.AddComponent<IntroScene>();
			scene.sceneToLoad = MainMenuScene;
			scene.videoPlayer = intro.AddComponent<VideoPlayer>();
			scene.uiImage = Child("Video", intro).AddComponent<RawImage>();
			Activate(intro);
		}

		internal static TextMeshProUGUI Label(string name, GameObject parent) => Child(name, parent).AddComponent<TextMeshProUGUI>();

		internal static Button UIButton(string name, GameObject parent, UnityEngine.Events.UnityAction onClick)
		{
			GameObject go = Child(name, parent);
			Label("Label", go).text = name;
			Button button = go.AddComponent<Button>();
			button.onClick.AddListener(onClick);
			return button;
		}

		static void MainMenuSetup()
		{
			GameObject audio = Root("Audio");
			audio.AddComponent<SoundManager>().defaultSnapshot = new AudioMixerSnapshot { name = "Default" };
			audio.GetComponent<SoundManager>().speedSnapshots = new[] { "Paused", "Speed 1", "Speed 2", "Speed 3" }.Select(n => new AudioMixerSnapshot { name = n }).ToArray();
			MusicSoundManager music = Child("Music", audio).AddComponent<MusicSoundManager>();
			music.audioSource = music.gameObject.AddComponent<AudioSource>();
			music.introClip = new AudioClip { name = "Intro" };
			music.musicClips = new[] { new AudioClip { name = "Theme 1" }, new AudioClip { name = "Theme 2" } };
			music.playlist = new List<AudioClip>();

			GameObject init = Root("Initializers");
			init.AddComponent<GameOptionsInitializer>();
			init.AddComponent<UIScaleInitializer>().resolutions = new[] { new UIScaleInitializer.Entry { width = 1920, height = 1080, scale = 1f } };
			init.AddComponent<MouseCursorInitializer>();

			GameObject menuRoot = Root("MainMenu");
			MainMenu menu = menuRoot.AddComponent<MainMenu>();
			menu.mainMenuMainObject = menuRoot;
			menu.mainMenuSceneName = MainMenuScene;
			menu.mainMenuWrappedObject = Child("Wrapped", menuRoot, false);
			menu.saveGameDialog = Child("SaveGameDialog", menuRoot, false);
			menu.toggleVersionButton = toggleVersion;
			menu.deletePlayerPrefsButton = deletePlayerPrefs;
			menu.dialogs = menuRoot.AddComponent<MainMenuDialogConfig>();
			menu.dialogs.exitToDesktop = new MainMenuDialogConfig.DialogConfig { title = "Exit", body = "Exit to desktop?" };

			GameObject dialogObject = Child("Dialog", menuRoot, false);
			EasyDialog dialog = menu.dialog = dialogObject.AddComponent<EasyDialog>();
			dialog.headlineText = Label("Headline", dialogObject);
			dialog.messageText = Label("Message", dialogObject);
			dialog.option1GameObject = UIButton("Option1", dialogObject, dialog.OnOption1Clicked).gameObject;
			dialog.option2GameObject = UIButton("Option2", dialogObject, dialog.OnOption2Clicked).gameObject;
			dialog.option1Text = dialog.option1GameObject.GetComponentInChildren<TextMeshProUGUI>(true);
			dialog.option2Text = dialog.option2GameObject.GetComponentInChildren<TextMeshProUGUI>(true);

			// One view a navigation entry, as MainMenu.ViewId numbers them; the game modes view shows on enable.
			NavigationMenuUI navigation = menu.mainNavigation = Child("Navigation", menu.mainMenuWrappedObject).AddComponent<NavigationMenuUI>();
			GameObject views = Child("Views", menu.mainMenuWrappedObject);
			navigation.menu = Enumerable.Range(0, (int)MainMenu.ViewId.MOD_MANAGER + 1).Select(i => new NavigationMenuUI.MenuEntry
			{
				content = new[] { Child(Enum.IsDefined(typeof(MainMenu.ViewId), i) ? ((MainMenu.ViewId)i).ToString() : "View" + i, views, false) },
			}).ToArray();
			navigation.selectedOnEnable = 0;
			UIButton("Mods", menu.mainMenuWrappedObject, () => menu.NavigateTo(MainMenu.ViewId.MOD_MANAGER));
			UIButton("Exit", menu.mainMenuWrappedObject, menu.Exit);

			GameObject events = Root("EventSystem");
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
			modLoader.onContentLoaded = new ModLoader.ContentLoadedEvent();
			modLoader.onContentLoaded.AddListener(() => Debug.Log("Mod folder " + System.IO.Path.Combine(Application.persistentDataPath, modLoader.modLoadPath) + " read: "
				+ string.Join(", ", modLoader.allMods.Select(m => m.description.name + (m.isEnabled ? "" : " (disabled)")))));
			modLoader.onContentLoaded.AddListener(menu.Show);

			Activate(audio, init, menuRoot, events, console, loader);
		}
	}
}
