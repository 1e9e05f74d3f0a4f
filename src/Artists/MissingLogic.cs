/*
 * Holds a free-text note that the Inspector shows as a multi-line box.
 */
using UnityEngine;

namespace Artists
{
    public class MissingLogic : MonoBehaviour
    {
        [Multiline]
        public string note;
    }
}
