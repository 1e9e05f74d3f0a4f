/*
 * Runs hover animations on a UI element through the EventSystem pointer callbacks. When the
 * pointer enters, the enter set plays and the exit set stops. When it leaves, the reverse happens.
 * Both lists are filled in Awake from the assigned GameObjects.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace ProjectAutomata
{
	public class AnimationHoverController : AnimationControllerBase, IPointerEnterHandler, IPointerExitHandler
	{
		public GameObject enterAnimations;
		public GameObject exitAnimations;
		public List<AnimationComponent> enterAnimationComponents;
		public List<AnimationComponent> exitAnimationComponents;

		private void Awake ()
		{
			this.FindComponents (this.enterAnimations, this.enterAnimationComponents);
			this.FindComponents (this.exitAnimations, this.exitAnimationComponents);
		}

		public void OnPointerEnter (PointerEventData eventData)
		{
			this.enterAnimationComponents.ForEach (c => c.Play ());
			this.exitAnimationComponents.ForEach (c => c.Stop (true));
		}

		public void OnPointerExit (PointerEventData eventData)
		{
			this.enterAnimationComponents.ForEach (c => c.Stop (true));
			this.exitAnimationComponents.ForEach (c => c.Play ());
		}
	}
}
