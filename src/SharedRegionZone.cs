/*
 * Lets behaviour tree tasks share a RegionZone, with an implicit conversion that wraps a plain
 * zone in a new shared variable.
 */
using System;
using BehaviorDesigner.Runtime;

namespace ProjectAutomata
{
    [Serializable]
    public class SharedRegionZone : SharedVariable<RegionZone>
    {
        public static implicit operator SharedRegionZone(RegionZone value)
        {
            SharedRegionZone sharedVariable = new SharedRegionZone();
            sharedVariable.Value = value;
            return sharedVariable;
        }
    }
}
