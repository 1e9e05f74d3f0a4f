/*
 * Object updated through CustomLateUpdate that exposes its game object and its active state.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public interface ICustomLateUpdatable
    {
        GameObject gameObject { get; }
        bool isActiveAndEnabled { get; }
        void CustomLateUpdate();
    }
}
