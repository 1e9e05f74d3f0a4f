/*
 * Top-level UI model for notifications. On first read, the categories getter builds one view model
 * per manager category. Every read then returns only the categories that have notifications. It
 * plays the notification sound when notifications are added, with a minimum gap between sounds.
 * Clicks go to the NotificationClickHandler on the same GameObject, which Awake looks up.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectAutomata
{
    public class NotificationManagerViewModel : MonoBehaviour
    {
        [FormerlySerializedAs("_notificationAddedSound")]
        public AudioEvent notificationAddedSound;

        [FormerlySerializedAs("_colors")]
        public NotificationPriorityColorPalette colors;

        private NotificationClickHandler _notificationClickHandler;

        public float timeBetweenNotificationSounds = 1.0f;
        private readonly List<NotificationCategoryViewModel> _categories = new List<NotificationCategoryViewModel>();
        private readonly List<NotificationCategoryViewModel> _visibleCategories = new List<NotificationCategoryViewModel>();
        /// <summary>
        /// Negative infinity lets the very first notification pass the spacing check.
        /// </summary>
        private float _soundPlayedTimestamp = float.NegativeInfinity;

        public IList<NotificationCategoryViewModel> categories
        {
            get
            {
                // Building on first read needs NotificationManager.instance to exist by then.
                if (_categories.Count == 0)
                {
                    foreach (var c in NotificationManager.instance.categories)
                    {
                        var vm = new NotificationCategoryViewModel(c, this);
                        _categories.Add(vm);
                    }
                }

                // The same list instance is cleared and refilled on every read, so a list fetched
                // earlier changes after the next read.
                _visibleCategories.Clear();
                foreach (var c in _categories)
                {
                    if (c.notifications.Count > 0)
                        _visibleCategories.Add(c);
                }

                return _visibleCategories;
            }
        }

        public Color GetColorForPriority(NotificationPriority priority)
        {
            return colors.GetColorForPriority(priority);
        }

        public void ToggleCategory(NotificationCategoryViewModel category)
        {
            // Only categories that have notifications are visited. Clicking the open category
            // collapses it; clicking another opens that one and collapses the rest. A hidden
            // category keeps its old flag.
            foreach (var c in categories)
                c.expanded = c == category && !c.expanded;
        }

        public void ClearCategory(NotificationCategoryViewModel category)
        {
            // Loops over a copy, because each dismissal fires the removal event, and that event
            // removes the view model from category.notifications during the loop.
            foreach (var n in new List<NotificationViewModel>(category.notifications))
                n.DismissNotification();
        }

        public void HandleNotificationClick(Notification notification)
        {
            _notificationClickHandler.HandleNotificationClick(notification);
        }


        void Awake()
        {
            _notificationClickHandler = GetComponent<NotificationClickHandler>();
            NotificationManager.instance.notificationAdded += OnNotificationAdded;
        }

        void OnNotificationAdded(NotificationCategory category, Notification notification)
        {
            if (GameOptions.alertsAudio == OnOffSetting.ON)
            {
                var now = Time.unscaledTime;
                // Example with a 1 second gap: after a sound at 10.0, a notification at 10.6 stays
                // silent and one at 11.2 plays. Silent notifications do not move the timestamp.
                var timePassed = (now - _soundPlayedTimestamp) >= timeBetweenNotificationSounds;
                
                if (timePassed)
                {
                    SoundManager.Instance.PlayOneShot(notificationAddedSound, baseVolume: GameOptions.soundEffectsValue);
                    _soundPlayedTimestamp = now;
                }
            }
        }

        private void OnDestroy()
        {
            if (NotificationManager.instance)
                NotificationManager.instance.notificationAdded -= OnNotificationAdded;
        }
    }
}
