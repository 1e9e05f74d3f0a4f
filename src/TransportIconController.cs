/*
 * Shows transport icons for one building with two groups of pooled icons: per-connection icons on
 * each active slot's origin or destination building, and origin icons on the shown building, one
 * per distinct product and direction among active slots. Hide recycles both groups and restores
 * the building's own overlay icons. Update refreshes only when the base interval check passes and
 * calls base.Update last, so the timestamp advances only after a refresh.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    /**
     * controller responsible for managing transport icons
     * There are 2 kinds of icons, the ones that move from one building to the other
     * and the ones that appear on the origin building
     * Mainly this controller is responsible for making sure that we have the correct amount
     * of icons active who are also mapped to the correct target objects
     */
    public class TransportIconController : TransportVizElementController<TransportIcon>
    {
		private TransportIcon _transportIcon;
        private List<TransportIcon> _originIcons = new List<TransportIcon>();

        public TransportIconController(TransportIcon iconPrefab, float updateInterval) : base(updateInterval)
        {
            _transportIcon = iconPrefab;
			_updateInterval = updateInterval;
        }

        public override void Show(List<ITransportVizConnection> templates, Building origin)
        {
            base.Show(templates, origin);
            foreach (var item in templates)
            {
                var icon = GetElement(item, item.isIncoming);
                // Origin icons are fetched here, after base.Show has fetched the per-slot ones, so
                // there are as many origin icons as connections.
                icon.Initialize(_origin.gameObject);
                _originIcons.Add(icon);
            }

			// Suppressed for as long as the transport view is shown.
			ManagerBehaviour<ObjectIconManager>.instance.DisableIconsForTarget(_origin.gameObject, OverlayIcon.IconType.Product);
            ManagerBehaviour<ObjectIconManager>.instance.DisableIconsForTarget(_origin.gameObject, OverlayIcon.IconType.Notification);
        }

        public override void Hide()
        {
            base.Hide();
            foreach (var element in _originIcons)
            {
                RecycleElement(element);
            }
            _originIcons.Clear();

            // Unity's null check also catches an origin destroyed while shown, skipping the
            // re-enable.
            if (_origin != null && _origin.gameObject != null)
            {
				ManagerBehaviour<ObjectIconManager>.instance.EnableIconsForTarget(_origin.gameObject, OverlayIcon.IconType.Product);
                ManagerBehaviour<ObjectIconManager>.instance.EnableIconsForTarget(_origin.gameObject, OverlayIcon.IconType.Notification);
            }
        }

        public override void Update()
        {
            if (!NeedsUpdate())
            {
                return;
            }

            // create transport icons for all slots
            for (int i = 0; i < _slots.Count; i++)
            {
                var slot = _slots[i];
                // base.Show added one element per template in order, so _elements[i] belongs to
                // _slots[i].
                var icon = _elements[i];

                bool incoming = slot.isIncoming;
                bool isActive = slot.isActive;
                var originBuilding = !isActive ? null : GetBuildingGameObject(slot.origin);
                var destinationBuilding = !isActive ? null : GetBuildingGameObject(slot.destination);
                // Incoming slots put the icon on the slot's origin, outgoing ones on its
                // destination.
                var target = !incoming ? destinationBuilding : originBuilding;
                if (isActive)
                {
                    // Re-targeting happens only when the target, product or visibility changed.
                    if (icon.target != target || !icon.isVisible || icon.Icon != slot.productDefinition.svgIcon)
                    {
						icon.ToggleVisibility(false, true);

                        // unassigned icon
                        if (icon.target != null)
                        {
                            // The old registration is removed before Initialize attaches the icon
                            // to the new target.
                            ManagerBehaviour<ObjectIconManager>.instance.UnregisterIcon(icon, icon.target);
                        }

                        if (target != null)
						{
							icon.Initialize(target);
							icon.SetSlotInfo(slot.productDefinition.svgIcon, incoming, false);
                        }
                    }
                    icon.isVisible = true;
                }
                else if (icon.isVisible)
                {
                    // Inactive slots just hide their icon and keep their target.
                    icon.isVisible = false;
                }
            }

            // generate a list of unique icons that we need to update
            // many connections can have the same icon data (out/in)
            // make sure we handle each graphic icon only once
            List<ITransportVizConnection> slotIcons = ListPool<ITransportVizConnection>.Get();
            // Example: active slots (coal, out), (coal, out), (iron, in) give two entries, so the
            // origin shows coal once.
            for (int i = 0; i < _slots.Count; i++)
            {
                var slot = _slots[i];
                if (slot.isActive && !HasIcon(slotIcons, slot.productDefinition.svgIcon, slot.isIncoming))
                {
                    slotIcons.Add(slot);
                }
            }

            // update and show origin graphics icons, or disable them when not needed
            for (int i = 0; i < _originIcons.Count; i++)
            {
                // Origin icon i shows distinct entry i; there are at least as many origin icons as
                // entries, so with five connections and two entries icons 0 and 1 show and 2 to 4
                // hide.
                var slot = i >= slotIcons.Count ? null : slotIcons[i];
                var icon = _originIcons[i];
                if (slot != null)
                {
                    bool incoming = slot.isIncoming;
                    // SetSlotInfo runs only when the product or direction differs from what the
                    // icon shows.
                    if (icon.Icon != slot.productDefinition.svgIcon || icon.Incoming != incoming)
                    {
                        icon.SetSlotInfo(slot.productDefinition.svgIcon, incoming, true);
                    }

                    if (!icon.isVisible)
                    {
                        icon.isVisible = true;
                    }
                }
                else
                {
                    icon.isVisible = false;
                }
            }

            ListPool<ITransportVizConnection>.Return(slotIcons);
            base.Update();
        }

		protected override TransportIcon GetElement(ITransportVizConnection slot, bool incoming)
		{
			// Both arguments are ignored: every element is a pooled instance, activated but kept
			// hidden until Update sets it visible.
			var icon = ManagerBehaviour<PrefabPool>.instance.RequestInstance(_transportIcon.gameObject).GetComponent<TransportIcon>();
            icon.gameObject.SetActive(true);
            icon.ToggleVisibility(false, true);
            return icon;
		}

		protected override void RecycleElement(TransportIcon element)
		{
			// Hidden, unregistered from its target if it has one, then deactivated before going
			// back to the pool.
			element.isVisible = false;
			if (element.target != null)
			{
                ManagerBehaviour<ObjectIconManager>.instance.UnregisterIcon(element, element.target);
            }

            element.gameObject.SetActive(false);
            ManagerBehaviour<PrefabPool>.instance.ReturnInstance(element.gameObject);
		}

        private bool HasIcon(List<ITransportVizConnection> slots, SVGImporter.SVGAsset icon, bool incoming)
        {
            for (int i = 0; i < slots.Count; i++)
            {
                // Matches the same icon asset with the same direction.
                if (slots[i].productDefinition.svgIcon == icon && slots[i].isIncoming == incoming)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
