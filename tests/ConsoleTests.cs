/*
 * Runs the game's developer console and checks what each typed line changes. The first test builds
 * a bare console object and sends commands straight to it, counting the announcements that an
 * EventDispatcher receives. Every other test starts a new game through GameStart, types lines with
 * Start.Scenes.Console, and reads the result from the world, from the money books, or from what
 * players see. Shown is the shared reader for on-screen text. Each game test calls GameStart.Quit
 * in its finally block, so the next test starts from no scene objects.
 */
using System.Linq;
using CodeStage.AdvancedFPSCounter;
using ProjectAutomata;
using ProjectAutomata.Events;
using TMPro;
using UI;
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
			// The counter records how many lines were announced. It stays at 1 after "hyperspeed
			// fast", so a line whose argument is not a number changes neither the time scale nor
			// the count.
			go.AddComponent<EventDispatcher>().AddReceiver<ConsoleCommandExecuteEvent>(go, e => announced++);
			// One frame runs before any command, so the new components have started by the time a
			// line is typed.
			EngineLoop.RunFrame();

			DevConsole.Console.ExecuteCommand("hyperspeed 4");
			Assert.Equal(4f, Time.timeScale);
			Assert.Equal(1, announced);

			DevConsole.Console.ExecuteCommand("hyperspeed fast");
			Assert.Equal(4f, Time.timeScale);
			Assert.Equal(1, announced);
			// Time.timeScale is shared by the whole process, and this test never reaches
			// GameStart.Quit, so it resets the scale and destroys its own object.
			Time.timeScale = 1f;
			Object.Destroy(go);
			EngineLoop.RunFrame();
		}

		// The texts that the object's active labels show, as a player reads them.
		static string[] Shown(string name) => GameObject.Find(name)?.GetComponentsInChildren<TextMeshProUGUI>().Where(t => t.isActiveAndEnabled).Select(t => t.text).ToArray() ?? new string[0];

		[Fact]
		public void SmallLoanMovesTheStatesMoneyToThePlayerUnderTheCheatCategory()
		{
			try
			{
				GameStart.NewGame();
				IMoneyAgent money = Player.localPlayer.Get<IMoneyAgent>();
				double before = MoneyManager.instance.GetBalance(money);
				GameDate today = TimeManager.instance.today;
				// "lots" is not a number, so the balance stays where it was. The third argument
				// rounds both doubles to whole units before comparing.
				Start.Scenes.Console("smallloan lots");
				Assert.Equal(before, MoneyManager.instance.GetBalance(money), 0);
				Start.Scenes.Console("smallloan 250000");
				Assert.Equal(before + 250000, MoneyManager.instance.GetBalance(money), 0);
				// The 250000 is booked as income under the cheat category for the days since the
				// test began, not just added to the balance.
				Assert.Equal(250000, money.GetIncome(today, TimeManager.instance.today, MoneyManager.instance.cheatCategory), 0);
			}
			finally
			{
				GameStart.Quit();
			}
		}

		[Fact]
		public void CoordinatesShowTheTileAndThePathQueryDebuggerReplaysAHarvestersPath()
		{
			try
			{
				// As the first world of a process, which sizes the game's per-tile maps from nothing.
				World.Size = World.SizeIndex = World.RegionCount = 0;
				// TransportTests' helper builds the harvester and its hub, asked for with a road.
				var (harvester, hub) = TransportTests.HarvesterAndHub(road: true);
				Tile.GetCoordinates(harvester.tile, out int x, out int y);
				Start.Scenes.Console("coordinates");
				// The camera takes its place a moment after the world is ready.
				GameStart.RunUntil(() => !float.IsNaN(Camera.main.transform.position.x), 200);
				CameraManager.instance.LookAt(harvester.tile, LookAtMovementType.IMMEDIATE);
				EngineLoop.RunFrame();
				Start.Program.PointAtTile(x, y);
				EngineLoop.RunFrames(3);
				// The label starts with the pointed tile's coordinates and its index. StartsWith
				// ignores whatever the label shows after that.
				Assert.StartsWith($"Tile {x} {y}, index {harvester.tile}", Shown("TilePosDebug")[0]);

				// The harvester's truck has its road path once its ore waits to go to the hub.
				BuildingTransportManager transport = harvester.GetComponent<BuildingTransportManager>();
				// RunUntil gives up after 3000 frames without failing. A truck that never gets a
				// path therefore fails on the lines below, not here.
				GameStart.RunUntil(() => transport.GetPathQueries().Length > 0, 3000);
				Start.Scenes.Console("pqd");
				GameStart.Click("SelectBuilding");
				GameStart.Press(KeyCode.L);
				PathfindingDebugUI debugger = Object.FindObjectOfType<PathfindingDebugUI>();
				// After SelectBuilding and the L key, the debugger must hold the harvester's
				// transport manager.
				Assert.Same(transport, debugger.debuggable);
				DebugPathQuery query = transport.GetPathQueries()[0];
				// The debugger lists each query as its start coordinates, " to ", then its end
				// coordinates.
				Assert.Contains(Tile.GetCoordinates(query.start) + " to " + Tile.GetCoordinates(query.end), Shown("PathfindingQueryDebugger"));

				GameStart.Click("Query1");
				// NextFrame steps the replay one frame, so the state text ends in "Frame 1", and
				// the panel shows that same text.
				GameStart.Click("NextFrame");
				Assert.Contains(debugger.pathQueryStateInfo, Shown("PathfindingQueryDebugger"));
				Assert.EndsWith("Frame 1", debugger.pathQueryStateInfo);
				GameStart.Click("Play");
				EngineLoop.RunFrames(60);
				// The last frame's best path runs from the query's start to its end.
				var last = debugger.analysisData.Last().colorData;
				// colorData is looked up by tile index. Both ends of the query must be green in
				// the replay's last frame.
				Assert.Equal(Color.green, last[query.start]);
				Assert.Equal(Color.green, last[query.end]);
				// Each coloured tile of the last frame has one drawn child under
				// DebugVisualizationRoot.
				Assert.Equal(last.Count, GameObject.Find("DebugVisualizationRoot").transform.childCount);
			}
			finally
			{
				GameStart.Quit();
			}
		}

		[Fact]
		public void KillEndsTheTownOfTheOpenTownCenterPanel()
		{
			try
			{
				GameStart.NewGame();
				GameStart.Click("Town center");
				BuildingPanelViewModel panel = Object.FindObjectOfType<BuildingPanelViewModel>();
				// The cast throws if the panel's settlement is not a Settlement.
				Settlement town = (Settlement)panel.building.settlement;
				Assert.NotEmpty(town.buildings.houses);
				// "kill" names no town; it acts on the town whose center panel is open.
				Start.Scenes.Console("kill");
				// The panel goes with its town center, at the end of the frame in which the line was typed.
				Assert.False(panel);
				EngineLoop.RunFrame();
				Assert.True(town.isDead);
				// The region's building becomes the deadtowncenter prefab, and every house of the
				// town is marked dead.
				Assert.Equal("deadtowncenter", town.region.regionalBuilding.prefab.name);
				Assert.All(town.buildings.houses, h => Assert.True(h.GetComponent<ResidentialBuilding>().isDead));
			}
			finally
			{
				GameStart.Quit();
			}
		}

		[Fact]
		public void FpsSwitchesTheCounterOnAndOff()
		{
			try
			{
				GameStart.NewGame();
				AFPSCounter counter = Object.FindObjectOfType<AFPSCounter>();
				// Shown also returns an empty array when no object with that name exists.
				Assert.Empty(Shown("FPSCounter"));
				Start.Scenes.Console("fps");
				EngineLoop.RunFrame();
				Assert.Equal(OperationMode.Normal, counter.OperationMode);
				Assert.Equal(new[] { "FPS 60" }, Shown("FPSCounter"));
				// The same line typed again switches the counter back off.
				Start.Scenes.Console("fps");
				EngineLoop.RunFrame();
				Assert.Equal(OperationMode.Disabled, counter.OperationMode);
				Assert.Empty(Shown("FPSCounter"));
			}
			finally
			{
				GameStart.Quit();
			}
		}

		[Fact]
		public void TopNotificationsShowTheConsolesNoticeAndTheAuctionWonForTenSeconds()
		{
			try
			{
				GameStart.NewGame();
				Start.Scenes.Console("create_top_notification Hello");
				EngineLoop.RunFrame();
				Assert.Equal(new[] { "Hello" }, Shown("TopNotifications"));

				// The prCampaign auction starts from this line, and the player's bid then wins it.
				// The win notice follows "Hello" in the list, in order.
				Start.Scenes.Console("trigger_pr_event prCampaign");
				Auction auction = AuctionsManager.instance.currentAuction;
				GameStart.Click("Bid");
				GameStart.RunUntil(() => AuctionsManager.instance.currentAuction == null, 600);
				EngineLoop.RunFrame();
				Assert.Equal(new[] { "Hello", $"{Player.localPlayer.actorName} won '{auction.description}'" }, Shown("TopNotifications"));

				// Both notices must be gone within 1200 frames.
				GameStart.RunUntil(() => Shown("TopNotifications").Length == 0, 1200);
				Assert.Empty(Shown("TopNotifications"));
			}
			finally
			{
				GameStart.Quit();
			}
		}
	}
}
