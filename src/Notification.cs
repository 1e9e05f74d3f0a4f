/*
 * Holds one raised notification: the specification it came from, an optional target building and
 * context object, and an optional icon that overrides the specification's icon. Its message and
 * description come from the specification. Clear drops every one of these references but leaves
 * wasDismissed unchanged.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public class Notification
    {
        public NotificationSpecification specification;
        public Building target;
        public object context;
        public SVGImporter.SVGAsset icon;
        public bool wasDismissed = false;

        public Notification()
        {
        }

        public Notification(NotificationSpecification specification, Building target = null, object context = null)
        {
            this.specification = specification;
            this.target = target;
            this.context = context;
        }

        public string message => specification.message;

        public string GetDescription()
        {
            return specification.GetDescription(this);
        }

        public void Clear()
        {
            specification = null;
            target = null;
            context = null;
            icon = null;
        }
    }
}
