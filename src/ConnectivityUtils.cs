/*
 * Static helpers for connectivity networks. They read a slope tile's direction from its block
 * flags and validate and place paths, with optional per-tile tiers written through the layer's
 * TierModule. They also check 45-degree turns, build per-tile connectivity bitmasks along a path,
 * expand a bitmask into neighbour tile indices and classify a bitmask as a junction shape. The
 * tiered PlacePath overloads all end in the byte-tier overload, which places the path first and
 * then writes tiers.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ProjectAutomata
{
  public static class ConnectivityUtils
  {
    /// <summary>
    /// Row index is the incoming direction's byte value; the row lists the two directions counted
    /// as a 45-degree turn from it. Going straight is accepted separately.
    /// </summary>
    private static Direction[][] allowed45DirTurnsLookup = new Direction[][]
    {
      new Direction[2] { Direction.SouthEast, Direction.SouthWest },
      new Direction[2] { Direction.NorthEast, Direction.SouthEast },
      new Direction[2] { Direction.NorthEast, Direction.NorthWest },
      new Direction[2] { Direction.NorthWest, Direction.SouthWest },
      new Direction[2] { Direction.East, Direction.South },
      new Direction[2] { Direction.North, Direction.West },
      new Direction[2] { Direction.South, Direction.West },
      new Direction[2] { Direction.North, Direction.East }
    };

    /// <summary>
    /// Flags are tested in the order N-to-S, S-to-N, W-to-E, E-to-W, so the first set flag wins;
    /// each failure case logs and falls back to South.
    /// </summary>
    public static Direction SlopeDirection(int tile)
    {
      if (!World.Block.IsBlocked(tile, BlockReason.Slope))
      {
        UnityEngine.Debug.LogWarning((object) ("No slope on " + (object) tile));
        return Direction.South;
      }
      if (!Tile.IsValid(tile))
      {
        UnityEngine.Debug.LogError((object) ("Invalid tile: " + (object) tile));
        return Direction.South;
      }
      BlockReason blockReason = World.Block.blocked[tile];
      if ((blockReason & BlockReason.SlopeNtoS) != BlockReason.None)
        return Direction.North;
      if ((blockReason & BlockReason.SlopeStoN) != BlockReason.None)
        return Direction.South;
      if ((blockReason & BlockReason.SlopeWtoE) != BlockReason.None)
        return Direction.West;
      if ((blockReason & BlockReason.SlopeEtoW) != BlockReason.None)
        return Direction.East;
      UnityEngine.Debug.LogWarning((object) ("Slope had no discernable direction on " + (object) tile));
      return Direction.South;
    }

    /// <summary>
    /// The validation message is discarded here; use the overload below to get it.
    /// </summary>
    public static bool PlacePathAndValidate(this ConnectivityNetworkLayer layer, List<int> tiles, IActor owner = null, byte[] connectivities = null)
    {
      string validationError = null;
      if (!layer.ValidatePathPlacement(tiles, out validationError))
        return false;
      layer.PlacePath(tiles, owner, connectivities, ConnectivityNetworkLayer.PlaceOptions.NONE);
      return true;
    }

    public static bool PlacePathAndValidate(this ConnectivityNetworkLayer layer, List<int> tiles, out string validationError, IActor owner = null, byte[] connectivities = null)
    {
      if (!layer.ValidatePathPlacement(tiles, out validationError))
        return false;
      layer.PlacePath(tiles, owner, connectivities, ConnectivityNetworkLayer.PlaceOptions.NONE);
      return true;
    }

    /// <summary>
    /// Builds a per-tile tier array before placing. An existing tile is only downgraded when
    /// replaceOnlyIfBetterTier is clear, and that flag is forced on whenever the tile belongs to a
    /// different owner.
    /// </summary>
    public static void PlacePath(
      this ConnectivityNetworkLayer layer,
      List<int> tiles,
      int tier,
      bool replaceOnlyIfBetterTier = true,
      IActor owner = null,
      byte[] connectivities = null)
    {
      TierModule component = layer.GetComponent<TierModule>();
      // Stays null when the layer has no TierModule; the byte overload then returns right after
      // placing, before it reads tiers.
      byte[] tiers = (byte[]) null;
      if ((bool) (UnityEngine.Object) component)
      {
        tiers = new byte[tiles.Count];
        for (int index = 0; index < tiles.Count; ++index)
        {
          int tile = tiles[index];
          byte newTier = (byte) tier;
          if ((bool) (UnityEngine.Object) component && layer.At(tile, false))
          {
            // Because the parameter itself is overwritten, once one tile of another owner is seen,
            // every later tile in the list also keeps its better tier.
            if ((object) owner != (object) layer.GetOwner(tile))
              replaceOnlyIfBetterTier = true;
            if (replaceOnlyIfBetterTier)
              newTier = (byte) UnityEngine.Mathf.Max((int) newTier, (int) component.GetTier(tile));
          }
          tiers[index] = newTier;
        }
      }
      layer.PlacePath(tiles, owner, connectivities, tiers);
    }

    public static void PlacePath(
      this ConnectivityNetworkLayer layer,
      List<int> tiles,
      IActor owner = null,
      byte[] connectivities = null,
      int[] tiers = null)
    {
      // Each int tier is narrowed with an unchecked cast, so values above 255 wrap.
      byte[] byteTiers = new byte[tiers.Length];
      for (int index = 0; index < tiers.Length; ++index)
        byteTiers[index] = (byte) tiers[index];
      layer.PlacePath(tiles, owner, connectivities, byteTiers);
    }

    public static void PlacePath(
      this ConnectivityNetworkLayer layer,
      List<int> tiles,
      IActor owner = null,
      byte[] connectivities = null,
      byte[] tiers = null)
    {
      // tiers[i] is written to tiles[i], so tiers must not be longer than tiles.
      layer.PlacePath(tiles, owner, connectivities, ConnectivityNetworkLayer.PlaceOptions.NONE);
      TierModule component = layer.GetComponent<TierModule>();
      if (!(bool) (UnityEngine.Object) component)
        return;
      for (int index = 0; index < tiers.Length; ++index)
        component.SetTier(tiles[index], tiers[index]);
    }

    public static bool IsTurn45DegreeOrStraight(Direction cameFrom, Direction drivingAlong)
    {
      // An Invalid incoming direction, as at a path's start, accepts any next direction.
      if (cameFrom == Direction.Invalid)
        return true;
      if (cameFrom != drivingAlong)
      {
        if (!((IEnumerable<Direction>) ConnectivityUtils.allowed45DirTurnsLookup[(int) (byte) cameFrom]).Contains<Direction>(drivingAlong))
          return false;
      }
      return true;
    }

    /// <summary>
    /// Each tile gets the bits toward its previous and next path tile; for path [a, b, c], b gets
    /// both and a and c one each.
    /// </summary>
    public static byte[] CalculateConnectivities(List<int> path, bool connectPathEdges = false)
    {
      byte[] result = new byte[path.Count];
      for (int index = 0; index < path.Count; ++index)
      {
        // Negative entries are made positive in the caller's list itself.
        if (path[index] < 0)
          path[index] = -path[index];
        if (!Tile.IsValid(path[index]))
          throw new ArgumentOutOfRangeException("Invalid index");
        byte connectivity = 0;
        if (index < path.Count - 1)
          connectivity |= Tile.GetConnectivity(path[index], path[index + 1]);
        if (index > 0)
          connectivity |= Tile.GetConnectivity(path[index], path[index - 1]);
        if (connectPathEdges)
        {
          // This gives the first and last tiles an extra open side facing away from their
          // neighbour in the path, extending the path past its start and its end.
          if (index == 0 && path.Count > 1)
            connectivity = Tile.ConnectivitySetDir(connectivity, Tile.InvertDirection(Tile.GetDirection(path[0], path[1])));
          if (index == path.Count - 1 && path.Count > 1)
            connectivity = Tile.ConnectivitySetDir(connectivity, Tile.GetDirection(path[index - 1], path[index]));
        }
        result[index] = connectivity;
      }
      return result;
    }

    /// <summary>
    /// Array version of CalculateConnectivities that also reports gaps: index i is listed when
    /// tiles i and i+1 differ but give no connecting bit.
    /// </summary>
    public static byte[] CalcConnectivites(
      int[] path,
      out int[] nonAdjacentIndices,
      bool connectPathEdges)
    {
      byte[] result = new byte[path.Length];
      List<int> nonAdjacent = new List<int>();
      for (int index = 0; index < path.Length; ++index)
      {
        if (path[index] < 0)
          path[index] = -path[index];
        if (!Tile.IsValid(path[index]))
          throw new ArgumentOutOfRangeException("Invalid index");
        byte connectivity = 0;
        if (index < path.Length - 1)
        {
          connectivity |= Tile.GetConnectivity(path[index], path[index + 1]);
          // At this point the byte holds only the forward bit, since the backward bit is added
          // afterwards, so zero means no link to the next tile; repeated tiles are not reported.
          if ((int) connectivity == 0 && path[index] != path[index + 1])
            nonAdjacent.Add(index);
        }
        if (index > 0)
          connectivity |= Tile.GetConnectivity(path[index], path[index - 1]);
        if (connectPathEdges)
        {
          if (index == 0 && path.Length > 1)
            connectivity = Tile.ConnectivitySetDir(connectivity, Tile.InvertDirection(Tile.GetDirection(path[0], path[1])));
          if (index == path.Length - 1 && path.Length > 1)
            connectivity = Tile.ConnectivitySetDir(connectivity, Tile.GetDirection(path[index - 1], path[index]));
        }
        result[index] = connectivity;
      }
      nonAdjacentIndices = nonAdjacent.ToArray();
      return result;
    }

    public static int[] GetAdjacentTilesFromConnectivity(int x, int y, byte connectivity)
    {
      return ConnectivityUtils.GetAdjacentTilesFromConnectivity(Tile.GetIndex(x, y), connectivity);
    }

    /// <summary>
    /// Only bits 1, 2, 4 and 8 are read, mapped in order to the offsets Tile.dir4[0..3]; for
    /// example connectivity 5 yields the neighbours at dir4[0] and dir4[2]. Higher bits are
    /// ignored.
    /// </summary>
    public static int[] GetAdjacentTilesFromConnectivity(int index, byte connectivity)
    {
      int[] candidates = new int[4];
      int length = 0;
      if (((int) connectivity & 1) != 0)
      {
        candidates[length] = index + Tile.dir4[0];
        ++length;
      }
      if (((int) connectivity & 2) != 0)
      {
        candidates[length] = index + Tile.dir4[1];
        ++length;
      }
      if (((int) connectivity & 4) != 0)
      {
        candidates[length] = index + Tile.dir4[2];
        ++length;
      }
      if (((int) connectivity & 8) != 0)
      {
        candidates[length] = index + Tile.dir4[3];
        ++length;
      }
      int[] result = new int[length];
      // The four-slot buffer is trimmed to the number of bits found.
      Array.Copy((Array) candidates, (Array) result, length);
      return result;
    }

    public static JunctionState GetJunctionState(byte r)
    {
      // Pooled list, handed back to the pool before returning.
      var directions = ListPool<Direction>.Get();
      Tile.GetDirsFromConnectivity(r, directions);
      JunctionState junctionState;
      switch (directions.Count)
      {
        case 0:
          junctionState = JunctionState.NO_CONNECTION;
          break;
        case 1:
          junctionState = JunctionState.DEAD_END;
          break;
        case 2:
          // Two opposite directions are straight; any other pair is a corner.
          junctionState = Tile.InvertDirection(directions[0]) != directions[1] ? JunctionState.CORNER : JunctionState.STRAIGHT;
          break;
        case 3:
          junctionState = JunctionState.T_JUNCTION;
          break;
        case 4:
        case 5:
        case 6:
        case 7:
        case 8:
          junctionState = JunctionState.CROSS;
          break;
        default:
          junctionState = JunctionState.ILLEGAL;
          break;
      }
      ListPool<Direction>.Return(directions);
      return junctionState;
    }
  }
}
