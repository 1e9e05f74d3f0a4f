/*
 * Builds its view models from the manager's add and remove events, skipping events for other
 * categories. It keeps a list in arrival order for the UI and a map from each notification to its
 * view model, so a removal finds the right entry. The constructor subscribes to the global
 * NotificationManager, so that manager has to exist first.
 */
using System.Collections.Generic;

namespace ProjectAutomata
{
    /// <summary>
    /// Mirrors one notification category for the UI, keeping a view model for every notification
    /// of the category.
    /// </summary>
    public class NotificationCategoryViewModel
    {
        private readonly NotificationManagerViewModel _notificationManagerViewModel;

        /// <summary>
        /// Entries are in the order the notifications were added, and the UI reads them through
        /// notifications.
        /// </summary>
        private readonly IList<NotificationViewModel> _notifications =
            new List<NotificationViewModel>();

        /// <summary>
        /// Lets a removal find the view model built for a given notification without scanning the
        /// list.
        /// </summary>
        private readonly IDictionary<Notification, NotificationViewModel> _viewModelMap
            = new Dictionary<Notification, NotificationViewModel>();

        public NotificationCategoryViewModel(NotificationCategory category,
            NotificationManagerViewModel notificationManagerViewModel)
        {
            this.category = category;
            _notificationManagerViewModel = notificationManagerViewModel;

            // Notifications already present when this view model is built are mirrored first.
            foreach (var notification in category.notifications)
                OnNotificationAdded(category, notification);

            // Subscribing only after the existing notifications are mirrored means none of them is
            // mirrored twice.
            NotificationManager.instance.notificationAdded += OnNotificationAdded;
            NotificationManager.instance.notificationRemoved += OnNotificationRemoved;
        }

        public NotificationCategory category { get; set; }
        public string categoryName => category.specification.categoryName;
        public IList<NotificationViewModel> notifications => _notifications;
        public int count => notifications.Count;
        public bool expanded { get; set; }
        public bool hasNotification => count > 0;
        public bool displayCollapsed => !expanded;
        public bool displayExpanded => expanded;
        /// <summary>
        /// True only when the category is expanded and holds at least one notification.
        /// </summary>
        public bool displayExpandedAndNoNotifications => hasNotification && expanded;

        private void OnNotificationAdded(NotificationCategory category, Notification notification)
        {
            // Every category view model receives every manager event, so this check drops events
            // meant for other categories.
            if (this.category != category)
                return;

            var viewModel = new NotificationViewModel(notification, _notificationManagerViewModel);
            _notifications.Add(viewModel);
            // Assigning through the indexer replaces any earlier entry for the same notification
            // instead of throwing.
            _viewModelMap[notification] = viewModel;
        }

        private void OnNotificationRemoved(NotificationCategory category, Notification notification)
        {
            if (this.category != category)
                return;

            // Every notification of the category is in the map, those present at construction
            // too.
            _notifications.Remove(_viewModelMap[notification]);
            _viewModelMap.Remove(notification);
        }
    }
}
