/*
 * Shows the text field, upper-cased, in SimpleTooltip at this transform plus offset while the
 * pointer is over the element, and closes it when the pointer leaves.
 */
using UnityEngine;
using UnityEngine.EventSystems;
namespace ProjectAutomata;
public class OpenSimpleTextTooltip : MonoBehaviour, IPointerEnterHandler, IEventSystemHandler, IPointerExitHandler
{
	[Header("Static info")]
	[Multiline]
	public string text;
	public Vector3 offset;
	public void OnPointerEnter(PointerEventData eventData)
	{
		SimpleTooltip.OpenTooltip(text.ToUpper(), base.transform, offset);
	}
	public void OnPointerExit(PointerEventData eventData)
	{
		SimpleTooltip.CloseTooltip();
	}
}
