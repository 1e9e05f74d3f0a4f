/*
 * When pathfinding is initialized, adds PROHIBIT_NON_45DEGREE_TURNS to the standard arguments of
 * both the reality layer's pathfinder and its build pathfinder, keeping their other option flags.
 */
using UnityEngine;

namespace ProjectAutomata
{
	public class TrainTurnLimitingModule : ConnectivityNetworkLayerModule
	{
		public override void Initialize(bool isLoadedFromSavegame)
		{
		}

		public override void OnPathfinderInitialize()
		{
			PathfinderArguments reality = network.realityLayer.pathfinder.standardArguments;
			reality.options = reality.options | PathfinderOptions.PROHIBIT_NON_45DEGREE_TURNS;

			PathfinderArguments build = network.realityLayer.buildPathfinder.standardArguments;
			build.options = build.options | PathfinderOptions.PROHIBIT_NON_45DEGREE_TURNS;
		}
	}
}
