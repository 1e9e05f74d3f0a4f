/*
 * Lets a UI element be dragged by the pointer. The assigned target moves with the pointer and
 * keeps the offset it had from the pointer when the drag began.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace ProjectAutomata
{
    public class Draggable : MonoBehaviour, IBeginDragHandler, IDragHandler
    {
        public RectTransform target;
        private Vector2 _dragOffset;
        
        public void OnBeginDrag(PointerEventData eventData)
        {
            _dragOffset = eventData.position - (Vector2) target.position;
        }
        
        public void OnDrag(PointerEventData eventData)
        {
            target.position = eventData.position - _dragOffset;
        }
    }
}
