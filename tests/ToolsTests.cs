/*
 * Drives a running game the way a player would, pressing keys, scrolling, moving the pointer and
 * clicking UI objects by name through GameStart and Input, and stepping the engine with
 * EngineLoop.RunFrames or GameStart.RunUntil until the effect can be seen. Each test then checks
 * the state of the game's managers and view models: camera, overlays, query window, pause menu,
 * notifications, help, building analysis, production statistics and recipe book. Most tests start
 * with GameStart.NewGame and let frames pass before acting, so the camera has settled. Dispose
 * runs after every test and ends the game, so no game state is carried from one test to the next.
 */
using System.Linq;
using ProjectAutomata;
using UnityEngine;
using Xunit;

namespace Tests
{
	/// <summary>The tools around a running game: the camera, the overlays, the query tool and the pause menu with the way back.</summary>
	public class ToolsTests : System.IDisposable
	{
		/// <summary>
		/// Puts the pointer back at the screen's centre, since the query test leaves it over a
		/// building, then quits the running game.
		/// </summary>
		public void Dispose()
		{
			Input.SetMousePosition(new Vector3(Screen.width / 2, Screen.height / 2, 0f));
			GameStart.Quit();
		}

		[Fact]
		public void CameraMovesByKeyAndZoomsByWheelAndTheOverlaysSwitch()
		{
			GameStart.NewGame();
			// The camera first moves on its own to where the game starts.
			EngineLoop.RunFrames(120);
			LockedCameraMode camera = Object.FindObjectOfType<LockedCameraMode>();
			// The target is read again straight after the press with no frames run, so the check
			// is on the target the key sets, not on the camera's eased position.
			Vector3 start = camera.targetPosition;
			GameStart.Press(KeyCode.D);
			Assert.NotEqual(start, camera.targetPosition);
			float zoom = camera.zoom;
			// Scrolling up by 3 lowers the zoom value within 60 frames, and PageDown raises it
			// again.
			Input.Scroll(new Vector2(0f, 3f));
			EngineLoop.RunFrames(60);
			Assert.True(camera.zoom < zoom);
			zoom = camera.zoom;
			GameStart.Press(KeyCode.PageDown);
			EngineLoop.RunFrames(60);
			Assert.True(camera.zoom > zoom);

			GameStart.Press(KeyCode.P);
			Assert.True(MapOverlayManager.instance.IsOverlayVisible("pollution"));
			// Showing traffic hides pollution, so at most one of these two overlays is visible at
			// a time.
			GameStart.Click("Traffic (H)");
			Assert.True(MapOverlayManager.instance.IsOverlayVisible("traffic"));
			Assert.False(MapOverlayManager.instance.IsOverlayVisible("pollution"));
		}

		[Fact]
		public void CameraRotatesByKeyAfterAnAnimatedLookAt()
		{
			GameStart.NewGame();
			EngineLoop.RunFrames(120);
			LockedCameraMode camera = Object.FindObjectOfType<LockedCameraMode>();
			// An event's entry moves the camera to its town in an animation; once it has ended, E turns the camera.
			Building town = SettlementManager.instance.settlements.First().region.regionalBuilding;
			// The animated move gets 120 frames to finish before E is pressed, as an event's entry
			// would leave it.
			CameraManager.instance.LookAt(town, LookAtMovementType.ANIMATED);
			EngineLoop.RunFrames(120);
			Vector3 rotation = camera.rotationController.TargetRotation;
			GameStart.Press(KeyCode.E);
			Assert.NotEqual(rotation, camera.rotationController.TargetRotation);
		}

		[Fact]
		public void QueryToolShowsTheBuildingUnderThePointer()
		{
			GameStart.NewGame();
			EngineLoop.RunFrames(120);
			GameStart.Click("Query");
			// (The state's building, off the map, is left aside.)
			Building building = BuildingManager.instance.buildingsList.First(b => !(b.GetOwner() is State));
			// Projecting the building's world position to the screen puts the pointer over it, and
			// 20 frames let the query window take up its title and parameters.
			Input.SetMousePosition(Camera.main.WorldToScreenPoint(building.transform.position));
			EngineLoop.RunFrames(20);
			Assert.Equal(building.buildingName, GameStart.Text("UI/QueryTool/QueryWindow/Title"));
			Assert.Contains(QueryToolUI.instance.parameters, p => p.name == "BuildingName" && p.value.Contains(building.buildingName));
		}

		[Fact]
		public void EscapePausesAndTheWayBackLeadsIntoANewGame()
		{
			GameStart.NewGame();
			// The first Escape closes the construction bar's open menu.
			GameStart.Press(KeyCode.Escape);
			GameStart.Press(KeyCode.Escape);
			// While the menu is shown the time scale is 0, and closing it with Escape sets it back
			// to 1.
			Assert.True(MainMenu.IsShown);
			Assert.Equal(0f, Time.timeScale);
			GameStart.Press(KeyCode.Escape);
			Assert.False(MainMenu.IsShown);
			Assert.Equal(1f, Time.timeScale);

			GameStart.Press(KeyCode.Escape);
			GameStart.Click("ExitToMainMenu");
			GameStart.Click("Option1");
			// Waits up to 600 frames until the world is gone and the main menu is up, after the
			// dialog's Option1 has been clicked.
			GameStart.RunUntil(() => !World.instance && MainMenu.IsShown, 600);
			Assert.True(MainMenu.IsShown);
			GameStart.Click("Career");
			// The test passes if a second game starts from the menu without throwing.
			GameStart.Play();
		}

		[Fact]
		public void NotificationIsListedOpensItsBuildingAndIsDismissed()
		{
			GameStart.NewGame();
			EngineLoop.RunFrames(120);
			// The state's own building is skipped, so the notification targets a building with a
			// town.
			Building building = BuildingManager.instance.buildingsList.First(b => b != State.instance.stateBuilding);
			NotificationManager.instance.AddNotification(GameData.instance.GetAsset<NotificationSpecification>("noroad"), building);
			// The list makes the category's row and the row takes its name each at a leaf's update, a tenth of a second apart and
			// the first at a random offset: up to twelve frames, the random draws left by whatever ran before in the process.
			EngineLoop.RunFrames(30);
			GameStart.Click("Notifications");
			EngineLoop.RunFrames(30);
			Assert.Contains(building.buildingName + " / " + building.settlement.actorName + " is not connected to a road", GameObject.Find("NotificationList").GetComponentsInChildren<TMPro.TextMeshProUGUI>().Select(t => t.text));
			GameStart.Click("No road connection");
			EngineLoop.RunFrames(10);
			Vector3 target = Object.FindObjectOfType<LockedCameraMode>().targetPosition;
			// Only the ground plane counts: with a target at x 10.5, z 4 and the building at 10,
			// 5, the distance is about 1.12, under the 2 allowed.
			Assert.True(new Vector2(target.x - building.transform.position.x, target.z - building.transform.position.z).magnitude < 2f);
			GameStart.Click("Dismiss");
			// Single also asserts that exactly one notification category exists at this point.
			Assert.Empty(NotificationManager.instance.categories.Single().notifications);
		}

		[Fact]
		public void HelpShowsItsTopicOnceTheFirstDayHasPassedAndThePanelOpensATopic()
		{
			GameStart.NewGame();
			GameStart.RunUntil(() => HelpManager.instance.activeInfo, 300);
			Assert.Equal("welcome", HelpManager.instance.activeInfo.name);
			GameStart.Click("CloseHelp");
			Assert.Null(HelpManager.instance.activeInfo);
			GameStart.Click("Help");
			EngineLoop.RunFrames(10);
			GameStart.Click("Overlays");
			Assert.True(Object.FindObjectOfType<HelpPanelViewModel>().topics.Single(t => t.title == "Overlays").isSelected);
		}

		[Fact]
		public void FarmsAnalysisTabAndTheProductionStatisticsShowWhatItGrew()
		{
			GameStart.NewGame();
			// The field is placed next to the farm, at 21, 20, with the farm as its hub object,
			// and OnBuilt is called on both as when their construction ends.
			Building farm = Building.Create(GameData.instance.GetAsset<Building>("farm"), 20, 20, Direction.South, Player.localPlayer, null);
			Building field = Building.Create(GameData.instance.GetAsset<Building>("field"), 21, 20, Direction.South, Player.localPlayer, farm.gameObject);
			foreach (Building built in new[] { farm, field }) Utils.Invoke<Building, IBuildingBuiltCallbackReceiver>(built, (r, b) => r.OnBuilt(b));
			GameStart.Click("Speed3");
			// At the third speed the game runs up to 3000 frames until the calendar is past the
			// first month, so the farm has a month of upkeep behind it.
			GameStart.RunUntil(() => TimeManager.instance.today.Month > 1, 3000);
			GameStart.Click(farm.name);
			GameStart.RunUntil(() => GameObject.Find("Analysis"), 30);
			GameStart.Click("Analysis");
			EngineLoop.RunFrames(20);
			BuildingAnalysisUIViewModel.AnalysisItem[] items = Object.FindObjectOfType<BuildingAnalysisUIViewModel>().items;
			Assert.Equal(farm.recipeUser.totalProduced, items.Single(i => i.label == "Produced").overall);
			Assert.True(items.Single(i => i.label == "Upkeep").lastMonth > 0);
			// Pausing keeps the tracker's amounts unchanged while they are compared with the
			// panel's texts.
			GameStart.Click("Pause");
			GameStart.Click("Statistics");
			EngineLoop.RunFrames(20);
			ProductDefinition grain = GameData.instance.GetAsset<ProductDefinition>("grain");
			int produced = ProductionStatsTracker.instance.GetProducedAmount(grain);
			float cost = ProductionStatsTracker.instance.GetProductionCost(grain);
			Assert.True(produced > 0);
			Assert.True(cost > 0);
			string[] texts = GameObject.Find("ProductionStats").GetComponentsInChildren<TMPro.TextMeshProUGUI>().Select(t => t.text).ToArray();
			Assert.Contains("produced: " + produced, texts);
			Assert.Contains("production cost: " + Currency.ToString(cost, CurrencyFormat.AUTO), texts);
		}

		[Fact]
		public void RecipeBookShowsTheRecipeOfAProductChosenByCategoryOrSearch()
		{
			GameStart.NewGame();
			GameStart.Click("Recipes");
			EngineLoop.RunFrames(20);
			GameStart.Click("Gatherers");
			EngineLoop.RunFrames(30);
			GameStart.Click("Ore");
			EngineLoop.RunFrames(20);
			RecipeUIViewHelper recipe = Object.FindObjectOfType<RecipeUIViewHelper>();
			Assert.Equal("Ore", recipe.result1Name);
			// Setting the text directly stands in for typing, and two frames let the search list
			// its results.
			Object.FindObjectOfType<RecipeBookUI>().searchField.text = "wat";
			EngineLoop.RunFrames(2);
			GameStart.Click("SelectFirstResult");
			EngineLoop.RunFrames(2);
			Assert.Equal("Water", recipe.result1Name);
		}

		// The recipe book and the wormhole manager, asked for every frame from the main menu on, are found once the game holds them.
		[Fact]
		public void InstancesAskedForEveryFrameAreFoundOnceTheGameHoldsThem()
		{
			GameStart.Menu();
			GameStart.Click("Career");
			// Before Play neither instance exists, so the later lookup must pick them up once the
			// game creates them.
			Assert.False(RecipeBookUI.instance || WormholeManager.instance);
			GameStart.Click("Play");
			GameStart.RunUntil(() => RecipeBookUI.instance && WormholeManager.instance && World.instance.isWorldReady, 600);
			Assert.True(RecipeBookUI.instance && WormholeManager.instance);
		}
	}
}
