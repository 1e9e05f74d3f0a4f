using System.Collections.Generic;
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
				float before = modifiers.GetStateBoughtProductsPriceModifier(), none = before;
				DevConsole.Console.ExecuteCommand("trigger_static_event Export boom");
				Assert.Equal(before + 0.2f, modifiers.GetStateBoughtProductsPriceModifier(), 3);
				EngineLoop.RunFrames(60);
				Assert.Contains("Export boom | The state pays more for what it buys | State Export +20%", Events());

				DevConsole.Console.ExecuteCommand("trigger_dynamic_event Ore drive");
				EngineLoop.RunFrames(60);
				Assert.Contains("objective: Produce 50 Ore", Events());
				Assert.Contains("if met: Export boom | if missed: Export slump", Events());
				before = modifiers.GetStateBoughtProductsPriceModifier();
				GameStart.RunUntil(() => !Player.localPlayer.worldEvents.GetActiveDynamicEvents().Any(), 600);
				Assert.Equal(before - 0.2f, modifiers.GetStateBoughtProductsPriceModifier(), 3);
				EngineLoop.RunFrames(60);
				Assert.Contains("Export slump | The state pays less for what it buys | State Export -20%", Events());

				// Started again while it runs (one event of a name at a time), the slump is not applied twice, and once the events
				// have ended all that they applied is taken back; no random event comes in between.
				GameParametersManager.instance.difficulty.eventChanceModifier = 0f;
				float slumped = modifiers.GetStateBoughtProductsPriceModifier();
				DevConsole.Console.ExecuteCommand("trigger_static_event Export slump");
				Assert.Equal(slumped, modifiers.GetStateBoughtProductsPriceModifier(), 3);
				GameStart.Click("Speed3");
				GameStart.RunUntil(() => !Player.localPlayer.worldEvents.GetActiveStaticEvents().Any(), 1500);
				Assert.Empty(Player.localPlayer.worldEvents.GetActiveStaticEvents());
				Assert.Equal(none, modifiers.GetStateBoughtProductsPriceModifier(), 3);
			}
			finally
			{
				GameStart.Quit();
			}
		}

		static ProjectAutomata.Building Prefab(string name) => GameData.instance.GetAsset<ProjectAutomata.Building>(name);

		// Headquarters built as the build mode builds them, at the first tile of a region where they may stand.
		static ProjectAutomata.Building BuildHq(Region region)
		{
			BuildingPlacementValidator validator = Prefab("headquarters").GetComponent<BuildingPlacementValidator>();
			int tile = region.tiles.First(t => Tile.GetCoordinates(t).x is > 8 and < 120 && Tile.GetCoordinates(t).y is > 8 and < 120 && validator.ValidatePlacement(Prefab("headquarters"), Player.localPlayer, null, t, Direction.North, new List<int>()));
			Int2 at = Tile.GetCoordinates(tile);
			ProjectAutomata.Building hq = ProjectAutomata.Building.Create(Prefab("headquarters"), at.x, at.y, Direction.North, Player.localPlayer);
			hq.Invoke<ProjectAutomata.Building, IBuildingBuiltCallbackReceiver>((receiver, built) => receiver.OnBuilt(built));
			return hq;
		}

		// The headquarters give their region's permit; in another region the mine is refused for want of its permit, which is
		// then bought at auction, after which the refusal is gone.
		[Fact]
		public void PermitIsBoughtAndBuildingWithoutItIsRefused()
		{
			try
			{
				GameStart.NewGame();
				Region[] regions = RegionManager.instance.regions.ToArray();
				BuildHq(regions[0]);
				Assert.True(PermitManager.instance.OwnsPermitForRegion(Player.localPlayer, regions[0]));
				Region other = regions[1];
				Assert.False(PermitManager.instance.OwnsPermitForRegion(Player.localPlayer, other));
				BuildingPlacementValidator validator = Prefab("mine").GetComponent<BuildingPlacementValidator>();
				bool Valid(int tile) => validator.ValidatePlacement(Prefab("mine"), Player.localPlayer, null, tile, Direction.North, new List<int>());
				// A tile well inside the region, whose mine and its connections would stand in the region alone.
				bool Inside(int tile) { Int2 at = Tile.GetCoordinates(tile); for (int dx = -3; dx <= 3; dx++) for (int dy = -3; dy <= 3; dy++) if (!Tile.IsValid(at.x + dx, at.y + dy) || RegionManager.instance.GetRegionByTile(Tile.GetIndex(at.x + dx, at.y + dy)) != other) return false; return true; }
				int refused = other.tiles.First(t => Inside(t) && !Valid(t) && validator.GetValidationError() == "Buy this region's permit first");

				double before = MoneyManager.instance.GetBalance(Player.localPlayer.money);
				Assert.True(PermitManager.instance.AuctionPermit(Player.localPlayer, other));
				GameStart.RunUntil(() => AuctionsManager.instance.currentAuction == null, 600);
				Assert.True(PermitManager.instance.OwnsPermitForRegion(Player.localPlayer, other));
				Assert.Equal(before - PermitManager.instance.GetPermitCost(other), MoneyManager.instance.GetBalance(Player.localPlayer.money), 0);
				Assert.True(Valid(refused) || validator.GetValidationError() != "Buy this region's permit first");
			}
			finally
			{
				GameStart.Quit();
			}
		}

		// The HQ overview's Relocate takes the headquarters down and starts the build mode with new ones.
		[Fact]
		public void HqIsRelocated()
		{
			try
			{
				GameStart.NewGame();
				ProjectAutomata.Building old = BuildHq(RegionManager.instance.regions.First());
				GameStart.Click("HQ");
				GameStart.Click("Relocate");
				Assert.True(BuildBuildingMode.instance.enabled);
				Assert.False(old);
				Assert.False(Player.localPlayer.hqBuilt);
			}
			finally
			{
				GameStart.Quit();
			}
		}

		// The scenario editor's world with fewer towns than regions (the settlements' generation frequency at its lowest preset) and a
		// deposit gone: exported, its regions without a town and the deposit's site with no nodes go into the world file too, and
		// the next start reads that world back.
		[Fact]
		public void EditorWorldWithRegionsWithoutTownsIsExportedAndReadBack()
		{
			string mod = System.IO.Path.Combine(Application.persistentDataPath, "mods", "ExportedScenarios");
			try
			{
				GameStart.Menu();
				GameStart.Click("ScenarioEditor");
				Object.FindObjectOfType<ScenarioEditorGenerationOptions>().standardComposition.GetComponent<WGSettlements>().settlementGenerationFrequency = 0.2f;
				GameObject.Find("NAME").GetComponent<TMPro.TMP_InputField>().text = "Few towns";
				GameObject.Find("SEED").GetComponent<TMPro.TMP_InputField>().text = GameStart.Seed.ToString();
				GameStart.Click("SelectObjectives");
				GameStart.Click("Money");
				GameStart.Click("Generate");
				GameStart.RunUntil(() => World.instance && World.instance.isWorldReady && GameObject.Find("ExportScenario"), 600);
				int regions = RegionManager.instance.regions.Count(), towns = RegionManager.instance.regions.Count(r => r.hasSettlement);
				Assert.True(towns < regions);
				// A deposit whose nodes are gone (as pollution or mining takes them) keeps its site, with no nodes left.
				ResourceSite site = RegionManager.instance.regions.SelectMany(r => r.resourceSites).First();
				foreach (ResourceNode node in site.nodes.ToArray())
					ResourceNode.Remove(node);
				Assert.Empty(site.nodes);
				GameStart.Click("ExportScenario");
				GameStart.Click("Option2");

				GameStart.Menu();
				ScenarioDefinition scenario = GameData.instance.GetAssets<ScenarioDefinition>().Single(s => s.scenarioParameters.scenarioName == "Few towns");
				Assert.True(scenario.worldData);
				Assert.Equal(regions, scenario.worldData.regions.Length);
				Assert.Equal(towns, scenario.worldData.regions.Count(r => r.hasSettlement));
				Assert.Contains(scenario.worldData.regions.SelectMany(r => r.sites), s => s.center == site.center && s.nodeTiles.Length == 0);
			}
			finally
			{
				GameStart.Quit();
				if (System.IO.Directory.Exists(mod)) System.IO.Directory.Delete(mod, true);
			}
		}

		[Fact]
		public void UnknownEventNameIsReportedAndChangesNothing()
		{
			try
			{
				GameStart.NewGame();
				int events = Player.localPlayer.worldEvents.GetActiveStaticEvents().Count() + Player.localPlayer.worldEvents.GetActiveDynamicEvents().Count();
				string shown = Events();
				string error = null;
				Application.LogCallback log = (text, trace, type) => { if (type == LogType.Error) error = text; };
				Application.logMessageReceived += log;
				DevConsole.Console.ExecuteCommand("trigger_static_event Locust swarm");
				DevConsole.Console.ExecuteCommand("trigger_dynamic_event Locust swarm");
				Application.logMessageReceived -= log;
				Assert.Equal("Can't trigger event 'Locust swarm' - no data found", error);
				Assert.Equal(events, Player.localPlayer.worldEvents.GetActiveStaticEvents().Count() + Player.localPlayer.worldEvents.GetActiveDynamicEvents().Count());
				EngineLoop.RunFrames(1);
				Assert.Equal(shown, Events());
			}
			finally
			{
				GameStart.Quit();
			}
		}
	}
}
