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
		public void TheTutorialIsOfferedAtTheFirstStartOfAVersionOnly()
		{
			try
			{
				GameStart.Menu();
				Assert.NotNull(GameObject.Find("TutorialPopup"));
				GameStart.Click("NoThanks");
				Assert.Null(GameObject.Find("TutorialPopup"));
				GameStart.Menu(keepPrefs: true);
				Assert.NotNull(GameObject.Find("Popups"));
				Assert.Null(GameObject.Find("TutorialPopup"));
			}
			finally
			{
				GameStart.Quit();
			}
		}
	}
}
