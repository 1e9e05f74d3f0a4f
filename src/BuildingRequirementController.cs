/*
 * Collects a building's requirement components and checks them on a random interval once the world
 * is ready, turning the results into the RequirementsMet flag, notifications and an alert icon.
 * Requirements register through AddRequirement and RemoveRequirement. CustomUpdate ticks, resolves
 * the module owner's controller and then calls Check, which refreshes the icon and re-evaluates
 * every requirement. A failing requirement that deactivates buildings clears RequirementsMet at
 * once, but its notification appears only after REQUIREMENT_FAIL_COUNT failures in a row.
 * Notifications and the icon are handled only for the local player's buildings.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectAutomata
{
    [SavegameEntityComponent]
    public class BuildingRequirementController : MonoBehaviour, ICustomUpdateble,
        IBuildingBuiltCallbackReceiver, ILateWorldReadyListener
    {
        private const int REQUIREMENT_FAIL_COUNT = 5;
        
        private readonly List<BuildingRequirementBase> _requirements = new List<BuildingRequirementBase>();
        /// <summary>
        /// Notifications this controller has currently sent to NotificationManager; used to add
        /// only new ones and to withdraw those no longer raised.
        /// </summary>
        private readonly HashSet<Notification> _displayedNotifications = new HashSet<Notification>();

        private BuildingRequirementAlertIcon _alertIcon;
        private Module _module;
        /// <summary>
        /// Controller of the building this one is a module of, if any; its notificationsEnabled
        /// also gates this one's.
        /// </summary>
        private BuildingRequirementController _ownerRequirementController;

        [FormerlySerializedAs("_alertIconPrefab")]
        public BuildingRequirementAlertIcon alertIconPrefab;
        public RandomAwait checkInterval = new RandomAwait {intervalMin = 3f, intervalMax = 5f};

        [SavegameSerialized] private bool _notificationsEnabledLocally = true;

        private Building _building;

        private bool _worldReady;

        public IEnumerable<Notification> notifications => _displayedNotifications;

        public int notificationCount => _displayedNotifications.Count;

        public bool allRequirementsMet
        {
            get
            {
                foreach (BuildingRequirementBase r in _requirements)
                {
                    if (!r.IsRequirementMet()) return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Notifications show only if they are enabled locally, the user has the building enabled,
        /// and, for a module, the owning building's controller allows them, following owners up the
        /// chain; the setter changes only the local part.
        /// </summary>
        public bool notificationsEnabled
        {
            get
            {
                var result = _notificationsEnabledLocally;
                result &= _building.IsStateFlagSet(BuildingStateFlags.UserEnabled);
                if (_ownerRequirementController)
                {
                    result &= _ownerRequirementController.notificationsEnabled;
                }
                return result;
            }
            set { _notificationsEnabledLocally = value; }
        }

        /// <summary>
        /// Counts consecutive failed checks per requirement; reset to 0 whenever the requirement is
        /// met.
        /// </summary>
        private Dictionary<BuildingRequirementBase, int> requirementNotMetCounter = new Dictionary<BuildingRequirementBase, int>();

        public void AddRequirement(BuildingRequirementBase req)
        {
            _requirements.Add(req);
        }

        public void RemoveRequirement(BuildingRequirementBase req)
        {
            _requirements.Remove(req);
        }

        private void Awake()
        {
            InitializeAlertIcon();
            _notificationsEnabledLocally = true;
            _module = GetComponent<Module>();
            _building = GetComponent<Building>();
        }

        private void OnEnable()
        {
            CustomUpdateManager.instance.Register(this);
        }

        private void OnDestroy()
        {
            if (NotificationManager.instance)
            {
                foreach (Notification notification in _displayedNotifications)
                {
                    NotificationManager.instance.RemoveNotification(notification);
                }
            }

            // The icon is instantiated as a separate object in Awake, so it is destroyed together
            // with this component.
            if (_alertIcon)
            {
                Destroy(_alertIcon.gameObject);
                _alertIcon = null;
            }
        }

        public void CustomUpdate()
        {
            // No checks happen until OnBuilt or OnLateWorldBecameReady has set _worldReady.
            if (!_worldReady) return;
            if (!checkInterval.Tick(Time.unscaledDeltaTime)) return;

            // Look up the module owner's controller on each tick until one is found; after that it
            // is reused.
            if (!_ownerRequirementController && _module)
            {
                var moduleOwner = _module.moduleOwner;
                if (moduleOwner)
                {
                    _ownerRequirementController = moduleOwner.GetComponent<BuildingRequirementController>();
                }
            }
            
            Check();
        }

        private void InitializeAlertIcon()
        {
            _alertIcon = Instantiate(alertIconPrefab);
            _alertIcon.Initialize(gameObject);
            _alertIcon.ToggleVisibility(false, true);
        }

        public void Check()
        {
            // The icon is refreshed before CheckRequirements, so it shows the notifications
            // displayed after the previous check.
            if (_building.buildingOwner == Player.localPlayer)
            {
                UpdateAlertIcon();
            }

            CheckRequirements();
        }

        private void CheckRequirements()
        {
            var notMetRequirements = ListPool<BuildingRequirementBase>.Get();

            foreach (var req in _requirements)
            {
                if (!req.IsRequirementMet())
                {
                    // Example with REQUIREMENT_FAIL_COUNT of 5: four failing checks raise the
                    // count to 4 and a fifth raises it to 5, while a single met check in between
                    // resets it to 0.
                    requirementNotMetCounter.SetSafe(req, requirementNotMetCounter.GetSafe(req, 0) + 1);
                    notMetRequirements.Add(req);
                }
                else
                {
                    requirementNotMetCounter.SetSafe(req, 0);
                }
            }

            var setStateActive = false;
            foreach (var req in notMetRequirements)
            {
                if (!req.causesBuildingDeactivation) continue;
                setStateActive = true;
                break;
            }
            // Any failing requirement with causesBuildingDeactivation clears RequirementsMet
            // immediately, without waiting for the fail count.
            _building.SetStateFlag(BuildingStateFlags.RequirementsMet, !setStateActive);


            // remove not met requirements which should not display a notification
            // because they have not yet failed REQUIREMENT_FAIL_COUNT times in a row
            for (var i = notMetRequirements.Count - 1; i >= 0; i--)
            {
                var req = notMetRequirements[i];
                
                if (requirementNotMetCounter.GetSafe(req, 0) < REQUIREMENT_FAIL_COUNT)
                {
                    notMetRequirements.RemoveAt(i);
                }
            }

            // While a tutorial is active, or for buildings of other players, the displayed
            // notifications are left as they are.
            if (!TutorialManager.instance.isTutorialActive && _building.buildingOwner == Player.localPlayer)
            {
                UpdateNotifications(notMetRequirements);
            }

            ListPool<BuildingRequirementBase>.Return(notMetRequirements);
        }

        private void UpdateNotifications(List<BuildingRequirementBase> notMetRequirements)
        {
            // If notifications are disabled this set stays empty, so the removal pass below takes
            // down everything that is displayed.
            var notMetNotifications = HashSetPool<Notification>.Get();
            if (notificationsEnabled)
            {
                foreach (var r in notMetRequirements)
                {
                    r.GetNotifications(notMetNotifications);
                }
                
                // Suppressed notifications are collected first and removed afterwards, because a
                // HashSet cannot be changed while it is being enumerated.
                var suppressedNotifications = ListPool<Notification>.Get();
                foreach (var notification in notMetNotifications)
                {
                    if (NotificationManager.instance.IsNotificationSuppressed(notification.specification))
                    {
                        suppressedNotifications.Add(notification);
                    }
                }

                // remove notifications from the notMetNotifications if they are currently suppressed
                foreach (var notification in suppressedNotifications)
                {
                    notMetNotifications.Remove(notification);
                }
                
                ListPool<Notification>.Return(suppressedNotifications);

                foreach (var notification in notMetNotifications)
                {
                    // Requirements derived from BuildingRequirement hand out the same Notification
                    // object on each call, so a requirement that is still failing is already in
                    // the displayed set and is not sent again.
                    if (!_displayedNotifications.Contains(notification))
                    {
                        NotificationManager.instance.AddNotification(notification);
                        _displayedNotifications.Add(notification);
                    }
                }
            }
            
            // Displayed notifications that are no longer raised, are suppressed, or are blocked by
            // disabled notifications are collected here and then withdrawn from
            // NotificationManager.
            var toRemove = ListPool<Notification>.Get();
            foreach (var notification in _displayedNotifications)
            {
                if (!notMetNotifications.Contains(notification))
                {
                    toRemove.Add(notification);
                }
            }
            
            HashSetPool<Notification>.Return(notMetNotifications);

            foreach (var notification in toRemove)
            {
                NotificationManager.instance.RemoveNotification(notification);
                _displayedNotifications.Remove(notification);
            }
            
            ListPool<Notification>.Return(toRemove);
        }

        private void UpdateAlertIcon()
        {
            if (!notificationsEnabled || _displayedNotifications.Count == 0)
            {
                _alertIcon.isVisible = false;
                return;
            }

            // Only the first displayed notification goes on the icon; HashSet enumeration order
            // decides which one that is.
            Notification single = null;
            foreach (var notification in _displayedNotifications)
            {
                single = notification;
                break;
            }

            _alertIcon.SetNotification(single);
            _alertIcon.isVisible = true;
        }

        public void OnBuilt(Building building)
        {
            _worldReady = true;
        }

        public void OnLateWorldBecameReady(bool isLoadedFromSavegame)
        {
            _worldReady = true;
        }
    }
}
