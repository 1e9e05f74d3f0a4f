using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectAutomata
{
    /// <summary>
    /// All buildings which should participate in the building activation / notification pipeline
    /// should derive from this instead of BuildingRequirementBase
    /// </summary>
	[RequireComponent(typeof(BuildingRequirementController))]
    public abstract class BuildingRequirement : BuildingRequirementBase
    {
        [FormerlySerializedAs("Notification")]
        [GameDataObjectProperty(typeof(NotificationSpecification))]
        public NotificationSpecification notification;

        /// <summary>
        /// Built once in Awake and reused on every check, so the controller's
        /// displayed-notification set can recognise it as the same entry across checks.
        /// </summary>
        private Notification _notification;

        public override void GetNotifications(System.Collections.Generic.ICollection<Notification> notifications)
        {
            // Stays null when no specification is assigned, so the requirement can still fail and
            // deactivate the building without ever producing a notification.
            if (_notification != null)
            {
                notifications.Add(_notification);
            }
        }

        protected virtual void Awake()
        {
            // Without a specification no notification object is created and GetNotifications adds
            // nothing.
            if (!notification) return;
            _notification = new Notification {specification = notification, target = building};
        }
    }
}
