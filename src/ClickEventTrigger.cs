/*
 * Invokes onClick when this object is clicked with the configured mouse button. Clicks with any
 * other button are ignored.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace ProjectAutomata
{
  public class ClickEventTrigger : MonoBehaviour, IPointerClickHandler
  {
    public PointerEventData.InputButton button = PointerEventData.InputButton.Left;
    public UnityEvent onClick;

    public void OnPointerClick(PointerEventData eventData)
    {
      if (eventData.button != button)
        return;

      onClick.Invoke();
    }
  }
}
