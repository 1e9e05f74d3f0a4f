/*
 * Component class that declares no members of its own.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public class WorldOptionsHeightmapPreviewUI : MonoBehaviour
    {
    }
}
