/*
 * A MonoBehaviour with no members, so it adds no behaviour beyond being present on a GameObject.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public class AllowZoomIfPointerOver : MonoBehaviour{}
}
