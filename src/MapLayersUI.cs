/*
 * Drives the map layers panel: properties report whether each kind of object label and overlay
 * icon is shown, and the toggle methods flip them. MapOverlay wrappers let the panel list and
 * switch the overlays that MapOverlayManager provides. Label state lives in ObjectLabelManager and
 * icon state in ObjectIconManager. This class keeps no copy of that state, so each read reflects
 * the managers at that moment. If a manager instance is missing, its properties read false and its
 * toggles do nothing.
 */
namespace ProjectAutomata {
    using System.Collections.Generic;
    using UnityEngine;

    public class MapLayersUI : MonoBehaviour, IWorldReadyListener
    {
        public List<MapOverlay> overlays = new List<MapOverlay>();

        public bool townNamesVisible => IsLabelVisible(ObjectLabelType.REGION);
        public bool headquartersVisible => IsLabelVisible(ObjectLabelType.HEADQUARTER);
        public bool resourceNamesVisible => IsLabelVisible(ObjectLabelType.RESOURCE);
        public bool logisticsNamesVisible => IsLabelVisible(ObjectLabelType.LOGISTICS);
        public bool buildingNamesVisible => IsLabelVisible(ObjectLabelType.BUILDING);
        public bool shopNamesVisible => IsLabelVisible(ObjectLabelType.SHOP);
        public bool productionVisible => IsIconVisible(OverlayIcon.IconType.Product);
        public bool queuesVisible => IsIconVisible(OverlayIcon.IconType.VehicleQueue);

        /// <summary>
        /// Key bindings are turned into text for display next to the toggles.
        /// </summary>
        public string labelsShortcut => ManagerBehaviour<ObjectLabelManager>.instance.toggleObjectLabelsButton.ToString();
        public string productVisibleShortcut => ManagerBehaviour<ObjectIconManager>.instance.toggleProductIconsButton.ToString();

        public void OnWorldBecameReady(bool isLoadedFromSavegame)
        {
            // Each call adds one wrapper per overlay currently registered with the manager,
            // appended after any wrappers already in the list.
            foreach (var overlay in ManagerBehaviour<MapOverlayManager>.instance.overlays)
                overlays.Add(new MapOverlay { overlay = overlay });
        }

        public void ToggleUI() {
            gameObject.SetActive(!gameObject.activeSelf);
        }

        public void ToggleReourceNames()
        {
            // Each toggle reads the current state and sets its opposite; with a missing manager
            // the read gives false and the ?. call is skipped.
            ManagerBehaviour<ObjectLabelManager>.instance?.SetShowMode(ObjectLabelType.RESOURCE, !resourceNamesVisible);
        }
        public void ToggleLogisticsNames()
        {
            ManagerBehaviour<ObjectLabelManager>.instance?.SetShowMode(ObjectLabelType.LOGISTICS, !logisticsNamesVisible);
        }
        public void ToggleBuildingNames()
        {
            ManagerBehaviour<ObjectLabelManager>.instance?.SetShowMode(ObjectLabelType.BUILDING, !buildingNamesVisible);
        }

        public void ToggleShopNames()
        {
            ManagerBehaviour<ObjectLabelManager>.instance?.SetShowMode(ObjectLabelType.SHOP, !shopNamesVisible);
        }

        public void ToggleTownNames()
        {
            ManagerBehaviour<ObjectLabelManager>.instance?.SetShowMode(ObjectLabelType.REGION, !townNamesVisible);
        }

        public void ToggleHeadquarters()
        {
            ManagerBehaviour<ObjectLabelManager>.instance?.SetShowMode(ObjectLabelType.HEADQUARTER, !headquartersVisible);
        }

        public void ToggleProduction()
        {
            ManagerBehaviour<ObjectIconManager>.instance?.SetIconVisibility(OverlayIcon.IconType.Product,
                !productionVisible);
        }

        public void ToggleVehicles()
        {
            ManagerBehaviour<ObjectIconManager>.instance?.SetIconVisibility(OverlayIcon.IconType.VehicleQueue,
                !queuesVisible);
        }

        private bool IsLabelVisible(ObjectLabelType objectLabel)
        {
            return ManagerBehaviour<ObjectLabelManager>.instance?.IsVisible(objectLabel) ?? false;
        }
        private bool IsIconVisible(OverlayIcon.IconType icon)
        {
            return ManagerBehaviour<ObjectIconManager>.instance?.IsIconVisible(icon) ?? false;
        }

        /// <summary>
        /// Wraps one overlay so UI bindings can read its label and visibility and toggle it; state
        /// is queried from MapOverlayManager by overlay id each time.
        /// </summary>
        public class MapOverlay
        {
            public IMapOverlay overlay;

            public string name
            {
                get {
                    if (overlay == null)
                        return string.Empty;

                    // An overlay with a toggle button appends the button in parentheses, so
                    // display name X with button B reads "X (B)"; otherwise only the display name
                    // is returned.
                    if(overlay.toggleButton)
                        return string.Format("{0} ({1})", overlay.displayName, overlay.toggleButton);
                            
                    return overlay.displayName;
                }
            }
            /// <summary>
            /// A missing manager reads as not visible; a missing overlay passes a null id.
            /// </summary>
            public bool visible => ManagerBehaviour<MapOverlayManager>.instance?.IsOverlayVisible(overlay?.id) ?? false;

            public void Toggle()
            {
                // Visibility is asked of the manager at toggle time rather than cached, so it
                // stays correct if something else changed the overlay.
                bool currentlyVisible =
                    ManagerBehaviour<MapOverlayManager>.instance?.IsOverlayVisible(overlay.id) ?? false;

                if (currentlyVisible)
                    ManagerBehaviour<MapOverlayManager>.instance?.HideOverlay(overlay.id);
                else
                    ManagerBehaviour<MapOverlayManager>.instance?.ShowOverlay(overlay.id);
            }
        }
    }
}
