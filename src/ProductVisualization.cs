/*
 * Declares an empty component class with no fields or behaviour.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public class ProductVisualization : MonoBehaviour
    {
    }
}
