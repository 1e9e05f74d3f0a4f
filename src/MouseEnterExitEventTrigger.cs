/*
 * Invokes onEnter when the pointer moves over this object and onExit when it leaves. Neither
 * checks which pointer or button caused the event.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace ProjectAutomata
{
  public class MouseEnterExitEventTrigger : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
  {
    public UnityEvent onEnter;
    public UnityEvent onExit;

    public void OnPointerEnter(PointerEventData eventData)
    {
      onEnter.Invoke();
    }

    public void OnPointerExit(PointerEventData eventData)
    {
      onExit.Invoke();
    }
  }
}
