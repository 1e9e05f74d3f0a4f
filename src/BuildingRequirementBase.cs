/*
 * Base for components that report to a BuildingRequirementController whether a building
 * requirement holds and which notifications it raises. Each one adds itself to the controller on
 * enable and removes itself on disable, so only enabled requirements are checked.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.EventSystems;

namespace ProjectAutomata
{
    /// <summary>
    /// Base class for requirements which influence the activation of buildings
    /// and their notifications.
    /// </summary>
    [RequireComponent(typeof(BuildingRequirementController))]
    public abstract class BuildingRequirementBase : BuildingBehaviour
    {
        /// <summary>
        /// When false, a failing requirement still counts toward notifications but never clears the
        /// RequirementsMet flag.
        /// </summary>
        public bool causesBuildingDeactivation = true;

        private LazyComponentRef<BuildingRequirementController> _controller;

        public abstract bool IsRequirementMet();
        public abstract void GetNotifications(ICollection<Notification> notifications);

        protected BuildingRequirementController controller => _controller.Get(this);

        protected virtual void OnEnable()
        {
            controller.AddRequirement(this);
        }

        protected virtual void OnDisable()
        {
            controller.RemoveRequirement(this);
        }
    }
}
