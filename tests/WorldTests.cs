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
