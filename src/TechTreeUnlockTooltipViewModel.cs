/*
 * Moves the unlock tooltip to a given RectTransform's world position, throwing
 * ArgumentNullException for a null or destroyed anchor.
 */
using System;
using UnityEngine;

namespace ProjectAutomata
{
    public class TechTreeUnlockTooltipViewModel : MonoBehaviour
    {
        public void AnchorTo(RectTransform anchor)
        {
            if (!anchor)
                throw new ArgumentNullException(nameof(anchor));
            this.transform.position = anchor.position;
        }
    }
}
