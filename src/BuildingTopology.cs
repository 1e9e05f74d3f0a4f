/*
 * Describes a building's footprint as a list of tile offsets with optional tags, relative to an
 * anchor tile in the unrotated layout, and maps that footprint onto the world tile grid for any
 * anchor and facing. Every world query rotates an offset with RotateTile and then adds the
 * anchor's coordinates before turning the result back into a tile index. The connection methods
 * apply the same mapping to the connection manager's offsets. Parameterless overloads take the
 * anchor and facing from the owning building, and results are appended to collections the caller
 * supplies. Editor helpers build, shift and draw the offset list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;



namespace ProjectAutomata
{
  public class BuildingTopology : BuildingBehaviour
  {
    /// <summary>
    /// Multiplied component-wise into the collider size after it is set; with all ones the size is
    /// unchanged.
    /// </summary>
    private static readonly Vector3 COLLIDER_SCALE = Vector3.one;
    private const float COLLIDER_HEIGHT = 0.2f;


    private int _width;
    private int _height;

    /// <summary>
    /// One entry per covered tile. Offset x maps to local X and offset y to local Z, as the gizmo
    /// drawing shows. FormerlySerializedAs keeps data saved under the old field name.
    /// </summary>
    [FormerlySerializedAs("_affectedTiles")]
    [SerializeField] public BuildingTopologyEntry[] affectedTiles;
    /// <summary>
    /// Inputs for the Initialize context menu only; they are zeroed after use.
    /// </summary>
    [SerializeField, Header("Config Utility")] private int _initWidth;
    [SerializeField] private int _initHeight;
    private bool _removeOnPreview;
    public bool useCollider = true;

    public int affectedTileCount
    {
      get { return this.affectedTiles.Length; }
    }

    public int width
    {
      get
      {
        // Bounding-box width in tiles, from the smallest to the largest offset.x inclusive:
        // offsets x = -1, 0, 2 give 2 - (-1) + 1 = 4. Once positive, the cached value is returned
        // as is, even if affectedTiles changes afterwards.
        if (this._width <= 0)
        {
          var minX = int.MaxValue;
          var maxX = int.MinValue;
          foreach (var affectedTile in this.affectedTiles)
          {
            minX = Mathf.Min(minX, affectedTile.offset.x);
            maxX = Mathf.Max(maxX, affectedTile.offset.x);
          }

          this._width = maxX - minX + 1;
        }

        return this._width;
      }
    }

    public int height
    {
      get
      {
        // Same as width, but over offset.y and cached in _height.
        if (this._height <= 0)
        {
          var minY = int.MaxValue;
          var maxY = int.MinValue;
          foreach (var affectedTile in this.affectedTiles)
          {
            minY = Mathf.Min(minY, affectedTile.offset.y);
            maxY = Mathf.Max(maxY, affectedTile.offset.y);
          }

          this._height = maxY - minY + 1;
        }

        return this._height;
      }
    }

    /// <summary>
    /// Counts entries, not width × height: an L of three tiles inside a 2×2 box has area 3, the
    /// same as affectedTileCount.
    /// </summary>
    public int area
    {
      get { return this.affectedTiles.Length; }
    }


    public override bool removeOnPreview
    {
      get { return this._removeOnPreview; }
    }


    /// <summary>
    /// Fits a thin BoxCollider around the offsets' bounding box in local space, or removes any
    /// Collider when useCollider is off.
    /// </summary>
    public void InitializeCollider()
    {
      if (this.useCollider)
      {
        // Calculate bounds.
        var minX = int.MaxValue;
        var maxX = int.MinValue;
        var minY = int.MaxValue;
        var maxY = int.MinValue;
        foreach (var affectedTile in this.affectedTiles)
        {
          minX = Mathf.Min(minX, affectedTile.offset.x);
          maxX = Mathf.Max(maxX, affectedTile.offset.x);
          minY = Mathf.Min(minY, affectedTile.offset.y);
          maxY = Mathf.Max(maxY, affectedTile.offset.y);
        }

        // Offsets are tile centres, so a box of width maxX - minX + 1 centred on their midpoint
        // reaches half a tile past each outer tile: offsets x 0..2 give centre 1 and width 3,
        // spanning -0.5 to 2.5.
        var middleX = (minX + maxX) * 0.5f;
        var middleY = (minY + maxY) * 0.5f;

        var width = maxX - minX + 1;
        var height = maxY - minY + 1;

        var boxCollider = this.gameObject.GetOrAddComponent<BoxCollider>();
        boxCollider.size = new Vector3(width, COLLIDER_HEIGHT, height);
        boxCollider.size = Vector3.Scale(boxCollider.size, COLLIDER_SCALE);
        var center = new Vector3(middleX, 0.0f, middleY);
        // With COLLIDER_HEIGHT at 0.2, a centre at y 0.1 puts the box's bottom face at y 0.
        center.y = 0.1f;
        boxCollider.center = center;
      }
      else
      {
        // Any Collider type is removed, not only a BoxCollider, and Unity's Destroy takes effect
        // at the end of the frame.
        var existingCollider = this.gameObject.GetComponent<Collider>();
        if (existingCollider)
        {
          UnityEngine.Object.Destroy(existingCollider);
        }
      }
    }

    /// <summary>
    /// Appends the world tile index of every entry without clearing the collection, so a HashSet
    /// merges repeated tiles while a List keeps them.
    /// </summary>
    public void GetAffectedTiles(int tile, Direction rotation, ICollection<int> affectedTiles)
    {
      foreach (var entry in this.affectedTiles)
      {
        var index = entry.GetIndex(tile, rotation);
        affectedTiles.Add(index);
      }
    }

    public void GetAffectedTiles(ICollection<int> affectedTiles)
    {
      this.GetAffectedTiles(this.building.tile, this.building.rotation, affectedTiles);
    }

    /// <summary>
    /// Selects entries whose tags array is null or empty; the validator ignores the string
    /// argument.
    /// </summary>
    public void GetAffectedTilesWithNoTag(int tile, Direction rotation, ICollection<int> affectedTiles)
    {
      this.GetAffectedTilesWithValidation(tile, rotation, affectedTiles, WithNoTagValidator, string.Empty);
    }

    /// <summary>
    /// Tag matching goes through HasTag, which is case-insensitive and needs a non-null tags array
    /// on every entry it checks; the same holds for GetAffectedTilesWithoutTag.
    /// </summary>
    public void GetAffectedTilesWithTag(int tile, Direction rotation, string tag, ICollection<int> affectedTiles)
    {
      this.GetAffectedTilesWithValidation(tile, rotation, affectedTiles, WithTagValidator, tag);
    }

    public void GetAffectedTilesWithoutTag(int tile, Direction rotation, string tag, ICollection<int> affectedTiles)
    {
      this.GetAffectedTilesWithValidation(tile, rotation, affectedTiles, WithoutTagValidator, tag);
    }

    /// <summary>
    /// Inclusive world tile bounds of the rotated footprint. The start values are the int extremes,
    /// so with no entries min stays above max.
    /// </summary>
    public void GetExtents(int tile, Direction rotation, out BuildingExtents extents)
    {
      extents.minX = int.MaxValue;
      extents.maxX = int.MinValue;
      extents.minY = int.MaxValue;
      extents.maxY = int.MinValue;

      foreach (var entry in this.affectedTiles)
      {
        var index = entry.GetIndex(tile, rotation);
        Tile.GetCoordinates(index, out var x, out var y);
        extents.minX = Mathf.Min(extents.minX, x);
        extents.maxX = Mathf.Max(extents.maxX, x);
        extents.minY = Mathf.Min(extents.minY, y);
        extents.maxY = Mathf.Max(extents.maxY, y);
      }
    }

    public void GetExtents(out BuildingExtents extents)
    {
      this.GetExtents(this.building.tile, this.building.rotation, out extents);
    }

    public void GetPathAroundBuilding(int tile, Direction rotation, ICollection<int> path,
      PathHelper.MakePathOptions options = PathHelper.MakePathOptions.INCLUDE_CORNERS)
    {
      // Grows the bounds by one tile on every side so the path rings the building: a footprint
      // covering x 3..5 and y 2..3 gives the rectangle 2..6 by 1..4.
      this.GetExtents(tile, rotation, out var extents);
      PathHelper.MakePath(extents.minX - 1, extents.minY - 1, extents.maxX + 1, extents.maxY + 1, path, options);
    }

    public void GetPathAroundBuilding(ICollection<int> path,
      PathHelper.MakePathOptions options = PathHelper.MakePathOptions.INCLUDE_CORNERS)
    {
      this.GetPathAroundBuilding(this.building.tile, this.building.rotation, path, options);
    }

    public void GetConnectionTiles(ICollection<int> connectionTiles,
      int tile, Direction rotation, string network = null, bool includeInvisible = false)
    {
      // Throws only for a null collection; a building without a connection manager adds nothing.
      if (connectionTiles == null)
      {
        throw new ArgumentNullException("connectionTiles");
      }

      var connectionManager = this.building.connectionManager;
      if (!connectionManager)
      {
        return;
      }

      Tile.GetCoordinates(tile, out var x, out var y);

      foreach (var connection in connectionManager.connections)
      {
        if (!this.ValidateConnection(connection, network, includeInvisible))
        {
          continue;
        }

        // Connection offsets are rotated and placed exactly like footprint entries.
        var connectionTile = this.GetConnectionTile(x, y, rotation, connection);
        connectionTiles.Add(connectionTile);
      }
    }

    public void GetConnectionTiles(ICollection<int> connectionTiles, string network = null,
      bool includeInvisible = false)
    {
      // Takes the anchor and facing from the transform, unlike the other parameterless overloads,
      // which read building.tile and building.rotation.
      var tile = Tile.GetIndex(this.transform.position);
      var rotation = (Direction) Tile.GetDirection(this.transform.rotation);
      this.GetConnectionTiles(connectionTiles, tile, rotation, network, includeInvisible);
    }

    /// <summary>
    /// Returns the tile of the first connection, in the manager's order, that passes the filter, or
    /// -1 when there is no manager or no match. network must be non-empty; a null or empty value
    /// throws ArgumentNullException.
    /// </summary>
    public int GetAnyConnectionTile(int tile, Direction rotation, string network, bool includeInvisible = false)
    {
      if (string.IsNullOrEmpty(network))
      {
        throw new ArgumentNullException("network");
      }

      var connectionManager = this.building.connectionManager;
      if (!connectionManager)
      {
        return -1;
      }

      foreach (var connection in connectionManager.connections)
      {
        if (!this.ValidateConnection(connection, network, includeInvisible))
        {
          continue;
        }

        Tile.GetCoordinates(tile, out var x, out var y);
        return this.GetConnectionTile(x, y, rotation, connection);
      }

      return -1;
    }

    public int GetAnyConnectionTile(string network = null, bool includeInvisible = false)
    {
      return this.GetAnyConnectionTile(this.building.tile, this.building.rotation, network, includeInvisible);
    }

    /// <summary>
    /// First visible connection on the "Road" network, or -1 if there is none.
    /// </summary>
    public int GetRoadConnection()
    {
      return this.GetAnyConnectionTile("Road");
    }

    public int GetConnectionTile(int x, int y, Direction rotation, Connection connection)
    {
      var px = connection.x;
      var py = connection.y;

      RotateTile(rotation, ref px, ref py);

      px += x;
      py += y;

      return Tile.GetIndex(px, py);
    }

    public int GetConnectionTile(int tile, Direction rotation, Connection connection)
    {
      Tile.GetCoordinates(tile, out var x, out var y);
      return this.GetConnectionTile(x, y, rotation, connection);
    }

    /// <summary>
    /// Rotates a grid offset about the origin in quarter turns, with North leaving it unchanged.
    /// For (1, 0), East gives (0, -1), South gives (-1, 0) and West gives (0, 1). Any other
    /// Direction value throws.
    /// </summary>
    public static void RotateTile(Direction rotation, ref int x, ref int y)
    {
      int temp;
      switch (rotation)
      {
        case Direction.South:
          x = -1 * x;
          y = -1 * y;
          break;
        case Direction.East:
          temp = x;
          x = y;
          y = -1 * temp;
          break;
        case Direction.North:
          break;
        case Direction.West:
          temp = x;
          x = -1 * y;
          y = temp;
          break;
        default:
          throw new ArgumentOutOfRangeException("rotation");
      }
    }

    /// <summary>
    /// Rotates the tile's coordinates about grid origin (0, 0), not about a building's anchor.
    /// </summary>
    public static void RotateTile(Direction rotation, ref int tile)
    {
      Tile.GetCoordinates(tile, out var x, out var y);
      RotateTile(rotation, ref x, ref y);
      tile = Tile.GetIndex(x, y);
    }

    /// <summary>
    /// Shared filter loop for the tag queries; validatorArg is handed to the validator for every
    /// entry, and only accepted entries are mapped and appended.
    /// </summary>
    private void GetAffectedTilesWithValidation<T>(int tile, Direction rotation,
      ICollection<int> affectedTiles, Func<BuildingTopologyEntry, T, bool> validator, T validatorArg)
    {
      foreach (var entry in this.affectedTiles)
      {
        if (!validator(entry, validatorArg))
        {
          continue;
        }

        var index = entry.GetIndex(tile, rotation);
        affectedTiles.Add(index);
      }
    }

    private bool WithNoTagValidator(BuildingTopologyEntry affectedTile, string tileTag)
    {
      return ReferenceEquals(affectedTile.tags, null) || affectedTile.tags.Length == 0;
    }

    private bool WithTagValidator(BuildingTopologyEntry affectedTile, string tileTag)
    {
      return affectedTile.HasTag(tileTag);
    }

    private bool WithoutTagValidator(BuildingTopologyEntry affectedTile, string tileTag)
    {
      return !affectedTile.HasTag(tileTag);
    }

    /// <summary>
    /// Invisible connections pass only with includeInvisible, and a null or empty network matches
    /// every network.
    /// </summary>
    private bool ValidateConnection(Connection connection, string network, bool includeInvisible)
    {
      return (includeInvisible || !connection.invisible)
             && (string.IsNullOrEmpty(network) || network == connection.network);
    }

    /// <summary>
    /// Editor gizmo: draws a 0.75-wide cube at each offset, placed through the transform so it
    /// follows the object's position, rotation and scale.
    /// </summary>
    private void OnDrawGizmosSelected()
    {
      Gizmos.color = Color.blue;
      foreach (var affectedTile in this.affectedTiles)
      {
        var point = this.transform.TransformPoint(new Vector3(affectedTile.offset.x, 0f, affectedTile.offset.y));
        Gizmos.DrawCube(point, new Vector3(0.75f, COLLIDER_HEIGHT, 0.75f));
      }
    }

    /// <summary>
    /// Fills affectedTiles with every offset in the inclusive rectangle. offset.x runs from
    /// xMinOffset to xMaxOffset and offset.y from yMinOffset to yMaxOffset, with x changing
    /// slowest. Tags stay null. The pooled list is returned after ToArray copies it.
    /// </summary>
    public void InitFromRect(int xMinOffset, int xMaxOffset, int yMinOffset, int yMaxOffset)
    {
      var tempList = ListPool<BuildingTopologyEntry>.Get();

      for (var y = xMinOffset; y <= xMaxOffset; y++)
      {
        for (var x = yMinOffset; x <= yMaxOffset; x++)
        {
          tempList.Add(new BuildingTopologyEntry {offset = new Vector2Int(y, x),});
        }
      }

      this.affectedTiles = tempList.ToArray();
      ListPool<BuildingTopologyEntry>.Return(tempList);
    }

    /// <summary>
    /// Replaces the footprint with a width × height block anchored at offset (0, 0), stored row by
    /// row: for width 2 and height 3, index 3 = 1 * 2 + 1 holds offset (1, 1). Tags stay null.
    /// </summary>
    public void InitWithSize(int width, int height)
    {
      this.affectedTiles = new BuildingTopologyEntry[width * height];
      for (var y = 0; y < height; y++)
      {
        for (var x = 0; x < width; x++)
        {
          ref var affectedTile = ref this.affectedTiles[y * width + x];
          affectedTile = new BuildingTopologyEntry {offset = new Vector2Int(x, y),};
        }
      }
    }

    [ContextMenu("Initialize")]
    private void Initialize()
    {
      // The inputs are cleared after use, so running the command again before entering new values
      // yields an empty footprint.
      this.InitWithSize(_initWidth, _initHeight);
      _initWidth = _initHeight = 0;
    }

    [ContextMenu("Move Right")]
    private void IncrementX()
    {
      Move(1, 0);
    }

    [ContextMenu("Move Left")]
    private void DecrementX()
    {
      Move(-1, 0);
    }

    [ContextMenu("Move Up")]
    private void IncrementZ()
    {
      Move(0, 1);
    }

    [ContextMenu("Move Down")]
    private void DecrementZ()
    {
      Move(0, -1);
    }

    /// <summary>
    /// Shifts every offset by (dx, dz). Up and Down change offset.y, which maps to local Z.
    /// </summary>
    private void Move(int dx, int dz)
    {
      for (var i = 0; i < this.affectedTiles.Length; i++)
      {
        // Entries are structs, so each one is copied, changed and written back; changing the copy
        // alone would leave the array as it was.
        var cur = this.affectedTiles[i];
        cur.offset += new Vector2Int(dx, dz);
        this.affectedTiles[i] = cur;
      }
    }
  }


  /// <summary>
  /// One footprint tile: its offset from the anchor in the unrotated layout, plus optional tags.
  /// </summary>
  [Serializable]
  public struct BuildingTopologyEntry
  {
    public Vector2Int offset;
    public string[] tags;

    public int GetIndex(int tile, Direction rotation)
    {
      Tile.GetCoordinates(tile, out var x, out var y);
      return this.GetIndex(x, y, rotation);
    }

    /// <summary>
    /// Rotates the offset, then adds the anchor: anchor (10, 5) with offset (2, 1) facing South
    /// gives (-2, -1), and so (8, 4).
    /// </summary>
    public int GetIndex(int x, int y, Direction rotation)
    {
      var px = this.offset.x;
      var py = this.offset.y;

      BuildingTopology.RotateTile(rotation, ref px, ref py);

      px += x;
      py += y;

      return Tile.GetIndex(px, py);
    }

    /// <summary>
    /// Case-insensitive, culture-invariant match against any of the tags; a null tags array makes
    /// the foreach throw.
    /// </summary>
    public bool HasTag(string tag)
    {
      foreach (var tileTag in this.tags)
      {
        if (string.Compare(tag, tileTag, StringComparison.InvariantCultureIgnoreCase) == 0)
        {
          return true;
        }
      }

      return false;
    }
  }
}
