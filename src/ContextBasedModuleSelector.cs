/*
 * Runs once in Start and decides, for each configured module, whether its game objects are active
 * for the window's context. Ownership rules set a module's enabled state first; its query and the
 * town-center rule can then change it. Each of the module's objects is shown only if the module is
 * enabled and the context building carries a component of one of the listed types.
 */
using System;
using System.Linq;
using UnityEngine;

namespace ProjectAutomata {
  public class ContextBasedModuleSelector : ContextBasedUIBehaviour {
    [Serializable]
    public class Module {
      public GameObject[] moduleGameobjects;

      public string[] types;

      public bool onlyIfBuildingOwnedByPlayer;

      [GameDataObjectProperty(typeof(Building))]
      public Building[] onlyIfBuildingOwnedByPlayerExceptions;

      public bool showOnTownCenter;
      public bool noInheritance;

      public ContextBasedModuleSelectorQueries.Query tabEnabledQuery;
    }

    public Module[] modules;

    public TabsController tabsController;

    private readonly ContextBasedModuleSelectorQueries.QueryResult _tabEnabledQueryResult
      = new ContextBasedModuleSelectorQueries.QueryResult();

    public void Start() {
      foreach (Module module in modules) {
        bool enabled = true;

        // With no Building the type list is empty, so only modules with no types can match.
        Building building = master.context.GetComponent<Building>();
        System.Type[] contextTypes = building != null
          ? building.GetComponents<MonoBehaviour>().Select(c => c.GetType()).ToArray()
          : new System.Type[0];

        // A building controlled by another player is still allowed when its prefab is in the
        // exceptions list.
        if (module.onlyIfBuildingOwnedByPlayer) {
          if (building == null || (
                building.GetControlledBy() != Player.localPlayer
                && !module.onlyIfBuildingOwnedByPlayerExceptions.Contains(building.prefab)
              )) {
            enabled = false;
          }
        }

        // A query with persistent listeners replaces the ownership result entirely, so it can
        // enable a tab that the ownership check disabled.
        if (module.tabEnabledQuery != null && module.tabEnabledQuery.GetPersistentEventCount() > 0) {
          module.tabEnabledQuery.Invoke(_tabEnabledQueryResult);
          enabled = _tabEnabledQueryResult.tabEnabled;
        }

        // Town centers can re-enable a module that the earlier rules disabled.
        if (module.showOnTownCenter && !enabled) {
          enabled = master.context.GetComponent<TownCenter>() != null;
        }

        foreach (GameObject go in module.moduleGameobjects) {
          // An empty types list counts as a match for any context.
          bool contextFound = module.types.Length == 0;

          foreach (string typeName in module.types) {
            foreach (System.Type contextType in contextTypes) {
              // Type names are resolved in this class's assembly. noInheritance demands the exact
              // type; otherwise subclasses and implementations also match.
              System.Type type = typeof(ContextBasedModuleSelector).Assembly.GetType(typeName);

              if ((module.noInheritance && contextType == type) ||
                  (!module.noInheritance && type.IsAssignableFrom(contextType))) {
                contextFound = true;
                break;
              }
            }

            if (contextFound) {
              break;
            }
          }

          go.SetActive(enabled && contextFound);
        }
      }
    }
  }
}
