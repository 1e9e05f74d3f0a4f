/*
 * Moves this object to the end of its sibling list on pointer enter, so the UI draws it over its
 * siblings.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace ProjectAutomata
{
	public class ToFrontOnMouseOver : MonoBehaviour, IPointerEnterHandler, IEventSystemHandler
	{
		public void OnPointerEnter(PointerEventData eventData)
		{
			base.gameObject.transform.SetAsLastSibling();
		}
	}
}
