/*
 * Base for hover tooltips. Entering starts a delay of minHoverStayTime, after which the subclass's
 * PrepareContent output is shown with a fade-in and rebuilt every half second of real time.
 * Leaving before the delay ends cancels the pending open, and leaving after it stops the refresh
 * and disables the tooltip.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
namespace ProjectAutomata;
public abstract class OpenTooltipBase : MonoBehaviour, IPointerEnterHandler, IEventSystemHandler, IPointerExitHandler
{
	[Header("Settings")]
	[Tooltip("The minimum amount of time the user needs to keep his mouse hovering a building to open the tooltip. In seconds.")]
	public float minHoverStayTime = 0.3f;
	[Tooltip("When the tooltip gets opened, it will fade in over tooltipFadeTime (this variable) in seconds.")]
	public float tooltipFadeTime = 0.2f;
	private Coroutine updateRoutine;
	protected abstract GameObject PrepareContent();
	public void OnPointerEnter(PointerEventData eventData)
	{
		// Invoke finds the method by name, so renaming OpenTooltip would break this call and the
		// checks in OnPointerExit.
		Invoke("OpenTooltip", minHoverStayTime);
	}
	protected void OpenTooltip()
	{
		Tooltip.instance.OpenAndSetContent(base.gameObject, PrepareContent());
		Tooltip.instance.FadeIn(tooltipFadeTime);
		updateRoutine = StartCoroutine(TooltipUpdateRoutine());
	}
	private IEnumerator TooltipUpdateRoutine()
	{
		while (true)
		{
			Tooltip.instance.SetContent(PrepareContent());
			// A realtime wait keeps the refresh running even when the game time scale is zero.
			yield return new WaitForSecondsRealtime(0.5f);
		}
	}
	public void OnPointerExit(PointerEventData eventData)
	{
		if (IsInvoking("OpenTooltip"))
		{
			CancelInvoke("OpenTooltip");
		}
		else
		{
			if (updateRoutine != null)
			{
				StopCoroutine(updateRoutine);
			}
			updateRoutine = null;
			Tooltip.instance.Disable();
		}
	}
}
