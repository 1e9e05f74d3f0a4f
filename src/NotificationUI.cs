/*
 * Holds notification list state for a UI: entries that each wrap one Notification, and one filter
 * entry per NotificationSpecification asset carrying a count and a selection flag. Awake creates
 * both lists. GetEntry finds or adds the wrapper for a notification, and SelectEntry records the
 * chosen filter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectAutomata
{
    public class NotificationUI : ManagerBehaviour<NotificationUI>
    {
        [Serializable]
        public class NotificationUIEntry
        {
            public Notification instance;
            private Building typeBuilding;
            public string type
            {
                get
                {
                    return default(string);
                }
            }
            public string message
            {
                get { return instance.message; }
            }
        }

        /// <summary>
        /// There is one filter entry per specification. hasEntries is true only when count is
        /// positive, and Awake starts every count at zero.
        /// </summary>
        public class NotificationUIFilterEntry
        {
            public NotificationSpecification specification;
            public int count;
            public bool hasEntries { get { return count > 0; } }
            public bool isSelected;
        }

        public List<NotificationUIEntry> notifications;

        public List<NotificationUIFilterEntry> filterEntries;

        public NotificationUIFilterEntry selectedFilterEntry;

        private string _lastFilterType;
        public string filterType
        {
            get
            {
                return default(string);
            }
        }


        /// <summary>
        /// Only stores the reference; the isSelected flags of the filter entries are not changed
        /// here.
        /// </summary>
        public void SelectEntry(NotificationUIFilterEntry select)
        {
            selectedFilterEntry = select;
        }

        new public void Awake()
        {
            notifications = new List<NotificationUIEntry>();
            filterEntries = GameData.instance.GetAssets<NotificationSpecification>().Select(nt =>
            {
                NotificationUIFilterEntry filterEntry = new NotificationUIFilterEntry();
                filterEntry.specification = nt;
                filterEntry.count = 0;
                return filterEntry;
            }).ToList();

            _lastFilterType = filterType;
        }

        public void Update()
        {
        }

        public void OpenFromCategory(string name)
        {
        }

        /// <summary>
        /// Linear search comparing with ==. When no entry wraps the notification, a new one is
        /// appended and returned, so repeated calls with the same notification yield one entry.
        /// </summary>
        private NotificationUIEntry GetEntry(Notification instance)
        {
            foreach (NotificationUIEntry entry in notifications)
            {
                if (entry.instance == instance)
                {
                    return entry;
                }
            }
            NotificationUIEntry newEntry = new NotificationUIEntry();
            newEntry.instance = instance;
            notifications.Add(newEntry);
            return newEntry;
        }
    }
}
