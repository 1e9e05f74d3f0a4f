using System;
using UnityEngine;

namespace ProjectAutomata {
  /// <summary>
  /// A window about one object of the world, its context; opened by OpenContextBasedUIOnClick.
  /// </summary>
  public class ContextBasedUI : MonoBehaviour {
    public GameObject context { get; private set; }

    /// <summary>
    /// A pinned window stays open when another window of its kind opens.
    /// </summary>
    public bool isPinned { get; private set; }

    public event Action onContextChanged;

    public void SetContext(GameObject context) {
      this.context = context;
      onContextChanged?.Invoke();
    }

    public void SetPinned(bool pinned) {
      isPinned = pinned;
    }

    public void CloseWindow() {
      Destroy(gameObject);
    }

    /// <summary>
    /// Hides the window until no edit mode runs any more.
    /// </summary>
    public void HideTillBuildModeDisabled() {
      gameObject.SetActive(false);
      foreach (EditMode editMode in EditMode.editModes) {
        editMode.modeDisabled += OnEditModeDisabled;
      }
    }

    private void OnEditModeDisabled(EditMode disabled) {
      if (EditMode.IsAnyEditModeCurrentlyActive()) {
        return;
      }

      foreach (EditMode editMode in EditMode.editModes) {
        editMode.modeDisabled -= OnEditModeDisabled;
      }

      if (this) {
        gameObject.SetActive(true);
      }
    }
  }

  /// <summary>
  /// A part of a context window; master is the window it belongs to.
  /// </summary>
  public class ContextBasedUIBehaviour : MonoBehaviour {
    private ContextBasedUI _master;

    public ContextBasedUI master {
      get { return _master ? _master : (_master = GetComponentInParent<ContextBasedUI>()); }
    }
  }
}
