/*
 * Pairs a category specification with the notifications currently raised under it, which the
 * notification manager adds and removes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    public class NotificationCategory
    {
        public NotificationCategorySpecification specification;
        public readonly IList<Notification> notifications = new List<Notification>();
    }
}
