/*
 * AlertIcon moves itself on Awake under a canvas object found by name, caching that canvas in a
 * static field shared by all instances and subclasses, and exposes its GameObject's active flag as
 * visibility. BuildingRequirementAlertIcon, an OverlayIcon, tints its background from a priority
 * palette and shows the notification specification's icon.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectAutomata
{
    public class AlertIcon : MonoBehaviour
    {
        private const string CONTAINER_NAME = "NotificationCanvas";
        protected static RectTransform _container;

        public bool isVisible
        {
            get
            {
                return gameObject.activeSelf;
            }
            set
            {
                gameObject.SetActive(value);
            }
        }

        protected virtual void Awake()
        {
            if (_container == null)
            {
                // GameObject.Find only sees active objects; if none has this name, reading
                // transform throws.
                _container = GameObject.Find(CONTAINER_NAME).transform as RectTransform;
            }
            transform.SetParent(_container, false);
        }
    }

    public class BuildingRequirementAlertIcon : OverlayIcon
    {
        [SerializeField]
        private NotificationPriorityColorPalette _colors;

        public void SetNotification(Notification notification)
        {
            _iconBackground.color = _colors.GetColorForNotification(notification);
            _icon.vectorGraphics = notification.specification.icon;
        }
    }
}
