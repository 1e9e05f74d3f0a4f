/*
 * Asset that names a notification category. Notification specifications point to one to choose
 * which group they appear in.
 */
using UnityEngine;

namespace ProjectAutomata
{
    [CreateAssetMenu(fileName = "New Notification Category Specification",
        menuName = "Project Automata/Notification Category Specification")]
    public class NotificationCategorySpecification : ScriptableObject
    {
        public string categoryName;
    }
}
