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

		// Pollution stays on the ground where a working mine stood; a field laid there grows nothing, a field beside it grows; a town's
		// house built there dies.
		[Fact]
		public void FieldOnPollutedGroundGrowsNothingAndHouseDies()
		{
			try
			{
				GameStart.Menu();
				GameStart.Click("Career");
				UnityEngine.EngineLoop.RunFrames(2);
				GameStart.Click("NextPOLLUTION");
				GameStart.Play();
				UnityEngine.EngineLoop.RunFrames(5);
				GameStart.Click("Speed1");
				Building mine = Building.Create(GameData.instance.GetAsset<Building>("mine"), 64, 64, Direction.North, Player.localPlayer);
				mine.GetComponent<GathererHub>().enabled = false;
				mine.SetStateFlag(BuildingStateFlags.UserEnabled | BuildingStateFlags.RequirementsMet | BuildingStateFlags.IsWorking, true);
				GameStart.RunUntil(() => PollutionManager.instance.GetPollution(64, 64) > 0f, 300);
				mine.OnDemolish(Player.localPlayer);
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
	}
}
