/*
 * Keeps the notifications currently raised, grouped by category, and announces each addition and
 * removal to listeners. Awake builds one category per configured category specification, fills the
 * two suppression sets and reads the two alert options. Additions are refused while the tutorial
 * is active, and for storage-full or missing-input specifications while the matching alert option
 * is off. A notification that has a context is also indexed by that context, so callers can look
 * it up again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ProjectAutomata.Events;
using UnityEngine;

namespace ProjectAutomata
{
  public class NotificationManager : ManagerBehaviour<NotificationManager>
  {
    /// <summary>
    /// These copies of the alert options are read in Awake and read again whenever game options are
    /// applied.
    /// </summary>
    private bool _storageFullAlertsCache;
    private bool _missingInputAlertsCache;

    public event Action<NotificationCategory, Notification> notificationAdded;
    public event Action<NotificationCategory, Notification> notificationRemoved;

    [SerializeField]
    private NotificationCategorySpecification[] _categorySpecifications;

    [SerializeField, GameDataObjectProperty(typeof(NotificationSpecification))]
    private NotificationSpecification[] storageFullSpecifications;

    [SerializeField, GameDataObjectProperty(typeof(NotificationSpecification))]
    private NotificationSpecification[] missingInputSpecifications;

    private readonly IDictionary<NotificationCategorySpecification, NotificationCategory> _categoriesBySpecification =
      new Dictionary<NotificationCategorySpecification, NotificationCategory>();

    /// <summary>
    /// Holds one notification per context. A later notification with an equal context replaces the
    /// earlier one here, while both stay in their category lists.
    /// </summary>
    private readonly IDictionary<object, Notification> _notificationsByContext = new Dictionary<object, Notification>();

    public readonly List<NotificationCategory> categories = new List<NotificationCategory>();


    private ICollection<NotificationSpecification> _storageFullSpecificationsInternal =
      new HashSet<NotificationSpecification>();

    private ICollection<NotificationSpecification> _missingInputSpecificationsInternal =
      new HashSet<NotificationSpecification>();


    public Notification AddNotification(NotificationSpecification specification, Building target = null,
      object context = null)
    {
      var notification = new Notification(specification, target, context);
      // The new notification is returned even if the add is refused, so the caller may get an
      // object that is in no category.
      AddNotification(notification);

      return notification;
    }

    public bool AddNotification(Notification notification)
    {
      if (TutorialManager.instance.isTutorialActive)
        return false;

      if (IsNotificationSuppressed(notification.specification))
        return false;

      // The dictionary indexer throws if the specification's category was not one of the
      // configured category specifications.
      var category = _categoriesBySpecification[notification.specification.category];
      category.notifications.Add(notification);

      if (notification.context != null)
        _notificationsByContext[notification.context] = notification;

      notificationAdded?.Invoke(category, notification);
      EventDispatcher.instance.DispatchEvent(new NotificationAddedEvent(notification));
      return true;
    }

    public void RemoveNotification(Notification notification)
    {
      var category = _categoriesBySpecification[notification.specification.category];
      // A notification that is not in its category is ignored, so dismissing it twice raises the
      // removal event only once.
      if (!category.notifications.Remove(notification))
        return;

      if (notification.context != null)
        _notificationsByContext.Remove(notification.context);

      notificationRemoved?.Invoke(category, notification);
    }

    public bool IsNotificationSuppressed(NotificationSpecification notificationSpecification)
    {
      // && binds tighter than ||. The result is true when storage-full alerts are off and the
      // specification is in the storage-full set, or when missing-input alerts are off and it is
      // in the missing-input set.
      return !_storageFullAlertsCache && _storageFullSpecificationsInternal.Contains(notificationSpecification) ||
             !_missingInputAlertsCache && _missingInputSpecificationsInternal.Contains(notificationSpecification);
    }

    public Notification GetNotificationForContext(object context)
    {
      if (context == null)
        return null;

      return _notificationsByContext.TryGetValue(context, out var notification) ? notification : null;
    }

    void Awake()
    {
      _storageFullAlertsCache = GameOptions.storageFullAlerts;
      _missingInputAlertsCache = GameOptions.missingInputAlerts;
      // Unsubscribed again in OnDestroy.
      GameOptions.GameOptionsApplied += GameOptionsApplied;

      foreach (var categorySpecification in _categorySpecifications)
      {
        var category = new NotificationCategory
        {
          specification = categorySpecification,
        };
        _categoriesBySpecification[categorySpecification] = category;
        categories.Add(category);
      }

      foreach (var s in storageFullSpecifications)
        _storageFullSpecificationsInternal.Add(s);

      foreach (var s in missingInputSpecifications)
        _missingInputSpecificationsInternal.Add(s);
    }

    private void GameOptionsApplied()
    {
      _storageFullAlertsCache = GameOptions.storageFullAlerts;
      _missingInputAlertsCache = GameOptions.missingInputAlerts;
    }

    public override void OnDestroy()
    {
      GameOptions.GameOptionsApplied -= GameOptionsApplied;
    }
  }
}
