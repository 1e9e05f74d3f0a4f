using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
  [System.Serializable]
  /// <summary>
  /// Represents a single connection for either owning a building or
  /// when owning a network.
  /// </summary>
  public class Connection
  {
    /// <summary>
    /// An optional parent of this connection, NOT guaranteed to be non-null.
    /// </summary>
    public IConnectionManager connectionManager;
    /// <summary>
    /// Relative to owning building.
    /// </summary>
    public int x;
    /// <summary>
    /// Relative to owning building.
    /// </summary>
    public int y;
    /// <summary>
    /// Relative to owning building.
    /// </summary>
    public Direction direction;
    /// <summary>
    /// If connectionManager is null, this is required otherwise
    /// it's ignored and replaced with connectionManager.networkName
    /// </summary>
    public string network;
    /// <summary>
    /// If true, the connection cannot be demolished. 
    /// </summary>
    public bool preventDemolish = false;
    /// <summary>
    /// Relative to owning building.
    /// </summary>
    public int tilesAmt = 2;
    public int tier = 0;
    /// <summary>
    /// Invisible connections do not actually spawn a connection object.
    /// </summary>
    public bool invisible = false;
    /// <summary>
    /// If true, then only the furthest tile in this direction is considered a network connection,
    /// the other tiles have a connectivity which is passed through towards the other side.
    /// </summary>
    public bool impliesConnectivities = true;
    public ConnectionFlags connectionType = ConnectionFlags.DEFAULT;

    public NetworkManager networkManager
    {
      get
      {
        return World.Networks.GetNetwork(network);
      }
    }

    /// <summary>
    /// Gets the rotated direction of this connection.
    /// </summary>
    /// <param name="rotation">The rotation to apply, if it's invalid the rotation of the 
    /// connectionManager will be used instead.</param>
    /// <returns>The rotated direction.</returns>
    public Direction GetConnectionDirection(Direction rotation = Direction.Invalid)
    {
      // With no rotation given, connectionManager must be set, or this throws.
      if (rotation == Direction.Invalid)
        rotation = connectionManager.myDir;
      // Four directions wrap around; direction 3 rotated by 2 gives 1.
      return (Direction)(((byte)direction + (byte)rotation) % 4);
    }

    /// <summary>
    /// Gets the connectivities according to the rotation, assuming a network length of 
    /// <see cref="tilesAmt"/>
    /// </summary>
    /// <param name="rotation">the direction of the building</param>
    /// <returns>an array of connectivities</returns>
    /// <remarks>If the rotation is invalid, the connectionManager's is used instead.</remarks>
    public byte[] GetConnectivities(Direction rotation = Direction.Invalid)
    {
      if (rotation == Direction.Invalid)
        rotation = connectionManager.myDir;
      // One byte per tile; a tilesAmt of zero returns an empty array.
      var connectivities = new byte[tilesAmt];
      if (connectivities.Length > 0)
      {
        var connDir = GetConnectionDirection(rotation);
        var i = 0;
        // The first tile links both ways so connectivity passes through it; the tiles after it
        // start from index 1.
        if (impliesConnectivities)
        {
          i = 1;
          if (connectivities.Length == 1)
            connectivities[0] = Tile.GetConnectivityFromDirs(Tile.InvertDirection(connDir));
          else
            connectivities[0] = Tile.GetConnectivityFromDirs(Tile.InvertDirection(connDir), connDir);
        }
        for (; i < connectivities.Length; i++)
        {
          // The last tile links back only toward the building; the tiles between face outward.
          if (i == connectivities.Length - 1)
            connectivities[i] = Tile.GetConnectivityFromDirs(Tile.InvertDirection(connDir));
          else
            connectivities[i] = Tile.GetConnectivityFromDirs(connDir);
        }
      }
      return connectivities;
    }

    /// <summary>
    /// Gets all tiles of this connection, starting with the first one.
    /// </summary>
    /// <param name="x">The x of the building</param>
    /// <param name="y">the y of the building</param>
    /// <param name="rotation">the direction of the building</param>
    /// <returns>The tiles</returns>
    /// <remarks>If the x, y and rotation are invalid, the connectionManager's are used instead.</remarks>
    public List<int> GetConnectionTiles(int x = -1, int y = -1, Direction rotation = Direction.Invalid, List<int> lst = null)
    {
      ListPool<int>.GetIfNull(ref lst);
      // An invalid x/y or an Invalid rotation falls back to the connectionManager values, which
      // must then be set.
      ValidateXYDir(ref x, ref y, ref rotation);
      var first = GetConnectionTile(x, y, rotation);
      var connDir = GetConnectionDirection(rotation);
      var n = first;
      for (var i = 0; i < tilesAmt; i++)
      {
        lst.Add(n);
        // Tiles go outward from the first one along the rotated direction, tilesAmt of them.
        n = Tile.Move(n, connDir);
      }

      return lst;
    }

    /// <summary>
    /// Gets the first tile of this connection.
    /// </summary>
    /// <param name="x">The x of the building</param>
    /// <param name="y">the y of the building</param>
    /// <param name="rotation">the direction of the building</param>
    /// <returns>The tile</returns>
    /// <remarks>If the x, y and rotation are invalid, the connectionManager's are used instead.</remarks>
    public int GetConnectionTile(int x = -1, int y = -1, Direction rotation = Direction.Invalid)
    {
      ValidateXYDir(ref x, ref y, ref rotation);
      var pos = Tile.GetPosition(x, y);
      var quat = Tile.GetRotation((byte)rotation);
      // The offsets are turned with the building, so y goes forward and x goes to the right of its
      // facing.
      pos += (quat * Vector3.forward).normalized * this.y;
      pos += (quat * Vector3.right).normalized * this.x;
      return (Tile.GetIndex(pos));
    }

    private void ValidateXYDir(ref int x, ref int y, ref Direction dir)
    {
      if (!Tile.IsValid(x, y))
      {
        x = connectionManager.myX;
        y = connectionManager.myY;
      }
      if (dir == Direction.Invalid)
        dir = connectionManager.myDir;
    }
  }
}
