using System;
using System.Linq;
using ProjectAutomata;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests
{
	/// <summary>
	/// Starts the game as the start does: its scenes and game data registered once, as the process starts, then the intro skipped and
	/// frames run until the main menu shows; a new game goes from there through the menu's Play. Each start begins as a new process
	/// would: no scene objects, no mod loader, the game data afresh from its asset, the player prefs and key bindings at their defaults.
	/// </summary>
	public static class GameStart
	{
		[System.Runtime.CompilerServices.ModuleInitializer]
		internal static void Register() => Start.Scenes.Register();

		/// <summary>Ends the game as its process would.</summary>
		public static void Quit()
		{
			foreach (Transform root in UnityEngine.Object.FindObjectsOfType<Transform>(true).Where(t => t.parent == null))
				UnityEngine.Object.DestroyImmediate(root.gameObject);
			UnityEngine.Object.DestroyImmediate(GameData.instance);
			ModLoader.instance = null;
			// A new process begins with the language system not yet shut down and no input manager.
			typeof(I18n).GetField("_quittingApp", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, false);
			typeof(InputManager).GetField("_hasInstance", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, false);
			// nor a menu that the game returned to.
			typeof(MainMenu).GetField("returnedFromGame", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, false);
			// nor the main menu's popups of the session (a game played, the review asked for).
			typeof(MainMenuPopupController).GetProperty("playedOnce", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, false);
			typeof(MainMenuReviewPopup).GetField("popupDisplayed", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, false);
			Time.timeScale = 1f;
		}

		public static MainMenu Menu(bool keepPrefs = false)
		{
			Quit();
			if (!keepPrefs) PlayerPrefs.DeleteAll();
			SceneManager.LoadScene(0);
			EngineLoop.RunFrames(10);
			Input.PressKey(KeyCode.Escape);
			RunUntil(() => MainMenu.IsShown, 300);
			Assert.True(MainMenu.IsShown);
			if (!keepPrefs)
			{
				// The key bindings, kept in their own file, begin from the defaults too.
				InputManager.instance.SetDefaultKeys();
				InputManager.instance.SaveOverridesToDisk();
			}
			return MainMenu.instance;
		}

		/// <summary>A new game of the mode, from the main menu as a player starts it; time runs at the first speed once the world is ready.</summary>
		public static int Seed = 1;

		public static void NewGame(string mode = "Career")
		{
			Menu();
			Click(mode);
			Play();
			EngineLoop.RunFrames(5);
			Click("Speed1");
		}

		/// <summary>The menu's Play, on to the world ready.</summary>
		public static void Play()
		{
			Click("Play");
			// Play seeds the world from the clock; a test's world is the same each run.
			var source = (WorldStartupParameters.WorldSourceGenerate)WorldStartupParameters.Retrieve().worldSource;
			source.worldParameters.seed = Seed;
			WorldStartupParameters.Stage(source);
			RunUntil(() => World.instance && World.instance.isWorldReady, 600);
			Assert.True(World.instance && World.instance.isWorldReady);
		}

		public static void RunUntil(Func<bool> done, int frames)
		{
			for (int i = 0; i < frames && !done(); i++) EngineLoop.RunFrame();
		}

		public static void Click(string name)
		{
			Assert.True(EventSystem.SimulateClick(name), name);
			EngineLoop.RunFrame();
		}

		public static void Press(KeyCode key)
		{
			Input.PressKey(key);
			EngineLoop.RunFrames(3);
		}

		public static string Text(string path) => GameObject.Find(path).GetComponent<TextMeshProUGUI>().text;
	}
}
