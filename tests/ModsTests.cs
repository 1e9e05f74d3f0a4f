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
		/// <summary>Ends the game as its process would: no scene objects, no mod loader, no game data that the mods filled.</summary>
		internal static void Quit()
		{
			foreach (Transform root in Object.FindObjectsOfType<Transform>(true).Where(t => t.parent == null))
				Object.DestroyImmediate(root.gameObject);
			if (Resources.Load<GameData>("GDB") != null) Object.DestroyImmediate(GameData.instance);
			ModLoader.instance = null;
		}

		public void Dispose() => Quit();

		/// <summary>
		/// Starts the game afresh, as a new process does, loads the main menu through the start's setup and runs it until the
		/// mods are loaded and the menu shows.
		/// </summary>
		internal static MainMenu StartMainMenu()
		{
			Quit();
			if (SceneManager.sceneCountInBuildSettings == 0) Scenes.Register();
			SceneManager.LoadScene(Scenes.MainMenuScene);
			for (int i = 0; i < 300 && !MainMenu.IsShown; i++) EngineLoop.RunFrame();
			Assert.True(MainMenu.IsShown);
			return MainMenu.instance;
		}

		static ModViewModel ClickInModManager(string mod)
		{
			MainMenu.instance.NavigateTo(MainMenu.ViewId.MOD_MANAGER);
			EngineLoop.RunFrames(15);
			Assert.True(EventSystem.SimulateClick(mod));
			return Object.FindObjectOfType<ModManagerViewModel>().mods.Single(m => m.name == mod);
		}

		[Fact]
		public void ModTurnedOffIsLeftOutOnTheNextLoadAndTakenInOnceTurnedOn()
		{
			StartMainMenu();
			Assert.Contains(ModLoader.instance.code.loadedAssemblies, a => a.GetName().Name == "ExampleCode");
			ModViewModel code = ClickInModManager("Example Code");
			Assert.Equal(new[] { "Example" }, code.dependencies.Select(d => d.name));
			Assert.False(code.isEnabled);

			StartMainMenu();
			Assert.Equal(new[] { "Example Code" }, ModLoader.instance.disabledMods.Select(m => m.description.name));
			Assert.Empty(ModLoader.instance.code.loadedAssemblies);
			Assert.True(ClickInModManager("Example Code").isEnabled);

			StartMainMenu();
			Assert.Empty(ModLoader.instance.disabledMods);
			Assert.Equal(new[] { "Example", "Example Code" }, ModLoader.instance.loadedMods.Select(m => m.description.name));
		}
	}
}
