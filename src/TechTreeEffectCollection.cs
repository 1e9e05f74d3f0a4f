using UnityEngine;

namespace ProjectAutomata 
{
    /// <summary>
    /// Exists only so you can organize your effects in a meaningful way. Has no specific behaviour.
    /// </summary>
    public class TechTreeEffectCollection : MonoBehaviour
    {
    }
}
