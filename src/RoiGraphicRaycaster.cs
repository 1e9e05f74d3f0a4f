/*
 * Lets one static flag switch off UI raycasting for every raycaster of this type, since the event
 * system skips raycasters that are not active.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = System.Object;

namespace ProjectAutomata
{
    public class RoiGraphicRaycaster : GraphicRaycaster
    {
        public static bool disableInput { get; set; }
        public override bool IsActive()
        {
            return base.IsActive() && !disableInput;
        }
    }
}
