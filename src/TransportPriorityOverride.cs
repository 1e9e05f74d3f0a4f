/*
 * Reports a fixed transport priority, held in its public field, through
 * ITransportPriorityOverride.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public class TransportPriorityOverride : ActorComponent, ITransportPriorityOverride
    {
        public TransportPriority value = TransportPriority.AWH_LN_MAN;

        public TransportPriority GetTransportPriority()
        {
            return value;
        }
    }
}
