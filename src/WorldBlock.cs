namespace ProjectAutomata
{
	/// <summary>
	/// Why each tile cannot take certain things. Objects set and clear their own reasons; the
	/// terrain reasons (water, land and slopes) are computed from the heights on BLOCK updates.
	/// </summary>
	public class WorldBlock : WorldComponent
	{
		[System.NonSerialized]
		public BlockReason[] blocked;

		public override void OnPrepareWorld()
		{
			base.OnPrepareWorld();
			blocked = new BlockReason[World.SizeIndex];
		}

		public bool IsBlocked(int tile, BlockReason reason = BlockReason.CantBuild)
		{
			return (blocked[tile] & reason) != 0;
		}

		public override void OnTileUpdate(int tile, WorldUpdateMask updateMask)
		{
			if ((updateMask & WorldUpdateMask.BLOCK) == 0)
				return;
			blocked[tile] = (blocked[tile] & ~BlockReason.Save) | GetTerrainReasons(tile);
		}

		/// <summary>
		/// Water or Land, plus the slope of the tile: a straight slope has two equal corner pairs
		/// and is named after the side it rises towards (SlopeStoN rises to the North), any other
		/// uneven tile is a diagonal slope.
		/// </summary>
		private BlockReason GetTerrainReasons(int tile)
		{
			var height = world.height;
			var reasons = world.water.GetWaterDepth(tile) > 0 ? BlockReason.Water : BlockReason.Land;
			TileEdge.GetTileEdges(tile, out var sw, out var se, out var ne, out var nw);
			byte hSW = height.GetHeight(sw), hSE = height.GetHeight(se), hNE = height.GetHeight(ne), hNW = height.GetHeight(nw);
			if (hSW == hSE && hNW == hNE && hSW == hNW)
				return reasons;
			if (hSW == hSE && hNW == hNE)
				return reasons | (hNW > hSW ? BlockReason.SlopeStoN : BlockReason.SlopeNtoS);
			if (hSW == hNW && hSE == hNE)
				return reasons | (hSE > hSW ? BlockReason.SlopeWtoE : BlockReason.SlopeEtoW);
			return reasons | BlockReason.DiagonalSlope;
		}
	}
}
