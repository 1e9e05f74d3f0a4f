using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    /// <summary>
    /// Base of the modes that take the player's input on the map (building, paths, terraforming).
    /// A mode runs while it is enabled: StartMode stops the others and enables it, StopMode or a
    /// right click disables it. Each frame it runs UpdateInput and then _Update, skipped while the
    /// pointer is over the UI unless ignorePointerOverUI.
    /// </summary>
    public abstract class EditMode : MonoBehaviour, IWorldReadyListener
    {
        /// <summary>
        /// Every mode from its Awake to its OnDestroy, running or not.
        /// </summary>
        public static readonly List<EditMode> editModes = new List<EditMode>();

        public event Action<EditMode> modeEnabled;
        public event Action<EditMode> modeDisabled;

        /// <summary>
        /// Shown while the mode runs, when set before OnEnable.
        /// </summary>
        protected Texture2D customCursor;

        protected virtual bool ignorePointerOverUI
        {
            get { return false; }
        }

        public static bool IsAnyEditModeCurrentlyActive(EditMode except = null)
        {
            foreach (EditMode editMode in editModes)
                if (editMode != except && editMode.enabled)
                    return true;
            return false;
        }

        public static void StopEditModes(EditMode except = null)
        {
            foreach (EditMode editMode in editModes.ToArray())
                if (editMode != except && editMode.enabled)
                    editMode.StopMode();
        }

        /// <summary>
        /// A mode starts stopped.
        /// </summary>
        protected virtual void Awake()
        {
            editModes.Add(this);
            enabled = false;
        }

        public virtual void OnDestroy()
        {
            editModes.Remove(this);
        }

        public virtual void OnWorldBecameReady(bool isLoadedFromSavegame)
        {
        }

        public virtual void StartMode()
        {
            StopEditModes(this);
            enabled = true;
            ManagerBehaviour<EventDispatcher>.instance?.DispatchEvent(new EditModeStartEvent(this));
        }

        public virtual void StopMode()
        {
            enabled = false;
        }

        public void StopModeIfRunning()
        {
            if (enabled)
                StopMode();
        }

        public virtual void OnEnable()
        {
            if (customCursor)
                UnityCursor.SetCursor(customCursor, Vector2.zero, CursorMode.Auto);
            modeEnabled?.Invoke(this);
        }

        public virtual void OnDisable()
        {
            if (customCursor)
                UnityCursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
            modeDisabled?.Invoke(this);
        }

        public virtual void Update()
        {
            if (Input.GetMouseButtonDown(1))
            {
                StopMode();
                return;
            }

            if (!ignorePointerOverUI && Utils.IsPointerOverUI())
                return;

            UpdateInput();
            _Update();
        }

        protected abstract void UpdateInput();

        protected virtual void _Update()
        {
        }

        /// <summary>
        /// The action the mode would perform now, or null.
        /// </summary>
        protected virtual object GetGameAction()
        {
            return null;
        }

        protected void UpdateTooltip(string message)
        {
            SimpleTooltip.OpenTooltip(message, RectTransformMouseTrack.instance.transform, Vector3.zero);
        }
    }

    public struct EditModeStartEvent
    {
        public readonly EditMode editMode;

        public EditModeStartEvent(EditMode editMode)
        {
            this.editMode = editMode;
        }
    }
}
