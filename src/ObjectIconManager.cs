/*
 * Keeps overlay icons grouped per target object in IconContainers, parents them under one content
 * transform, and controls whether product and vehicle-queue icons show. A saved bit mask records
 * which of those two kinds are visible. SetIconVisibility or the toggle button changes the mask,
 * and each change pushes it to all registered icons. The canvas is enabled only in locked or
 * top-down camera modes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    [SavegameManagerObject]
    public class ObjectIconManager : ManagerBehaviour<ObjectIconManager>
    {
        /// <summary>
        /// Bits of the saved visibility mask. ALL is a separate bit that MapIconType never returns
        /// and the button cycle never reaches.
        /// </summary>
        [Flags, Serializable]
        private enum IconType
        {
            NONE = 0,
            PRODUCTION = 1 << 0,
            VEHICLE_QUEUE = 1 << 1,
            ALL = 1 << 2,
        }


        [GameDataObjectProperty(typeof(AudioEvent))]
        public AudioEvent toggleOffProductAudioClip;
        [GameDataObjectProperty(typeof(AudioEvent))]
        public AudioEvent toggleOnProductAudioClip;
        [SavegameSerialized]
        private IconType currentIconVisibility;

        [GameDataObjectProperty(typeof(InputButton))]
        public InputButton toggleProductIconsButton;
        [SerializeField] private int iconSpacing;
        [SerializeField] private RectTransform content;
        private Canvas canvas;

        /// <summary>
        /// One container per target object, created on first use in RegisterIcon.
        /// </summary>
        private Dictionary<GameObject, IconContainer> containers = new Dictionary<GameObject, IconContainer>();
        HashSet<OverlayIcon> _ignoreIcons = new HashSet<OverlayIcon>();

        new private void Awake()
        {
            if (!content) content = GetComponent<RectTransform>();
            canvas = GetComponent<Canvas>();
        }

        /// <summary>
        /// Product and vehicle-queue icons start with the visibility given by the current mask;
        /// icons of any other type start hidden.
        /// </summary>
        public void RegisterIcon(OverlayIcon icon, GameObject target)
        {
            IconContainer container = null;
            if (!containers.TryGetValue(target, out container))
            {
                container = new IconContainer(iconSpacing);
                containers.Add(target, container);
            }
            icon.transform.SetParent(content, false);
            container.AddIcon(icon);
            switch (icon.iconType)
            {
                case OverlayIcon.IconType.Product:
                case OverlayIcon.IconType.VehicleQueue:
                    icon.ToggleVisibility(IsIconVisible(icon.iconType), true);
                    break;
                default:
                    icon.ToggleVisibility(false, true);
                    break;
            }
        }

        /// <summary>
        /// A target without a container only logs a warning and returns.
        /// </summary>
        public void UnregisterIcon(OverlayIcon icon, GameObject target)
        {
            IconContainer container = null;
            if (!containers.TryGetValue(target, out container))
            {
                Debug.LogWarning("Unregistering Icon for missing target");
                return;
            }
            container.RemoveIcon(icon);
        }

        /// <summary>
        /// Only icons whose type equals the given type change, and an unknown target is silently
        /// ignored. DisableIconsForTarget does the same with false.
        /// </summary>
        public void EnableIconsForTarget(GameObject target, OverlayIcon.IconType type)
        {
            IconContainer container = null;
            if (containers.TryGetValue(target, out container))
            {
                foreach (OverlayIcon icon in container.overlayIcons)
                {
                    if (icon.iconType == type) icon.Enabled = true;
                }
            }
        }

        public void DisableIconsForTarget(GameObject target, OverlayIcon.IconType type)
        {
            IconContainer container = null;
            if (containers.TryGetValue(target, out container))
            {
                foreach (OverlayIcon icon in container.overlayIcons)
                {
                    if (icon.iconType == type) icon.Enabled = false;
                }
            }
        }

        public void RemoveContainer(IconContainer container)
        {
            Utils.RemoveByValue(containers, container);
        }

        /// <summary>
        /// Sets or clears the mapped bit. A type mapped to NONE gives an empty mask and leaves the
        /// state unchanged, but the icons are still refreshed.
        /// </summary>
        public void SetIconVisibility(OverlayIcon.IconType iconType, bool enable)
        {
            IconType iconVisibility = MapIconType(iconType);

            currentIconVisibility = enable ? currentIconVisibility | iconVisibility : currentIconVisibility & ~iconVisibility;
            UpdateIcons();
        }

        /// <summary>
        /// True when the mapped bit is set, so a type mapped to NONE never counts as visible.
        /// </summary>
        public bool IsIconVisible(OverlayIcon.IconType iconType)
        {
            return (currentIconVisibility & MapIconType(iconType)) > 0;
        }

        private void Update()
        {
            // Outside locked and top-down camera modes, the whole canvas is hidden and the toggle
            // button is ignored.
            bool isCameraRelevant = ManagerBehaviour<CameraManager>.instance.activeMode.type == CameraModeType.LOCKED || ManagerBehaviour<CameraManager>.instance.activeMode.type == CameraModeType.TOPDOWN;
            if (canvas.enabled != isCameraRelevant)
                canvas.enabled = isCameraRelevant;

            if (canvas.enabled && InputManager.GetButtonDown(toggleProductIconsButton))
            {
                // The button advances the mask as a number and wraps it modulo 4: NONE 0,
                // PRODUCTION 1, VEHICLE_QUEUE 2, both 3, then back to 0. For example, 3 + 1 = 4
                // and 4 % 4 = 0.
                currentIconVisibility = (IconType)((int)currentIconVisibility + 1);
                currentIconVisibility = (IconType)((int)currentIconVisibility % 4);
                // The off sound plays on reaching NONE and the on sound for any other state; a
                // missing clip just skips playback.
                AudioEvent selectedAudioClip = (currentIconVisibility == IconType.NONE) ? toggleOffProductAudioClip : toggleOnProductAudioClip;
                if (selectedAudioClip)
                {
                    SoundManager.Instance.PlayOneShot(selectedAudioClip, default(Vector3?), GameOptions.soundUiVolume, 0);
                }
                UpdateIcons();
            }
        }

        /// <summary>
        /// Only product and vehicle-queue icons are touched; other icons keep whatever visibility
        /// they had.
        /// </summary>
        private void UpdateIcons()
        {
            foreach (IconContainer container in containers.Values)
            {
                foreach (OverlayIcon icon in container.overlayIcons)
                {
                    switch (icon.iconType)
                    {
                        case OverlayIcon.IconType.Product:
                        case OverlayIcon.IconType.VehicleQueue:
                            icon.isVisible = IsIconVisible(icon.iconType);
                            break;
                    }
                }
            }
        }

        private ObjectIconManager.IconType MapIconType(OverlayIcon.IconType iconType)
        {
            switch (iconType)
            {
                case OverlayIcon.IconType.Product:
                    return IconType.PRODUCTION;
                case OverlayIcon.IconType.VehicleQueue:
                    return IconType.VEHICLE_QUEUE;
                default:
                    return IconType.NONE;
            }
        }
    }
}
