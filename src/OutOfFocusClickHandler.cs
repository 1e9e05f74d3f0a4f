/*
 * Any pointer press on this object focuses the assigned window controller, then clears the event's
 * used flag via Reset.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace ProjectAutomata
{
    public class OutOfFocusClickHandler : MonoBehaviour, IPointerDownHandler
    {

        public WindowController controller;

        public void OnPointerDown(PointerEventData eventData)
        {
            controller.Focus();
            eventData.Reset();
        }
    }
}
