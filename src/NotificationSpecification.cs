/*
 * Asset that describes a kind of notification: its category, priority, icon, title message and
 * description template. GetDescription fills the template. %b becomes the target building's name,
 * followed by " / " and the settlement's actor name when the building has a settlement. %c becomes
 * the context's ToString. A missing target or context gives an empty string.
 */
using System;
using UnityEngine;

namespace ProjectAutomata
{
    [CreateAssetMenu(fileName = "New Notification Specification",
        menuName = "Project Automata/Notification Specification")]
    public class NotificationSpecification : ScriptableObject
    {
        public NotificationCategorySpecification category;
        public NotificationPriority priority;
        public SVGImporter.SVGAsset icon;
        public string message;
        public bool dismissWhenClicked;

        public string description = "%b";

        public string GetDescription(Notification notification)
        {
            var bString = string.Empty;
            var cString = string.Empty;

            var building = notification.target;
            if (building)
            {
                bString = building.buildingName;
                if (building.settlement)
                    bString = $"{bString} / {building.settlement.actorName}";
            }

            if (notification.context != null)
                cString = notification.context.ToString();

            // Example: the template "%b is full" for a building named Mill in a settlement named
            // Hill gives "Mill / Hill is full".
            return description.Replace("%b", bString).Replace("%c", cString);
        }
    }
}
