/*
 * Draws a flat, terrain-following patch of tiles around a building to show its area of effect, and
 * turns on outlines for matching resource nodes inside that area. Initialize creates a child
 * object with a mesh, renderer and outline and then collects the area-of-effect providers; showing
 * and updating do nothing until it has run. While the patch is visible, CustomUpdate takes the
 * radius from the first enabled provider. A changed radius or a moved preview marks the mesh
 * dirty, and Draw then rebuilds the vertices and triangles. Outlined nodes are kept in a list so
 * that hiding or destroying the highlight can switch them off again.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Serialization;

namespace ProjectAutomata
{
  public class TileHighlight : BuildingBehaviour, ICustomUpdateble, ICustomLateUpdatable
  {
    // Used to highlight ResourceNodes that are affected by the effect radius
    [GameDataObjectProperty(typeof(ResourceNode))]
    [FormerlySerializedAs("HighlightedResourceNodes")]
    public ResourceNode[] highlightedResourceNodes;

    // Const values least likely to change
    [FormerlySerializedAs("yOffset")]
    public float heightOffset = 0;
    public Color highlightColor = new Color(1, 1, 1, 0.35f);
    public Color highlightOutline = Color.white;
    public int highlightValue = 100;
    public int highlightWidth = 1;

    private GameObject _tileHighlightGameObject;
    private MeshFilter _meshFilter;
    private Mesh _mesh;
    private bool _meshDirty;
    private HighlightedObject _highlightedObject;

    private bool _visible;
    private bool _preview;

    private List<HighlightedObject> _currentlyHighlightedObjects = new List<HighlightedObject>();
    private List<IAreaOfEffectProvider> areaOfEffectProviders;

    // Dynamic values that usually change due to building properties

    [FormerlySerializedAs("SetRadius")]
    [FormerlySerializedAs("radius")]
    [SerializeField] private float _radius = -1;
    public float radius
    {
      get
      {
        return this._radius;
      }
      set
      {
        // Mathf.Approximately keeps tiny float differences from marking the mesh dirty and forcing
        // a rebuild every frame.
        if (!Mathf.Approximately(this._radius, value))
        {
          this._radius = value;
          this._meshDirty = true;
        }
      }
    }


    public override bool removeOnPreview { get { return false; } }

    public bool visible
    {
      get
      {
        return _visible;
      }
    }
    public event System.Action<GameObject> initialized;

    public GameObject tilehightlightGo
    {
      get
      {
        return this._tileHighlightGameObject;
      }
    }
    public override void InitializeAsPreview(GameObject prefab, Material replaceMaterial = null)
    {
      // A preview is shown right away in Start, and CustomUpdate rebuilds its mesh whenever its
      // transform moves.
      this._preview = true;
    }
    public void Initialize()
    {
      // Later calls return here, so the child object and mesh are created only once.
      if (this._tileHighlightGameObject)
        return;
      this._tileHighlightGameObject = new GameObject("TileHighlight");
      this._tileHighlightGameObject.transform.SetParent(this.transform, false);
      this._tileHighlightGameObject.transform.localPosition = Vector3.up * this.heightOffset;
      this._tileHighlightGameObject.layer = LayerMask.NameToLayer("IgnoreHighlight");
      this._highlightedObject = this._tileHighlightGameObject.AddComponent<HighlightedObject>();
      this._highlightedObject.highlightColor = this.highlightOutline;
      this._highlightedObject.highlightValue = this.highlightValue;
      this._highlightedObject.highlightWidth = this.highlightWidth;

      var meshRenderer = this._tileHighlightGameObject.AddComponent<MeshRenderer>();
      var material = Resources.Load<Material>("Materials/tilehighlight");
      // If the material cannot be loaded, the component destroys itself and stops setting up.
      if (material)
      {
        meshRenderer.material = material;
        meshRenderer.material.color = highlightColor;
      }
      else
      {
        Debug.Log("Couldn't find material!");
        Destroy(this);
        return;
      }
      this._mesh = new Mesh { name = "TileHighlight" };
      // MarkDynamic fits a mesh that is cleared and refilled whenever the radius or position
      // changes.
      this._mesh.MarkDynamic();
      this._meshFilter = this._tileHighlightGameObject.AddComponent<MeshFilter>();
      this._meshFilter.mesh = this._mesh;
      this._meshDirty = true;

      // Subscribers receive the child object after its mesh and renderer exist but before the
      // providers are collected.
      this.initialized?.Invoke(_tileHighlightGameObject);

      this.areaOfEffectProviders = new List<IAreaOfEffectProvider>();
      GetComponents(this.areaOfEffectProviders);
      // Providers are sorted by ascending aoePriority, so CustomUpdate takes its radius from the
      // enabled provider with the lowest priority value.
      this.areaOfEffectProviders.Sort((IAreaOfEffectProvider lhs, IAreaOfEffectProvider rhs) => lhs.aoePriority.CompareTo(rhs.aoePriority));
    }

    public void ShowTilehighlight()
    {
      if (!this._tileHighlightGameObject)
        return;
      // Draw runs before activation so that a pending radius change reaches the mesh before it
      // appears.
      this.Draw();
      this._tileHighlightGameObject.SetActive(true);
      RefreshHighlightedObjects();
      this._visible = true;
    }

    public void ChangeVisibility(bool show)
    {
      if (show)
        this.ShowTilehighlight();
      else
        this.HideTilehighlight();
    }

    private void EnableHighlightedObjectsInRadius()
    {
      this.IterateThroughAffectedTiles((int x, int y) =>
      {
        var tile = Tile.GetIndex(x, y);
        var resNode = World.ResourceNodes.GetResource(tile);
        // A node is switched on only if its prefab is listed and it carries a HighlightedObject;
        // each one is recorded so it can be switched off later.
        if (resNode == null || !highlightedResourceNodes.Contains(resNode.prefab))
          return;
        var highlightObj = resNode.GetComponent<HighlightedObject>();
        if (highlightObj != null)
        {
          highlightObj.enabled = true;
          _currentlyHighlightedObjects.Add(highlightObj);
        }
      });
    }

    private void DisableHighlightedObjectsInRadius()
    {
      // Entries destroyed since they were enabled fail Unity's object check and are skipped.
      foreach (var highlightedObject in _currentlyHighlightedObjects)
        if (highlightedObject)
          highlightedObject.enabled = false;
      _currentlyHighlightedObjects.Clear();
    }

    private void RefreshHighlightedObjects()
    {
      // Disabling first removes outlines from nodes that left the radius and keeps nodes still
      // inside from being listed twice.
      DisableHighlightedObjectsInRadius();
      EnableHighlightedObjectsInRadius();
    }

    public void HideTilehighlight()
    {
      this._tileHighlightGameObject?.SetActive(false);
      DisableHighlightedObjectsInRadius();
      this._visible = false;
    }

    private void Draw()
    {
      if (!this._meshDirty)
        return;
      // Vertices are set before triangles because SetTriangles needs indices within the vertex
      // count; the outline is then updated to the new mesh and resource outlines are refreshed for
      // the new radius.
      this._mesh.Clear();
      this.MakeVertices(this._mesh);
      this.MakeIndices(this._mesh);
      this._highlightedObject.ForceUpdate();
      this.RefreshHighlightedObjects();
      this._meshDirty = false;
    }

    private void MakeVertices(Mesh mesh)
    {
      var worldHeight = World.instance.height;
      var worldWater = World.instance.water;
      var vertices = ListPool<Vector3>.Get();
      // The radius is rounded up to a half size, and the patch is areaSize tiles wide with one
      // extra vertex per side. For example, radius 1.5 gives half 2, areaSize 5 and a 6×6 grid of
      // 36 vertices.
      var halfAreaSize = Mathf.CeilToInt(this._radius);
      var areaSize = halfAreaSize * 2 + 1;
      int x, y;
      Tile.GetCoordinates(Tile.GetIndex(this.transform.position), out x, out y);
      for (var i = 0; i < areaSize + 1; i++)
      {
        for (var j = 0; j < areaSize + 1; j++)
        {
          // Because areaSize is odd, areaSize/2 equals halfAreaSize, so column j = 0 lies
          // halfAreaSize tiles to the left of the centre tile.
          var coordX = x - areaSize/2 + j;
          var coordY = y - areaSize/2 + i;
          // Vertices outside the world use the water level; those inside use the higher of terrain
          // height and water level, so the patch lies on top of water.
          var height = worldWater.waterLevel;
          if (coordX >= 0 && coordX < World.Size && coordY >= 0 && coordY < World.Size)
            height = Mathf.Max(height, worldHeight.GetHeightFloat(coordX, coordY));
          // The half-tile shift places vertices between tile positions, so each grid cell covers
          // one tile.
          var pos = new Vector3(coordX - 0.5f, height, coordY - 0.5f);
          var offset = (0.003f + this.heightOffset) * Vector3.up;
          // Points are converted into the child's local space because the mesh is drawn under the
          // child's transform; the small lift plus heightOffset raises the patch above the
          // terrain.
          var localPos = _meshFilter.transform.InverseTransformPoint(pos) + offset;
          vertices.Add(localPos);
        }
      }
      mesh.SetVertices(vertices);
      ListPool<Vector3>.Return(vertices);
    }

    private void MakeIndices(Mesh mesh)
    {

      var halfAreaSize = Mathf.CeilToInt(this._radius);
      var areaSize = halfAreaSize * 2 + 1;
      var indices = ListPool<int>.Get();
      for (var y = 0; y < areaSize; y++)
      {
        for (var x = 0; x < areaSize; x++)
        {
          // A tile is drawn only if its rounded-up distance from the centre is at most
          // halfAreaSize, which trims the square toward a disc.
          if (Mathf.CeilToInt(Tile.Distance(x, y, (areaSize / 2), (areaSize / 2))) > halfAreaSize)
            continue;
          // Corner indices come from a vertex grid areaSize+1 wide. For example, with areaSize 5,
          // tile (1,2) gets topleft 2·6+1 = 13, topright 14, bottomleft 19 and bottomright 20.
          var topleft = y * (areaSize + 1) + x;
          var topright = topleft + 1;
          var bottomleft = topleft + areaSize + 1;
          var bottomright = bottomleft + 1;
          // Each tile becomes two triangles with the same winding.
          indices.Add(bottomleft);
          indices.Add(bottomright);
          indices.Add(topright);
          indices.Add(topright);
          indices.Add(topleft);
          indices.Add(bottomleft);
        }
      }
      mesh.SetTriangles(indices, 0);
      ListPool<int>.Return(indices);
    }

    private void IterateThroughAffectedTiles(System.Action<int, int> handler)
    {
      var index = Tile.GetIndex(this.transform.position);

      // Affected tiles come from GetIndicesForAoE with the unrounded radius, not from the distance
      // test used for the mesh.
      foreach (var i in index.GetIndicesForAoE(this._radius))
      {
        int x, y;
        Tile.GetCoordinates(i, out x, out y);
        handler(x, y);
      }
    }

    private void Start()
    {
      this.Initialize();

      // Remove-on-preview means that there is already a building with a tile highlight created to show, so I need to forcibly show myself.
      if (this._preview)
        this.ShowTilehighlight();
    }

    void OnDestroy()
    {
      if (_visible)
        DisableHighlightedObjectsInRadius();
    }

    public void CustomUpdate()
    {
      if (!this._tileHighlightGameObject)
        return;

      if (!this._visible)
        return;

      // Resetting hasChanged lets the next movement of the preview be detected again.
      if (this._preview && transform.hasChanged)
      {
        this._meshDirty = true;
        transform.hasChanged = false;
      }

      // The first enabled provider in priority order sets the radius; if none is enabled, the
      // radius stays unchanged.
      foreach (var aoeProvider in this.areaOfEffectProviders)
      {
        if (aoeProvider.isEnabled)
        {
          this.radius = aoeProvider.aoeRadius;
          break;
        }
      }

      this.Draw();
    }

    GameObject ICustomUpdateble.gameObject { get { return this.gameObject; } }
    bool ICustomUpdateble.isActiveAndEnabled { get { return this.isActiveAndEnabled; } }

    public void CustomLateUpdate()
    {
      // The child is reset to world rotation each late update so the patch stays axis-aligned
      // however the preview is turned.
      if (this._preview)
        this._tileHighlightGameObject.transform.rotation = Quaternion.identity;
    }
    GameObject ICustomLateUpdatable.gameObject { get { return this.gameObject; } }
    bool ICustomLateUpdatable.isActiveAndEnabled { get { return this.isActiveAndEnabled; } }

    protected void OnEnable()
    {
      // Registering in OnEnable lets the manager drive CustomUpdate and CustomLateUpdate.
      CustomUpdateManager.instance.Register(this as ICustomUpdateble);
      CustomUpdateManager.instance.Register(this as ICustomLateUpdatable);
    }
  }
}
