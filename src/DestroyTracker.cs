/*
 * Writes the same log message when this component is disabled and again when it is destroyed.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public class DestroyTracker : MonoBehaviour
    {
        void OnDisable()
        {
            Debug.Log("Destroy tracker");
        }

        void OnDestroy()
        {
            Debug.Log("Destroy tracker");
        }
    }
}
