/*
 * Runs demolition with the mouse. UpdateInput asks the demolish manager for the local player's
 * targets on the hovered tile, and SetHovered moves the highlights to match. On a left click,
 * _Update either demolishes the hovered targets at once or, when any of them needs confirmation,
 * copies them into the pending list and opens the popup. OnPopupClosed demolishes the pending
 * targets if confirmed and clears them either way. Disabling the mode drops both the highlights
 * and the pending targets.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ProjectAutomata
{
    /// <summary>
    /// Highlights what the local player can demolish on the hovered tile and demolishes it on a
    /// left click, after the confirmation popup when one of the targets asks for it.
    /// </summary>
    public class DemolishBuildMode : EditMode
    {
        private static DemolishBuildMode _instance;

        public static DemolishBuildMode instance
        {
            get
            {
                if (_instance == null)
                    _instance = FindObjectOfType<DemolishBuildMode>();
                return _instance;
            }
        }

        public Material demolishMaterial;
        public Material overdrawDemolishMaterial;
        public ConfirmationPopup confirmationPopup;

        /// <summary>
        /// _hovered holds the highlighted targets; _pending holds those awaiting the popup's
        /// answer.
        /// </summary>
        private List<IDemolishable> _hovered = new List<IDemolishable>();
        private List<IDemolishable> _pending = new List<IDemolishable>();

        protected override void Awake()
        {
            base.Awake();
            // Subscribed in Awake and removed in OnDestroy, so the handler stays attached while
            // the mode is disabled.
            if (confirmationPopup)
                confirmationPopup.popupClosed += OnPopupClosed;
        }

        public override void OnDestroy()
        {
            if (confirmationPopup)
                confirmationPopup.popupClosed -= OnPopupClosed;
            base.OnDestroy();
        }

        public override void OnDisable()
        {
            base.OnDisable();
            // An empty list turns every current highlight off.
            SetHovered(new List<IDemolishable>());
            _pending.Clear();
        }

        protected override void UpdateInput()
        {
            var hovered = new List<IDemolishable>();
            // Nothing new is picked while a confirmation is pending.
            if (_pending.Count == 0 && Tile.IsValid(MousePos.tileIndex))
                ManagerBehaviour<DemolishManager>.instance.GetDemolishables(Player.localPlayer, MousePos.tileIndex, hovered);
            SetHovered(hovered);
        }

        protected override void _Update()
        {
            foreach (IDemolishable demolishable in _hovered)
                demolishable.demolishableRenderer?.UpdateHighlightRenderer();

            // A click does nothing when there are no targets or when the manager disallows
            // demolition.
            if (_hovered.Count == 0 || !Input.GetMouseButtonDown(0) || !ManagerBehaviour<DemolishManager>.instance.AllowDemolish())
                return;

            if (confirmationPopup && _hovered.Any(d => d.requiresPopup))
            {
                _pending.AddRange(_hovered);
                // The popup is placed at the first target.
                confirmationPopup.targetPosition = _hovered[0].transform.position;
                // The refunds are summed and then truncated to int: 10.6 and 5.7 give 16.
                confirmationPopup.refundedAmount = (int) _hovered.Sum(d => d.refundAmount);
                confirmationPopup.visible = true;
                return;
            }

            // _hovered is swapped for a fresh list first, so the next SetHovered finds no previous
            // targets and calls no OnDisableHighlight on the demolished ones.
            List<IDemolishable> demolished = _hovered;
            _hovered = new List<IDemolishable>();
            Demolish.All(demolished, Player.localPlayer);
        }

        private void OnPopupClosed(bool confirmed)
        {
            if (confirmed && _pending.Count > 0)
            {
                // Highlights go off first. A copy of _pending is passed, so the Clear below leaves
                // the list Demolish.All received untouched.
                SetHovered(new List<IDemolishable>());
                Demolish.All(new List<IDemolishable>(_pending), Player.localPlayer);
            }

            _pending.Clear();
        }

        /// <summary>
        /// Switches the highlight off for targets no longer hovered and on for new ones.
        /// </summary>
        private void SetHovered(List<IDemolishable> hovered)
        {
            foreach (IDemolishable demolishable in _hovered)
                if (!hovered.Contains(demolishable))
                    demolishable.demolishableRenderer?.OnDisableHighlight();

            foreach (IDemolishable demolishable in hovered)
                if (!_hovered.Contains(demolishable))
                    demolishable.demolishableRenderer?.OnEnableHighlight();

            _hovered = hovered;
        }
    }
}
