using ProjectAutomata;
using ProjectAutomata.Events;
using UnityEngine;
using Xunit;

namespace Tests
{
	public class ConsoleTests
	{
		[Fact]
		public void TypedCommandRunsItsHandlerAndIsAnnounced()
		{
			var go = new GameObject("console");
			go.AddComponent<PAConsole>();
			int announced = 0;
			go.AddComponent<EventDispatcher>().AddReceiver<ConsoleCommandExecuteEvent>(go, e => announced++);
			EngineLoop.RunFrame();

			DevConsole.Console.ExecuteCommand("hyperspeed 4");
			Assert.Equal(4f, Time.timeScale);
			Assert.Equal(1, announced);

			DevConsole.Console.ExecuteCommand("hyperspeed fast");
			Assert.Equal(4f, Time.timeScale);
			Assert.Equal(1, announced);
			Time.timeScale = 1f;
			Object.Destroy(go);
			EngineLoop.RunFrame();
		}
	}
}
