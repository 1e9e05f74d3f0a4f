using System.Linq;
using ProjectAutomata;
using UnityEngine;
using Xunit;

namespace Tests
{
	public class WorldTests
	{
		static string Events() => string.Join(" | ", GameObject.Find("UI/Events").GetComponentsInChildren<TMPro.TextMeshProUGUI>().Select(t => t.text));

		// The console's events: a static one applies its effect; a dynamic one shows its objective and outcomes, and missed, its
		// negative outcome follows.
		[Fact]
		public void EventTriggeredByConsoleShowsItsWindowAndItsOutcomeApplies()
		{
			try
			{
				GameStart.NewGame();
				ActorModifiers modifiers = Player.localPlayer.GetComponent<ActorModifiers>();
				DevConsole.Console.ExecuteCommand("trigger_static_event Export boom");
				EngineLoop.RunFrames(60);
				Assert.Contains("Export boom | The state pays more for what it buys | State Export +20%", Events());
				Assert.Equal(1.2f, modifiers.GetStateBoughtProductsPriceModifier(), 3);

				DevConsole.Console.ExecuteCommand("trigger_dynamic_event Ore drive");
				EngineLoop.RunFrames(60);
				Assert.Contains("objective: Produce 50 Ore", Events());
				Assert.Contains("if met: Export boom | if missed: Export slump", Events());
				GameStart.RunUntil(() => !Player.localPlayer.worldEvents.GetActiveDynamicEvents().Any(), 600);
				EngineLoop.RunFrames(60);
				Assert.Contains("Export slump | The state pays less for what it buys | State Export -20%", Events());
				Assert.Equal(1f, modifiers.GetStateBoughtProductsPriceModifier(), 3);
			}
			finally
			{
				GameStart.Quit();
			}
		}

		// A working mine pollutes the tiles that it stands on, and the O key shows the pollution overlay. The base content's mine has
		// no harvesters yet (production's part), so the test sets the working state that a working mine has.
		[Fact]
		public void PollutingBuildingRaisesPollutionAtItsTiles()
		{
			try
			{
				GameStart.Menu();
				GameStart.Click("Career");
				EngineLoop.RunFrames(2);
				GameStart.Click("NextPOLLUTION");
				GameStart.Click("Play");
				GameStart.RunUntil(() => ProjectAutomata.World.instance && ProjectAutomata.World.instance.isWorldReady, 600);
				EngineLoop.RunFrames(5);
				GameStart.Click("Speed1");
				Assert.Equal(1f, GameParametersManager.instance.difficulty.pollutionIntensity);
				ProjectAutomata.Building mine = ProjectAutomata.Building.Create(GameData.instance.GetAsset<ProjectAutomata.Building>("mine"), 64, 64, Direction.North, Player.localPlayer);
				mine.GetComponent<GathererHub>().enabled = false;
				mine.SetStateFlag(BuildingStateFlags.UserEnabled | BuildingStateFlags.RequirementsMet | BuildingStateFlags.IsWorking, true);
				Assert.Equal(0f, PollutionManager.instance.GetPollution(64, 64));
				GameStart.RunUntil(() => PollutionManager.instance.GetPollution(64, 64) > 0f, 300);
				Assert.Equal(1f, PollutionManager.instance.GetPollution(64, 64));
				Assert.Equal(1f, PollutionManager.instance.GetPollution(63, 65));
				Assert.Equal(0f, PollutionManager.instance.GetPollution(60, 60));
				GameStart.Press(KeyCode.O);
				EngineLoop.RunFrames(30);
				Assert.Equal("Overlay: Pollution", GameStart.Text("UI/PollutionLegend/Shown/Name"));
			}
			finally
			{
				GameStart.Quit();
			}
		}

		[Fact]
		public void UnknownEventNameIsReportedAndChangesNothing()
		{
			try
			{
				GameStart.NewGame();
				string error = null;
				Application.LogCallback log = (text, trace, type) => { if (type == LogType.Error) error = text; };
				Application.logMessageReceived += log;
				DevConsole.Console.ExecuteCommand("trigger_static_event Locust swarm");
				DevConsole.Console.ExecuteCommand("trigger_dynamic_event Locust swarm");
				Application.logMessageReceived -= log;
				EngineLoop.RunFrames(60);
				Assert.Equal("Can't trigger event 'Locust swarm' - no data found", error);
				Assert.Empty(Player.localPlayer.worldEvents.GetActiveStaticEvents());
				Assert.Empty(Player.localPlayer.worldEvents.GetActiveDynamicEvents());
				Assert.Equal("", Events());
			}
			finally
			{
				GameStart.Quit();
			}
		}
	}
}
