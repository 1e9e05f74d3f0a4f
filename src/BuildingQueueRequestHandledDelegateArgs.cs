/*
 * Carries the outcome of one building queue request as a single value. Two factories build it, so
 * each result state always gets a consistent set of fields.
 */
using System.Collections.Generic;

namespace ProjectAutomata
{
	public struct BuildingQueueRequestHandledDelegateArgs
	{
		public BuildingQueueRequestState state;
		public Building prefab;
		public Building building;
		public int tile;
		public Direction rotation;
		public List<Path> paths;
		public PlacementContext context;

		/// <summary>
		/// A failed result keeps only the prefab and the placement context; building and paths stay
		/// null and tile stays 0.
		/// </summary>
		public static BuildingQueueRequestHandledDelegateArgs Failure(Building prefab,
			PlacementContext context)
		{
			return new BuildingQueueRequestHandledDelegateArgs {state = BuildingQueueRequestState.FAILED, prefab = prefab, context = context};
		}

		public static BuildingQueueRequestHandledDelegateArgs Success(Building prefab, Building building, int tile, Direction rotation, List<Path> paths,
			PlacementContext context)
		{
			return new BuildingQueueRequestHandledDelegateArgs
			{
				state = BuildingQueueRequestState.SUCCEEDED,
				prefab = prefab,
				building = building,
				tile = tile,
				rotation = rotation,
				paths = paths,
				context = context
			};
		}
	}
}
