/*
 * Sets the vehicle's position once at start and then finishes in the same Update.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public class TeleportationTask : Task
    {
        public Vector3 position;

        public TeleportationTask(Vector3 position)
        {
            this.position = position;
        }

        protected override void StartTask()
        {
            vehicle.transform.position = position;
        }
    }
}
