/*
 * Wraps one notification for display. Its color is fixed at construction from the priority, its
 * icon is the notification's own icon if set and otherwise the specification's, and its
 * description is built on first read and cached. Dismissing removes the notification through the
 * manager, and clicks go to the owning manager view model.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public class NotificationViewModel
    {
        private NotificationManagerViewModel _notificationManagerViewModel;
        private string _description = null;

        public NotificationViewModel(Notification notification,
            NotificationManagerViewModel notificationManagerViewModel)
        {
            this.notification = notification;
            _notificationManagerViewModel = notificationManagerViewModel;

            color = _notificationManagerViewModel.GetColorForPriority(notification.specification.priority);
        }

        public Notification notification { get; private set; }
        public Color color { get; private set; }
        public SVGImporter.SVGAsset icon => notification.icon ?? notification.specification.icon;
        public string title => notification.message;
        public string description
        {
            get
            {
                // An empty result is never cached, so an empty description is rebuilt on every
                // read.
                if (string.IsNullOrEmpty(_description))
                    _description = notification.GetDescription();
                return _description;
            }
        }

        public void DismissNotification()
        {
            NotificationManager.instance.RemoveNotification(notification);
        }

        public void HandleClick()
        {
            _notificationManagerViewModel.HandleNotificationClick(notification);
        }
    }
}
