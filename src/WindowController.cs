using ProjectAutomata.Events;
using UnityEngine;

namespace ProjectAutomata {
  /// <summary>
  /// A window: reports itself opened, comes to the front on Focus, and hides while another window
  /// asks all others to hide.
  /// </summary>
  public class WindowController : MonoBehaviour {
    private bool _hidden;

    private void Awake() {
      EventDispatcher.instance?.AddReceiver<HideAllWindowsExceptThisEvent>(this, OnHideAllWindowsExceptThis);
      EventDispatcher.instance?.AddReceiver<ShowAllHiddenWindowsEvent>(this, OnShowAllHiddenWindows);
    }

    private void OnEnable() {
      EventDispatcher.instance?.DispatchEvent(new UIOpenedEvent(this));
    }

    private void OnDestroy() {
      if (EventDispatcher.instance) {
        EventDispatcher.instance.RemoveReceiver<HideAllWindowsExceptThisEvent>(this);
        EventDispatcher.instance.RemoveReceiver<ShowAllHiddenWindowsEvent>(this);
      }
    }

    /// <summary>
    /// Draws the window above its siblings.
    /// </summary>
    public void Focus() {
      transform.SetAsLastSibling();
    }

    private void OnHideAllWindowsExceptThis(HideAllWindowsExceptThisEvent e) {
      if (e.windowController == this || !gameObject.activeSelf) {
        return;
      }

      _hidden = true;
      gameObject.SetActive(false);
    }

    private void OnShowAllHiddenWindows(ShowAllHiddenWindowsEvent e) {
      if (_hidden) {
        _hidden = false;
        gameObject.SetActive(true);
      }
    }
  }
}
