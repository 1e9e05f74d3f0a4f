/*
 * Forces a generation-0 garbage collection every frame while this component is enabled.
 */
using UnityEngine;
using System;

namespace ProjectAutomata
{
    public class ForcedGCOnUpdate : MonoBehaviour
    {
        void Update()
        {
            System.GC.Collect(0, GCCollectionMode.Forced);
        }
    }
}
