using System.Collections.Generic;
using System.Linq;
using ProjectAutomata;
using UnityEngine;
using Xunit;

namespace Tests
{
	public class AiTests
	{
		/// <summary>A career game with the rivals option at "Some", on to the headquarters' build mode.</summary>
		internal static void NewGameWithRivals()
		{
			GameStart.Menu();
			GameStart.Click("Career");
			GameStart.Click("RIVALS Next");
			GameStart.Play();
			GameStart.Click("Speed1");
			GameStart.RunUntil(() => !float.IsNaN(Camera.main.transform.position.x), 300);
			GameStart.Click("Headquarters");
		}

		/// <summary>
		/// A career game with the rivals option at "Some": the computer players are created with their brains, their trees run the
		/// game's tasks over the days, and the console's force_purchase_shares has the first rival buy a share bundle of the player;
		/// past its headquarters the rival builds its warehouse and a producer and earns from its sales; the rival's offer for a
		/// region of the player's, made by its expansion agent and by the console, is answered in the offer window.
		/// </summary>
		[Fact]
		public void RivalsAreCreatedThinkAndBuyShares()
		{
			try
			{
				NewGameWithRivals();
				// The headquarters go to the smallest region, so the rival starts in a larger one, where its two zones fit more often.
				Region smallest = RegionManager.instance.regions.Where(r => r.settlement != null).OrderBy(r => r.tiles.count).First();
				int hq = Enumerable.Range(0, World.Size * World.Size).First(t => RegionManager.instance.GetRegionByTile(t) == smallest && t % World.Size > 4 && t / World.Size > 20 && t % World.Size < World.Size - 20 && Enumerable.Range(-2, 5).All(d => Start.BarCommands.Free(t + d) && Start.BarCommands.Free(t + d * World.Size)));
				Start.Program.PointAtTile(hq % World.Size, hq / World.Size);
				EngineLoop.RunFrames(3);
				GameStart.Press(KeyCode.Mouse0);
				GameStart.RunUntil(() => Player.localPlayer.hqBuilt, 120);
				AiPlayer ai = AiPlayerManager.instance.aiPlayers.First();
				Assert.NotNull(ai.GetState<BehaviourTreeAiPlayerBrainState>().tree);
				GameStart.RunUntil(() => ai.hqBuilt, 600);
				Assert.True(ai.hqBuilt);
				// The rival's turns come day by day: its tree is enabled and ticked through the game's tasks.
				BehaviorDesigner.Runtime.BehaviorTree tree = ai.GetState<BehaviourTreeAiPlayerBrainState>().tree;
				GameStart.Click("Speed3");
				GameStart.RunUntil(() => tree.ExecutionStatus != BehaviorDesigner.Runtime.Tasks.TaskStatus.Inactive, 600);
				Assert.NotEqual(BehaviorDesigner.Runtime.Tasks.TaskStatus.Inactive, tree.ExecutionStatus);
				int before = Player.localPlayer.Get<CompanySharesAgent>().bundles.Count(b => b.owner == ai);
				Start.Scenes.Console("force_purchase_shares");
				Assert.True(Player.localPlayer.Get<CompanySharesAgent>().bundles.Count(b => b.owner == ai) > before);
				// Past its headquarters the tree picks a town's shop product as its goal; where its zones are laid out (a small world's
				// region can be too narrow for them, their centres 10 tiles inside it), it builds its warehouse and a bakery, whose bread
				// its trucks carry to the shop, which pays for it.
				BehaviourTreeAiPlayerBrainState brain = ai.GetState<BehaviourTreeAiPlayerBrainState>();
				GameStart.RunUntil(() => brain.productGoals.Any(g => g.product.name == "bread"), 600);
				Assert.Contains(brain.productGoals, g => g.product.name == "bread");
				if (ai.zones.TryGetZonesIfReady(ai.ownedRegions[0], out _))
				{
					GameStart.RunUntil(() => ai.buildings.Any(b => b.GetComponent<Factory>()), 3000);
					Assert.Contains(ai.buildings, b => b.GetComponent<Warehouse>());
					Assert.Contains(ai.buildings, b => b.GetComponent<Factory>());
					double spent = MoneyManager.instance.GetBalance(ai.money);
					GameStart.RunUntil(() => MoneyManager.instance.GetBalance(ai.money) > spent, 6000);
					Assert.True(MoneyManager.instance.GetBalance(ai.money) > spent);
				}

				// The regions that the rival wants go to the player (besides its headquarters' region): the rival's expansion agent offers
				// for one of them by itself on one of its days; the offer window shows the offer, and RejectOffer leaves the region with the
				// player. The console's force_permit_offer then has the rival offer again, and AcceptOffer sells the region's permit.
				List<Region> wanted = RegionManager.instance.regions.Where(r => PermitManager.instance.GetPermitOwner(r, null) == null && r.settlement != null && ai.Get<ExpansionAgent>().IsInterestedIntoRegion(r)).ToList();
				foreach (Region free in wanted)
					PermitManager.instance.GrantPermitToActor(free, PermitManager.instance.fullPermit, Player.localPlayer);
				PermitPurchaseOfferWindowViewModel window = Object.FindObjectOfType<PermitPurchaseOfferWindowViewModel>(true);
				// Its first try comes a year into the game, a try in two offers (and a month or two between tries); the test brings it to
				// the next day and has it offer then.
				typeof(ExpansionAgent).GetField("_cooldownTimer", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(ai.Get<ExpansionAgent>(), 0);
				ai.Get<ExpansionAgent>().expansionChance = ai.Get<ExpansionAgent>().purchasePermitChance = 1f;
				GameStart.RunUntil(() => window.isOpen, 3000);
				Assert.Equal(ai.actorName, window.offeringActorName);
				Region region = window.region;
				Assert.Contains(region, wanted);
				GameStart.Click("RejectOffer");
				Assert.Same(Player.localPlayer, PermitManager.instance.GetPermitOwner(region, null));
				Start.Scenes.Console("force_permit_offer");
				EngineLoop.RunFrames(2);
				Assert.True(window.isOpen);
				Assert.Equal(ai.actorName, window.offeringActorName);
				region = window.region;
				GameStart.Click("AcceptOffer");
				Assert.Same(ai, PermitManager.instance.GetPermitOwner(region, null));
				// The rival clears the region first, a frame each 100 of its tiles, twice over.
				GameStart.RunUntil(() => ai.zones.TryGetZones(region, out _), 2 * region.tiles.count / 100 + 60);
				Assert.True(ai.zones.TryGetZones(region, out _));
			}
			finally
			{
				// The rival's zones are set up on a worker thread, left to finish before the world goes.
				EngineLoop.RunFrames(60);
				GameStart.Quit();
			}
		}

		/// <summary>
		/// Seed 1's rival takes a region too narrow for its zones (no tile 10 tiles inside it): the zones' worker ends without them,
		/// and the game saves and loads back.
		/// </summary>
		[Fact]
		public void ZonesTooNarrowForTheRegionStillLetTheGameSaveAndLoad()
		{
			var log = new List<string>();
			Application.LogCallback record = (text, stack, type) => { if (type == LogType.Error) log.Add(text); };
			Application.logMessageReceived += record;
			try
			{
				AiPlayer ai = BankruptcyTests.NewGameWithRival();
				Assert.True(ai.zones.TryGetZones(ai.ownedRegions[0], out RegionZones zones));
				GameStart.RunUntil(() => !zones.isWorking, 200);
				Assert.False(zones.isWorking);
				Assert.False(zones.ready);
				System.IO.File.Delete(SavegameStorage.GetSavegamePath("NarrowZones"));
				SystemsTests.SaveAndLoadFromTheMenu("NarrowZones");
				Assert.True(World.instance.isLoadedFromSavegame);
				Assert.DoesNotContain(log, l => l.StartsWith("After savegame load invocation exception"));
			}
			finally
			{
				Application.logMessageReceived -= record;
				GameStart.Quit();
			}
		}
	}
}
