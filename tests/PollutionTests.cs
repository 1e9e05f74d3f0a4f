using ProjectAutomata;
using Xunit;

namespace Tests
{
	public class PollutionTests
	{
		static Building Build(string prefab, int x, int y, Building hub = null, IActor owner = null)
		{
			Building building = Building.Create(GameData.instance.GetAsset<Building>(prefab), x, y, Direction.South, owner ?? Player.localPlayer, hub?.gameObject);
			Utils.Invoke<Building, IBuildingBuiltCallbackReceiver>(building, (r, b) => r.OnBuilt(b));
			return building;
		}

		// A career game with pollution on (the career screen's arrow), time running.
		static void NewGameWithPollution()
		{
			GameStart.Menu();
			GameStart.Click("Career");
			UnityEngine.EngineLoop.RunFrames(2);
			GameStart.Click("NextPOLLUTION");
			GameStart.Play();
			UnityEngine.EngineLoop.RunFrames(5);
			GameStart.Click("Speed1");
		}

		// A mine works on the tile until its ground is polluted, and is demolished.
		static void Pollute(int x, int y)
		{
			Building mine = Building.Create(GameData.instance.GetAsset<Building>("mine"), x, y, Direction.North, Player.localPlayer);
			mine.GetComponent<GathererHub>().enabled = false;
			mine.SetStateFlag(BuildingStateFlags.UserEnabled | BuildingStateFlags.RequirementsMet | BuildingStateFlags.IsWorking, true);
			GameStart.RunUntil(() => PollutionManager.instance.GetPollution(x, y) > 0f, 300);
			mine.OnDemolish(Player.localPlayer);
		}

		// Pollution stays on the ground where a working mine stood; a field laid there grows nothing, a field beside it grows; a town's
		// house built there dies.
		[Fact]
		public void FieldOnPollutedGroundGrowsNothingAndHouseDies()
		{
			try
			{
				NewGameWithPollution();
				Pollute(64, 64);
				Building farm = Build("farm", 67, 64);
				Harvester polluted = Build("field", 65, 64, farm).GetComponent<Harvester>(), clean = Build("field", 67, 66, farm).GetComponent<Harvester>();
				ResidentialBuilding house = Build("house", 63, 64, owner: UnityEngine.Object.FindObjectOfType<Settlement>()).GetComponent<ResidentialBuilding>();
				GameStart.RunUntil(() => polluted.efficiency < 1f && house.isDead, 600);
				Assert.True(house.isDead);
				Assert.Equal(0f, polluted.efficiency);
				Assert.Equal(1f, clean.efficiency);
			}
			finally
			{
				GameStart.Quit();
			}
		}

		// The bar's Pollution command shows with pollution on only. Its soil cleaner, placed from the menu on the ground where a working
		// mine stood, cleans nothing without water; given water, it cleans the ground, and a field laid there grows.
		[Fact]
		public void SoilCleanerCleansTheGroundWithWater()
		{
			try
			{
				GameStart.NewGame();
				Assert.Null(UnityEngine.GameObject.Find("POLLUTION"));
				NewGameWithPollution();
				int c = Start.BarCommands.FlatSquare();
				Tile.GetCoordinates(c, out int x, out int y);
				Build("headquarters", x + 10, y + 10);
				Pollute(x, y);
				UnityEngine.EngineLoop.RunFrames(2);

				GameStart.Click("POLLUTION");
				GameStart.RunUntil(() => UnityEngine.GameObject.Find("Soil cleaner"), 30);
				GameStart.Click("Soil cleaner");
				CameraManager.instance.LookAt(c);
				UnityEngine.EngineLoop.RunFrames(2);
				Start.Program.PointAtTile(x, y);
				UnityEngine.EngineLoop.RunFrames(3);
				GameStart.Press(UnityEngine.KeyCode.Mouse0);
				UnityEngine.EngineLoop.RunFrames(60);
				Building cleaner = BuildingManager.instance.GetBuilding(c);
				Assert.Equal("cleaner", cleaner.prefab.name);
				GameStart.RunUntil(() => false, 2 * (int)(TimeManager.instance.secondsPerDay * 60));
				Assert.True(PollutionManager.instance.GetPollution(x, y) > 0f);

				cleaner.storage.Put(GameData.instance.GetAsset<ProductDefinition>("water"), 2, null);
				GameStart.RunUntil(() => PollutionManager.instance.GetPollution(x, y) == 0f, 600);
				Assert.Equal(0f, PollutionManager.instance.GetPollution(x, y));
				cleaner.OnDemolish(Player.localPlayer);
				Harvester field = Build("field", x, y, Build("farm", x + 2, y)).GetComponent<Harvester>();
				GameStart.RunUntil(() => false, (int)(TimeManager.instance.secondsPerDay * 60));
				Assert.Equal(1f, field.efficiency);
			}
			finally
			{
				GameStart.Quit();
			}
		}
	}
}
