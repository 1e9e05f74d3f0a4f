using ProjectAutomata.Events;

namespace ProjectAutomata {
  /// <summary>
  /// Holds the context windows opened by OpenContextBasedUIOnClick as its children, and whether
  /// clicks on buildings may open their panels.
  /// </summary>
  public class WindowManager : ManagerBehaviour<WindowManager> {
    public bool buildingPanelOpeningAllowed { get; private set; } = true;

    private void Awake() {
      EventDispatcher.instance?.AddReceiver<RestrictBuildingPanelOpeningEvent>(this, e => buildingPanelOpeningAllowed = false);
      EventDispatcher.instance?.AddReceiver<AllowBuildingPanelOpeningEvent>(this, e => buildingPanelOpeningAllowed = true);
    }

    public override void OnDestroy() {
      base.OnDestroy();
      if (EventDispatcher.instance) {
        EventDispatcher.instance.RemoveReceiver<RestrictBuildingPanelOpeningEvent>(this);
        EventDispatcher.instance.RemoveReceiver<AllowBuildingPanelOpeningEvent>(this);
      }
    }
  }
}
