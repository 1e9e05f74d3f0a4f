using System.Linq;
using ProjectAutomata;
using UnityEngine;
using Xunit;

namespace Tests
{
	public class AiTests
	{
		/// <summary>
		/// A career game with the rivals option at "Some": the computer players are created with their brains, their trees run the
		/// game's tasks over the days, and the console's force_purchase_shares has the first rival buy a share bundle of the player.
		/// </summary>
		static bool Free(int tile) => !World.Water.IsWater(tile) && !World.Block.IsBlocked(tile, BlockReason.CantBuildNetwork | BlockReason.CantTerraform | BlockReason.NonFlat);

		[Fact]
		public void RivalsAreCreatedThinkAndBuyShares()
		{
			try
			{
				GameStart.Menu();
				GameStart.Click("Career");
				GameStart.Click("RIVALS Next");
				GameStart.Click("Play");
				GameStart.RunUntil(() => World.instance && World.instance.isWorldReady, 600);
				GameStart.Click("Speed1");
				GameStart.RunUntil(() => !float.IsNaN(Camera.main.transform.position.x), 300);
				GameStart.Click("Headquarters");
				int hq = Enumerable.Range(0, World.Size * World.Size).First(t => t % World.Size > 20 && t / World.Size > 20 && t % World.Size < World.Size - 20 && Enumerable.Range(-2, 5).All(d => Free(t + d) && Free(t + d * World.Size)));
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
			}
			finally
			{
				// The rival's zones are set up on a worker thread, left to finish before the world goes.
				EngineLoop.RunFrames(60);
				GameStart.Quit();
			}
		}
	}
}
