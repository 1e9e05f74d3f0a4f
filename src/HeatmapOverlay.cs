/*
 * Draws a traffic heatmap over the map by swapping the shader on processed copies of one network
 * layer's materials and feeding them a float texture. Initialize creates the texture and materials
 * and records each material's shader. Show swaps in the overlay shader and Hide puts the recorded
 * shaders back. While visible, Update reloads the texture from the heatmap manager's raw data at
 * the manager's interval, then pushes the texture, colors and settings to every material. If no
 * heatmap manager exists, Initialize, Show and Hide do nothing.
 */
using UnityEngine;

namespace ProjectAutomata
{
  public class HeatmapOverlay : MapOverlayBase
  {
    public Shader shader;

    public Material[] originalMaterials;

    public Color hotColor;

    public Color coldColor;

    [NonLocalizedField]
    public string networkName;

    [Range(0.0f, 1.0f)]
    public float alpha;

    public bool isLinear;

    public bool preserveLuminocity;

    private Material[] _materials;
    private Texture2D _heatTexture;
    private float _updateInterval = 1f;
    private float _updateTimer;

    private TrafficHeatmapManager _heatmapManager;

    private ConnectivityNetworkLayer _layer;
    private Shader[] _shaderCache;

    public override void Initialize()
    {
      base.Initialize();

      _heatmapManager = TrafficHeatmapManager.instance;

      if (_heatmapManager)
      {
        // There is one single-float texel per world tile on each side. With isLinear, bilinear
        // filtering blends neighbouring tiles; otherwise point filtering keeps hard tile edges.
        _heatTexture = new Texture2D(World.Size, World.Size, TextureFormat.RFloat, false)
        {
          filterMode = isLinear ? FilterMode.Bilinear : FilterMode.Point,
        };

        _updateInterval = _heatmapManager.secondsToUpdate;

        _layer = ConnectivityNetworkManager.instance.GetNetwork(networkName).realityLayer;

        _materials = new Material[originalMaterials.Length];
        // The shader cache lets Hide restore the shader each material had before Show replaced it.
        _shaderCache = new Shader[originalMaterials.Length];
        for (var i = 0; i < originalMaterials.Length; i++)
        {
          _materials[i] = _layer.viz.GetProcessedMaterial(originalMaterials[i]);
          _shaderCache[i] = _materials[i].shader;
        }

        // Pushes colors, alpha and the empty texture once, so the materials are set up even before
        // the first refresh.
        UpdateMaterials();
      }
    }

    public override void Show()
    {
      if (!_heatmapManager)
        return;

      for (var i = 0; i < _materials.Length; i++)
        _materials[i].shader = shader;
      // A zero timer makes the next Update refresh the texture at once, instead of after a full
      // interval.
      _updateTimer = 0;

      base.Show();
    }

    public override void Hide()
    {
      if (!_heatmapManager)
        return;

      for (var i = 0; i < _materials.Length; i++)
        _materials[i].shader = _shaderCache[i];

      base.Hide();
    }

    private void Update()
    {
      if (_isVisible)
      {
        // Unscaled time keeps the overlay refreshing while game time is paused or sped up.
        _updateTimer -= Time.unscaledDeltaTime;

        if (_updateTimer < 0)
        {
          _updateTimer = _updateInterval;
          // The data is loaded as raw bytes, so its size has to match the World.Size by World.Size
          // single-float layout of the texture.
          _heatTexture.LoadRawTextureData(_heatmapManager.heatmapData);
          _heatTexture.Apply();
          UpdateMaterials();
        }
      }
    }

    void UpdateMaterials()
    {
      for (var i = 0; i < _materials.Length; i++)
      {
        _materials[i].SetTexture("_OverlayTex", _heatTexture);
        _materials[i].SetColor("_MinColor", coldColor);
        _materials[i].SetColor("_MaxColor", hotColor);
        _materials[i].SetFloat("_Alpha", alpha);
        _materials[i].SetInt("_PreserveLuminocity", preserveLuminocity ? 1 : 0);
      }
    }
  }
}
