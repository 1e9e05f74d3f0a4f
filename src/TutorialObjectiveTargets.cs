/*
 * Components that decide whether a clicked UI element or world object is the one a click tutorial
 * step is waiting for. Each subclass first defers to the base IsObjectiveTarget. It then compares
 * its configured data with the object it sits on, mostly the view model bound to the nearest
 * DataBindingListElement above it. Two classes break this pattern. One adds no checks and serves
 * as a marker that the drag panel step searches for. The other accepts every objective without
 * consulting the base check.
 */
using UI.DataBindings;
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectAutomata {
    public class AddDepotButtonTutorialObjectiveTarget : TutorialObjectiveTarget {
        [GameDataObjectProperty(typeof(Building))]
        public Building prefab;

        /// <summary>
        /// Cached on the first call that passes the base check; later calls reuse it instead of
        /// searching the parents again.
        /// </summary>
        private MultiModuleOwnerButtonsViewModel.ModulePrefabViewModel _viewModel;

        public override bool IsObjectiveTarget(ClickGameObjectTutorialObjective objective) {
            if (!base.IsObjectiveTarget(objective)) {
                return false;
            }

            if (_viewModel == null) {
                var element = GetComponentInParent<DataBindingListElement>();
                _viewModel = (MultiModuleOwnerButtonsViewModel.ModulePrefabViewModel) element.cachedObject;
            }

            // Matches when the entry's building prefab is the configured one.
            return _viewModel.prefab.prefab == prefab;
        }
    }

    public class AwhDispatchSlotTutorialObjectiveTarget : TutorialObjectiveTarget {
        [GameDataObjectProperty(typeof(Building))]
        public Building prefab;

        public override bool IsObjectiveTarget(ClickGameObjectTutorialObjective objective) {
            if (!base.IsObjectiveTarget(objective)) {
                return false;
            }

            // The nearest list element's bound object is read as a dispatch view model. With no
            // destination, the comparison sees null and fails unless prefab is also null.
            var element = GetComponentInParent<DataBindingListElement>();
            var viewModel = (WarehouseDispatchViewModel) element.cachedObject;
            return viewModel.destination?.prefab == prefab;
        }
    }

    public class BuildingTutorialObjectiveTarget : TutorialObjectiveTarget {
        /// <summary>
        /// Keeps values that were serialized under the field name cityName.
        /// </summary>
        [FormerlySerializedAs("cityName")]
        public string settlementName;

        public override bool IsObjectiveTarget(ClickGameObjectTutorialObjective objective) {
            if (!base.IsObjectiveTarget(objective)) {
                return false;
            }
            
            var building = GetComponent<Building>();
            if (!building) {
                return false;
            }
            
            // The clicked building must be owned by a settlement with exactly this name. Buildings
            // without a Building component, or owned by anything other than a settlement, are
            // rejected.
            var city = building.buildingOwner as Settlement;
            if (!city || city.settlementName != settlementName) {
                return false;
            }

            return true;
        }
    }

    public class BuySharesTutorialObjectiveTarget : TutorialObjectiveTarget {
        public override bool IsObjectiveTarget(ClickGameObjectTutorialObjective objective) {
            if (!base.IsObjectiveTarget(objective)) {
                return false;
            }
            // A shares bundle counts only when it sits inside the panel of a player other than the
            // local one.
            if (!IsValidPlayerInfo()) {
                return false;
            }
            var element = GetComponentInParent<DataBindingListElement>();
            return element.cachedObject is SharesBundleViewModel;
        }

        private bool IsValidPlayerInfo() {
            // GetComponentsInParent includes this object and all its ancestors; any one element
            // bound to another player's info is enough.
            var elements = GetComponentsInParent<DataBindingListElement>();
            foreach (var element in elements) {
                if (element.cachedObject is PlayerInfoViewModel playerInfo && playerInfo.id != Player.localPlayer.id) {
                    return true;
                }
            }
            return false;
        }
    }

    public class ConstructionBarBuildingEntryTutorialObjectiveTarget : TutorialObjectiveTarget {
        [GameDataObjectProperty(typeof(Building))]
        public Building building;

        public override bool IsObjectiveTarget(ClickGameObjectTutorialObjective objective) {
            if (!base.IsObjectiveTarget(objective)) {
                return false;
            }

            // Matches when the construction bar entry offers the configured building.
            var element = GetComponentInParent<DataBindingListElement>();
            var viewModel = (BuildingConstructionBarMenuEntryViewModel) element.cachedObject;
            return viewModel.building == building;
        }
    }

    public class ConstructionBarNetworkEntryTutorialObjectiveTarget : TutorialObjectiveTarget {
        [GameDataObjectProperty(typeof(ConnectivityNetwork))]
        public ConnectivityNetwork network;

        public int tier;
        public bool oneWay;

        public override bool IsObjectiveTarget(ClickGameObjectTutorialObjective objective) {
            if (!base.IsObjectiveTarget(objective)) {
                return false;
            }

            var element = GetComponentInParent<DataBindingListElement>();
            var viewModel = (ConnectivityNetworkConstructionBarMenuEntryViewModel) element.cachedObject;
            // The one-way flag must agree with the entry type: with oneWay set, only one-way
            // entries pass, and without it, one-way entries are rejected.
            if (oneWay && !(element.cachedObject is OneWayConstructionBarMenuEntryViewModel) ||
                !oneWay && element.cachedObject is OneWayConstructionBarMenuEntryViewModel) {
                return false;
            }
            // Network names are compared ignoring case, so road matches Road; the entry's tier
            // must then equal tier exactly.
            if (!string.Equals(viewModel.network.networkName, network.networkName, System.StringComparison.OrdinalIgnoreCase)) {
                return false;
            }
            if (viewModel.tier.tier != tier) {
                return false;
            }
            
            return true;
        }
    }

    public class ConstructionBarTerraformingActionTutorialObjectiveTarget : TutorialObjectiveTarget {
        public TerraformingAction action;

        public override bool IsObjectiveTarget(ClickGameObjectTutorialObjective objective) {
            if (!base.IsObjectiveTarget(objective)) {
                return false;
            }

            var element = GetComponentInParent<DataBindingListElement>();
            var viewModel = (TerraformingActionConstructionBarMenuEntryViewModel) element.cachedObject;
            // Matches when the entry's terraforming action equals the configured one.
            return viewModel.action == action;
        }
    }

    /// <summary>
    /// Adds nothing to the base class; DragPanelTutorialObjective finds its panel by searching for
    /// this component with a matching objectiveGuid.
    /// </summary>
    public class DragPanelTutorialObjectiveTarget : TutorialObjectiveTarget {
    }

    public class StaticTutorialObjectiveTarget : TutorialObjectiveTarget {
        /// <summary>
        /// Returns true without calling the base check, so any click objective accepts objects that
        /// carry this component; the path step attaches it to its indicators.
        /// </summary>
        public override bool IsObjectiveTarget(ClickGameObjectTutorialObjective objective) {
            return true;
        }
    }
}
