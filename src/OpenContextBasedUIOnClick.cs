using System.Collections.Generic;
using ProjectAutomata.Events;
using UnityEngine;
using UnityEngine.EventSystems;

namespace ProjectAutomata {
  /// <summary>
  /// Reports each click on this object as a game action. A left click opens a copy of the ui
  /// window about this object, or brings the open one to the front; with onlyOneAtATime the
  /// unpinned windows of the same kind close first.
  /// </summary>
  public class OpenContextBasedUIOnClick : MonoBehaviour, IPointerClickHandler {
    private static readonly Dictionary<ContextBasedUI, ContextBasedUI> _prefabOfOpenUI =
      new Dictionary<ContextBasedUI, ContextBasedUI>();

    public ContextBasedUI ui;

    public bool onlyOneAtATime = true;

    /// <summary>
    /// The window opened by this object, while it exists.
    /// </summary>
    [System.NonSerialized] public ContextBasedUI alreadyExistingUI;

    public void OnPointerClick(PointerEventData eventData) {
      ManagerBehaviour<EventDispatcher>.instance?.DispatchEvent(new GameActionPerformedEvent(
        new GameObjectClickedGameAction(gameObject, eventData.button), Player.localPlayer));
      if (eventData.button == PointerEventData.InputButton.Left) {
        Open();
      }
    }

    public void Open() {
      if (alreadyExistingUI) {
        WindowController window = alreadyExistingUI.GetComponent<WindowController>();
        if (window) {
          window.Focus();
        }
        return;
      }

      if (!ui || !CanOpen()) {
        return;
      }

      if (onlyOneAtATime) {
        foreach (KeyValuePair<ContextBasedUI, ContextBasedUI> open in new List<KeyValuePair<ContextBasedUI, ContextBasedUI>>(_prefabOfOpenUI)) {
          if (!open.Key) {
            _prefabOfOpenUI.Remove(open.Key);
          }
          else if (open.Value == ui && !open.Key.isPinned) {
            _prefabOfOpenUI.Remove(open.Key);
            open.Key.CloseWindow();
          }
        }
      }

      WindowManager windowManager = ManagerBehaviour<WindowManager>.instance;
      alreadyExistingUI = Instantiate(ui, windowManager ? windowManager.transform : null);
      _prefabOfOpenUI[alreadyExistingUI] = ui;
      alreadyExistingUI.SetContext(gameObject);
      OnContextBasedUIOpened(alreadyExistingUI);
    }

    protected virtual void OnContextBasedUIOpened(ContextBasedUI ui) {
      ManagerBehaviour<EventDispatcher>.instance?.DispatchEvent(new ContextUIOpenEvent(ui));
    }

    protected virtual bool CanOpen() {
      return true;
    }

    /// <summary>
    /// The window about this object closes with it.
    /// </summary>
    protected virtual void OnDestroy() {
      if (alreadyExistingUI) {
        alreadyExistingUI.CloseWindow();
      }
    }
  }
}
