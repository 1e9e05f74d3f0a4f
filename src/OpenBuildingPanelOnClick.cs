/*
 * Opens the building panel when the building is clicked and restores the tab the player last chose
 * there. The choice is stored by asset name in a savegame field, which only user selections
 * reported through onTabSelectEvent update. On open, the saved module is selected if it still
 * resolves; otherwise the configured default module is.
 */
using UnityEngine;

namespace ProjectAutomata {
  [SavegameEntityComponent]
  public class OpenBuildingPanelOnClick : OpenContextBasedUIOnClick {
    [GameDataObjectPropertyAttribute(typeof(BuildingPanelModule))]
    public BuildingPanelModule module;

    public bool playerOwnedOnly;

    [SavegameSerialized]
    private string _lastSelectedModule;

    protected override void OnContextBasedUIOpened(ContextBasedUI ui) {
      base.OnContextBasedUIOpened(ui);

      BuildingPanelViewModel buildingPanel = ui.GetComponent<BuildingPanelViewModel>();

      if (buildingPanel) {
        buildingPanel.onTabSelectEvent += OnModuleSelect;

        if (!string.IsNullOrEmpty(_lastSelectedModule)) {
          BuildingPanelModule loadedModule =
            GameData.instance.GetAsset<BuildingPanelModule>(_lastSelectedModule);
          if (loadedModule) {
            // Restoring passes userSelected false, so this selection does not overwrite
            // _lastSelectedModule through OnModuleSelect.
            buildingPanel.SelectModule(loadedModule, false);
            return;
          }
        }

        if (module) {
          buildingPanel.SelectModule(module, false);
        }
      }
      else {
        Debug.LogError("Trying to show non Building Panel UI");
      }
    }

    protected override bool CanOpen() {
      if (!ManagerBehaviour<WindowManager>.instance.buildingPanelOpeningAllowed) {
        return false;
      }

      Building building = GetComponent<Building>();
      // A click on an object without a Building is not blocked by playerOwnedOnly.
      if (playerOwnedOnly && (building && building.GetOwner() != Player.localPlayer)) {
        return false;
      }

      return true;
    }

    private void OnModuleSelect(BuildingPanelModule module, bool userSelected) {
      if (userSelected) {
        _lastSelectedModule = module.name;
      }
    }

    protected override void OnDestroy() {
      base.OnDestroy();

      // Unsubscribes from the panel that is still open, so it stops calling OnModuleSelect on this
      // destroyed component.
      if (alreadyExistingUI) {
        var buildingPanel = ui.GetComponent<BuildingPanelViewModel>();

        if (buildingPanel) {
          buildingPanel.onTabSelectEvent -= OnModuleSelect;
        }
      }
    }
  }
}
