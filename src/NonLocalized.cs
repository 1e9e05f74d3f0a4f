/*
 * Defines a component with no fields or methods of its own.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public class NonLocalized : MonoBehaviour {
    }
}
