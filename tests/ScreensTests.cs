/*
 * Five UI tests, each quitting in finally. They cover the scenario panel's objective and event
 * rows and the objective turning done, and the F key moving the camera into flyby and back. They
 * also cover the intro moving on to the main menu unaided, the tutorial popup offered on a fresh
 * menu and not again once refused, and heightmap choice refusing an unreadable file and shaping
 * the world from an image.
 */
using System.Linq;
using ProjectAutomata;
using UnityEngine;
using Xunit;

namespace Tests
{
	public class ScreensTests
	{
		[Fact]
		public void TheScenarioPanelListsTheObjectiveAndEventAndShowsTheObjectiveDone()
		{
			// Any exception logged while the scenario runs is kept, and the final assert requires
			// none; the handler is detached in finally.
			string exception = null;
			Application.LogCallback log = (text, trace, type) => { if (type == LogType.Exception) exception = text; };
			Application.logMessageReceived += log;
			try
			{
				ScenarioTests.PlayFirstMillion();
				ScenarioPanelViewModel panel = Object.FindObjectOfType<ScenarioPanelViewModel>();
				ScenarioComponentEntryUIView objective = panel.objectiveCategories.Single(c => c.name == "Money").elements.Single();
				Assert.Equal("Hold $1,000,000 in assets", objective.description);
				Assert.False(objective.completed);
				Assert.Equal("Export boom", panel.eventCategories.Single(c => c.name == "Events").elements.Single().status);
				GameStart.Click("Speed1");
				// With time running at Speed1, the loop waits, with a cap of 1500, for the
				// scenario to be marked complete. A few more frames run before the same row object
				// is checked, so it must be the kept row, updated in place.
				GameStart.RunUntil(() => ScenarioManager.instance.hasScenarioCompleted, 1500);
				EngineLoop.RunFrames(5);
				// The finished scenario's panel keeps its rows, the objective done.
				Assert.True(objective.completed);
				Assert.Null(exception);
			}
			finally
			{
				Application.logMessageReceived -= log;
				GameStart.Quit();
			}
		}

		[Fact]
		public void TheFlybyKeySwitchesTheCameraToFlybyAndBack()
		{
			try
			{
				GameStart.NewGame();
				Assert.Equal(CameraModeType.LOCKED, CameraManager.instance.activeMode.type);
				GameStart.Press(KeyCode.F);
				Assert.True(Object.FindObjectOfType<CameraModeViewModel>().isFlybyModeActive);
				// It flies from just above the water, in front of where the locked camera looked.
				Assert.InRange(Camera.main.transform.position.y, World.instance.water.waterLevel, World.instance.water.waterLevel + 30f);
				GameStart.Press(KeyCode.F);
				Assert.Equal(CameraModeType.LOCKED, CameraManager.instance.activeMode.type);
			}
			finally
			{
				GameStart.Quit();
			}
		}

		[Fact]
		public void TheIntroGoesOnToTheMainMenuByItself()
		{
			try
			{
				// The current game is quit and the preferences cleared before scene 0 is loaded,
				// so the intro runs with no stored settings.
				GameStart.Quit();
				PlayerPrefs.DeleteAll();
				UnityEngine.SceneManagement.SceneManager.LoadScene(0);
				// No key is pressed: the intro moves on once its delay has passed.
				GameStart.RunUntil(() => MainMenu.IsShown, 600);
				Assert.True(MainMenu.IsShown);
			}
			finally
			{
				GameStart.Quit();
			}
		}

		[Fact]
		public void TheTutorialIsOfferedAtTheFirstStartOfAVersionOnly()
		{
			try
			{
				GameStart.Menu();
				Assert.NotNull(GameObject.Find("TutorialPopup"));
				GameStart.Click("NoThanks");
				Assert.Null(GameObject.Find("TutorialPopup"));
				// The menu is opened again with the preferences kept. Finding Popups shows the
				// menu's popups are up, so the missing tutorial popup is a real refusal and not a
				// menu that has not loaded.
				GameStart.Menu(keepPrefs: true);
				Assert.NotNull(GameObject.Find("Popups"));
				Assert.Null(GameObject.Find("TutorialPopup"));
			}
			finally
			{
				GameStart.Quit();
			}
		}

		[Fact]
		public void AHeightmapThatIsNoImageIsRefusedAndTheWorldTakesItsHeightsFromTheImage()
		{
			try
			{
				GameStart.Menu();
				GameStart.Click("Career");
				GameStart.Click("Heightmaps");
				HeightmapSelectionViewModel heightmaps = Object.FindObjectOfType<HeightmapSelectionViewModel>();
				// Cycles the selection one step per click until the named heightmap is the
				// selected one.
				void Choose(string name)
				{
					while (heightmaps.selectedHeightmapName != name) GameStart.Click("NextHeightmap");
				}
				Choose("notes");
				GameStart.Click("Play");
				Assert.Equal("The heightmap could not be read", GameStart.Text("MainMenu/Dialog/Message"));
				// World.instance converts to false: no world was made from the refused file.
				Assert.False(World.instance);
				GameStart.Click("Option1");
				Choose("hill");
				GameStart.Play();
				// data/StreamingAssets/Heightmaps/hill.png: a hill in the middle of flat land, a lake to the east.
				Assert.True(World.Height.GetHeight(64, 64) > World.Height.GetHeight(40, 64));
				Assert.True(World.Height.GetHeight(40, 64) >= WorldWater.WaterLevel);
				Assert.True(World.Height.GetHeight(102, 64) < WorldWater.WaterLevel);
			}
			finally
			{
				GameStart.Quit();
			}
		}
	}
}
