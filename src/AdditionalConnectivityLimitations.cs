/*
 * Refuses links between tiles on a connectivity layer for three reasons: a diagonal link touching
 * a non-flat tile, a diagonal link across two side tiles that the layer already joins, and a link
 * leaving a slope tile in a direction other than along the slope's axis. Only when none of these
 * applies does it defer to the base module. The world block is fetched on the first call and
 * reused.
 */
using UnityEngine;

namespace ProjectAutomata
{
  public class AdditionalConnectivityLimitations : ConnectivityNetworkLayerModule
  {
    /// <summary>
    /// Row index is a diagonal direction value minus 4; each row holds the two orthogonal moves
    /// that reach the tiles flanking that diagonal step.
    /// </summary>
    private static Direction[][] adjacentDiagonalTileMappingTable = new Direction[][]
    {
      new Direction[2]
      {
        Direction.South,
        Direction.East
      },
      new Direction[2]
      {
        Direction.North,
        Direction.West
      },
      new Direction[2]
      {
        Direction.West,
        Direction.South
      },
      new Direction[2]
      {
        Direction.East,
        Direction.North
      }
    };
    private WorldBlock worldBlock;
    public bool preventNetworkPerpendicularToSlope = true;
    public bool preventDiagonalOnSlopes = true;
    public bool preventDiagonalCrossNoTiles = true;

    public override bool CanConnect(int tile1, int tile2)
    {
      // Resolved here rather than in Initialize, which does nothing.
      if ((Object) this.worldBlock == (Object) null)
        this.worldBlock = World.instance.block;
      if (Tile.IsAdjacent(tile1, tile2) && this.network.connectivityMode == ConnectivityMode.Diagonal)
      {
        byte direction = Tile.GetDirection(tile1, tile2);
        // Direction values above 3 are diagonals; the mapping table below depends on this, being
        // indexed by direction minus 4.
        if ((int) direction > 3)
        {
          if (this.preventDiagonalOnSlopes && (this.worldBlock.IsBlocked(tile1, BlockReason.NonFlat) || this.worldBlock.IsBlocked(tile2, BlockReason.NonFlat)))
            return false;
          if (this.preventDiagonalCrossNoTiles)
          {
            int[] fromTiles = new int[2] { tile1, tile2 };
            int[] toTiles = new int[2] { tile2, tile1 };
            // The test runs once from each end of the diagonal, with the directions re-derived for
            // that end.
            for (int index = 0; index < 2; ++index)
            {
              int fromTile = fromTiles[index];
              int toTile = toTiles[index];
              Direction diagonal = (Direction) Tile.GetDirection(fromTile, toTile);
              Direction[] mappingTable = AdditionalConnectivityLimitations.adjacentDiagonalTileMappingTable[(int) diagonal - 4];
              int sideTile1 = Tile.Move(fromTile, mappingTable[0]);
              int sideTile2 = Tile.Move(fromTile, mappingTable[1]);
              // Both flanking tiles already being linked means the diagonal would cut across that
              // link.
              if (this.layer.IsConnected(sideTile1, sideTile2))
                return false;
            }
          }
        }
      }
      // This check runs in any connectivity mode, not only the diagonal one.
      if (this.preventNetworkPerpendicularToSlope && tile1 != tile2 && (this.worldBlock.IsBlocked(tile1, BlockReason.Slope) && Tile.IsAdjacent(tile1, tile2)))
      {
        Direction slopeDirection = ConnectivityUtils.SlopeDirection(tile1);
        Direction travelDirection = (Direction) Tile.GetDirection(tile1, tile2);
        // Allowed are the slope direction and its opposite, (slope + 2) % 4; for example slope 3
        // allows 3 and 1. Diagonal values (4 or more) never match either, so diagonal links
        // leaving a slope tile are refused.
        if (travelDirection != slopeDirection && (byte) travelDirection != (byte) ((uint) (byte) ((uint) slopeDirection + 2U) % 4U))
          return false;
      }
      return base.CanConnect(tile1, tile2);
    }

    public override void Initialize(bool isLoadedFromSavegame)
    {
    }
  }
}
