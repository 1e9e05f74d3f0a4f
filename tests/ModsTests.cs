/*
 * Exercises the main menu's mod manager and the mod loader across restarts. ClickInModManager
 * opens the manager, clicks a mod's entry by name to flip whether it is on, and returns that mod's
 * view model. A restart through GameStart.Menu with keepPrefs keeps that choice, so the next load
 * reflects it. One test points the root path at an empty temporary folder to act as a first run.
 */
using System.Linq;
using ProjectAutomata;
using Start;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests
{
	public class ModsTests : System.IDisposable
	{
		public void Dispose() => GameStart.Quit();

		static ModViewModel ClickInModManager(string mod)
		{
			MainMenu.instance.NavigateTo(MainMenu.ViewId.MOD_MANAGER);
			// The 15 frames let the manager's list fill before the click; Single fails if no mod,
			// or more than one, has that name.
			EngineLoop.RunFrames(15);
			Assert.True(EventSystem.SimulateClick(mod));
			return Object.FindObjectOfType<ModManagerViewModel>().mods.Single(m => m.name == mod);
		}

		[Fact]
		public void ModTurnedOffIsLeftOutOnTheNextLoadAndTakenInOnceTurnedOn()
		{
			GameStart.Menu();
			Assert.Contains(ModLoader.instance.code.loadedAssemblies, a => a.GetName().Name == "ExampleCode");
			ModViewModel code = ClickInModManager("Example Code");
			Assert.Equal(new[] { "Example" }, code.dependencies.Select(d => d.name));
			Assert.False(code.isEnabled);

			// With the prefs kept, the mod turned off is left out, so its assembly is not loaded.
			GameStart.Menu(keepPrefs: true);
			Assert.Equal(new[] { "Example Code" }, ModLoader.instance.disabledMods.Select(m => m.description.name));
			Assert.Empty(ModLoader.instance.code.loadedAssemblies);
			Assert.True(ClickInModManager("Example Code").isEnabled);

			GameStart.Menu(keepPrefs: true);
			Assert.Empty(ModLoader.instance.disabledMods);
			// Turned back on, all three mods load, in this order.
			Assert.Equal(new[] { "Example", "Languages", "Example Code" }, ModLoader.instance.loadedMods.Select(m => m.description.name));
		}

		[Fact]
		public void FirstRunWithNoModsFolderAndAModWithNoDescriptionLoadWithNoException()
		{
			// A first run: a player data folder with nothing in it yet.
			string root = Application.rootPath;
			Application.rootPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.IO.Path.GetRandomFileName());
			string exception = null, errorPath = null;
			Application.LogCallback log = (text, trace, type) => { if (type == LogType.Exception) exception = text; };
			Application.logMessageReceived += log;
			try
			{
				GameStart.Menu();
				Assert.Null(exception);
				Assert.Empty(ModLoader.instance.allMods);

				// The next start finds a mod folder with no description in it: the mod error is raised for it.
				string folder = System.IO.Directory.CreateDirectory(System.IO.Path.Combine(Application.persistentDataPath, "mods", "nodesc")).FullName;
				GameStart.Quit();
				PlayerPrefs.DeleteAll();
				// The start is run by hand rather than through GameStart.Menu, so that the mod
				// error handler is attached a few frames in and the test then waits for it.
				SceneManager.LoadScene(0);
				EngineLoop.RunFrames(10);
				Input.PressKey(KeyCode.Escape);
				EngineLoop.RunFrames(5);
				Object.FindObjectOfType<ModLoader>().modError += (mod, path, e) => errorPath = path;
				GameStart.RunUntil(() => errorPath != null, 100);
				Assert.Null(exception);
				Assert.Equal(folder, errorPath);
			}
			finally
			{
				Application.logMessageReceived -= log;
				GameStart.Quit();
				// The temporary folder is deleted while rootPath still points at it, and only then
				// is the old root restored.
				System.IO.Directory.Delete(Application.rootPath, true);
				Application.rootPath = root;
			}
		}

		[Fact]
		public void RestartIsAskedForAgainWhenLeftForLater()
		{
			GameStart.Menu();
			ClickInModManager("Example Code");
			GameStart.Click("Back");
			// Option2 of the dialog leaves the restart for later; going back into the manager and
			// leaving it asks again.
			GameStart.Click("Option2");
			MainMenu.instance.NavigateTo(MainMenu.ViewId.MOD_MANAGER);
			EngineLoop.RunFrames(15);
			GameStart.Click("Back");
			Assert.Equal("Mods changed", GameStart.Text("MainMenu/Dialog/Headline"));
		}
	}
}
