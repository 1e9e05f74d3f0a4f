using ProjectAutomata;
using UnityEngine;
using Xunit;

namespace Tests
{
	/// <summary>The tutorial from the main menu: a step advances once its placement is done; a placement elsewhere is refused.</summary>
	public class TutorialTests
	{
		// The tutorial from the menu's tutorials screen, past its welcome, the headquarters' build mode started from the bar.
		static void StartAtHeadquartersStep()
		{
			GameStart.Menu();
			GameStart.Click("Tutorial");
			GameStart.Click("Getting started");
			GameStart.Click("Basics");
			GameStart.RunUntil(() => World.instance && World.instance.isWorldReady && GameObject.Find("UI/Tutorial/NextShown/Next"), 600);
			GameStart.Click("Next");
			// The camera goes to the step's place.
			EngineLoop.RunFrames(60);
			GameStart.RunUntil(() => TutorialManager.instance.stepNumber == 2 && GameObject.Find("Headquarters"), 300);
			GameStart.Click("Headquarters");
		}

		static void ClickAt((int x, int y) tile)
		{
			Start.Program.PointAtTile(tile.x, tile.y);
			EngineLoop.RunFrames(3);
			GameStart.Press(KeyCode.Mouse0);
			EngineLoop.RunFrames(60);
		}

		[Fact]
		public void StepAdvancesWhenItsObjectiveIsDone()
		{
			try
			{
				StartAtHeadquartersStep();
				Assert.Equal("Every company needs its headquarters.", GameStart.Text("UI/Tutorial/Text"));
				ClickAt(Start.Tutorials.headquarters);
				Assert.True(Player.localPlayer.hqBuilt);
				GameStart.RunUntil(() => GameStart.Text("UI/Tutorial/Text") == "Trucks drive on roads.", 60);
				Assert.Equal("Trucks drive on roads.", GameStart.Text("UI/Tutorial/Text"));
			}
			finally
			{
				GameStart.Quit();
			}
		}

		[Fact]
		public void PlacementOutsideTheStepsPlaceIsRefused()
		{
			try
			{
				StartAtHeadquartersStep();
				(int x, int y) = Start.Tutorials.headquarters;
				ClickAt((x - 8, y - 8));
				Assert.Equal("Invalid placement: The tutorial asks for another place", SimpleTooltip.instance.Text.text);
				Assert.False(Player.localPlayer.hqBuilt);
				Assert.Equal(2, TutorialManager.instance.stepNumber);
			}
			finally
			{
				GameStart.Quit();
			}
		}
	}
}
