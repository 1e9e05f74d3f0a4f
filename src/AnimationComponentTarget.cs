using UnityEngine;

// ReSharper disable once CheckNamespace
namespace ProjectAutomata
{
    /// <summary>
    /// Marker: tells FindTarget which ancestor holds the animated component.
    /// </summary>
    public class AnimationComponentTarget : MonoBehaviour
    {
    }
}
