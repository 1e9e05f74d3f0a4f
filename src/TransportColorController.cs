/*
 * Highlights one building and its transport links in color while the rest of the scene is drawn
 * grayscale. Show turns on the overlay camera, installs the grayscale post-processing profile and
 * moves the building and its modules onto the color layer; Hide reverses each of these steps. The
 * base class keeps one element per connection in the parallel _slots and _elements lists. Update,
 * throttled by NeedsUpdate, rebuilds only the elements whose path changed.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Rendering.PostProcessing;

namespace ProjectAutomata {
  public class TransportColorController : TransportVizElementController<TransportColorElement> {

    private Camera _overlayCamera;
    private PostProcessProfile _grayscaleProfile;
    private int _colorLayer;
    private int _grayscaleLayer;

    public TransportColorController(float updateInterval, PostProcessProfile profile, Camera overlayCamera, int colorLayer, int defaultLayer) : base(updateInterval) {
      _overlayCamera = overlayCamera;
      _grayscaleProfile = profile;
      _grayscaleLayer = defaultLayer;
      _colorLayer = colorLayer;
    }

    public override void Show(List<ITransportVizConnection> templates, Building origin) {
      base.Show(templates, origin);
      if (_overlayCamera != null)
        _overlayCamera.gameObject.SetActive(true);
      ((CameraManager)CameraManager.instance).OverridePostprocessing(_grayscaleProfile);
      // Each module of a module owner has its own GameObject, so each is moved to the color layer
      // too; otherwise it would stay grayscale.
      Utils.SetLayer(_origin.gameObject, _colorLayer);
      if (_origin.isModuleOwner)
      for (int i = 0; i < _origin.moduleOwner.moduleCount; i++)
        Utils.SetLayer(_origin.moduleOwner.modules[i].gameObject, _colorLayer);
    }

    public override void Hide() {
      base.Hide();
      if (_overlayCamera != null)
        _overlayCamera.gameObject.SetActive(false);
      // The layer reset is skipped when the building or its GameObject is gone, but the
      // post-processing override is still released.
      if (_origin != null && _origin.gameObject != null) {
        Utils.SetLayer(_origin.gameObject, _grayscaleLayer);
        if (_origin.isModuleOwner)
        for (int i = 0; i < _origin.moduleOwner.moduleCount; i++)
          Utils.SetLayer(_origin.moduleOwner.modules[i].gameObject, _grayscaleLayer);
      }
      ((CameraManager)CameraManager.instance).OverridePostprocessing(null);
    }

    /// <summary>
    /// Incoming links color their origin building and outgoing links their destination. A
    /// connection without a path passes null.
    /// </summary>
    protected override TransportColorElement GetElement(ITransportVizConnection slot, bool incoming) {
      GameObject buildingGO = GetBuildingGameObject(incoming ? slot.origin : slot.destination);
      return new TransportColorElement(slot != null && slot.path != null ? slot.path : null, buildingGO, _colorLayer, _grayscaleLayer);
    }

    /// <summary>
    /// Recycled elements return to grayscale and are cleared before reuse.
    /// </summary>
    protected override void RecycleElement(TransportColorElement element) {
      element.SetMode(TransportColorElement.ColorMode.Grayscale);
      element.Clear();
    }

    /// <summary>
    /// Index i pairs each slot with its element. An element is rebuilt only when its NeedsUpdate
    /// reports a different path, and the building is chosen the same way GetElement chooses it.
    /// </summary>
    public override void Update() {
      if (!NeedsUpdate()) return;
      for (int i = 0; i < _slots.Count; i++) {
        var slot = _slots[i];
        var element = _elements[i];
        if (element.NeedsUpdate(slot.path))
          element.Reset(slot.path, GetBuildingGameObject(slot.isIncoming ? slot.origin : slot.destination));
      }
      base.Update();
    }
  }
}
