/*
 * Plays one set of animations when the object is shown and another before it is hidden, and it
 * deactivates the object only after the hide animations have finished. Enable activates the object
 * and restarts the enable set. Disable only clears IsEnabled and restarts the disable set. Update
 * then calls SetActive(false) once every disable component has stopped. OnEnable and OnDisable
 * keep IsEnabled in step when something else toggles the object.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ProjectAutomata
{
	public class AnimationDisableController : AnimationControllerBase, IDisableController
	{
		public GameObject enableAnimations;
		public GameObject disableAnimations;
		public List<AnimationComponent> enableAnimationComponents;
		public List<AnimationComponent> disableAnimationComponents;

		private void Awake ()
		{
			this.FindComponents (this.enableAnimations, this.enableAnimationComponents);
			this.FindComponents (this.disableAnimations, this.disableAnimationComponents);
			// Seeding from activeSelf lets an object placed inactive count as disabled, so the
			// first Enable is not skipped by its guard.
			IsEnabled = gameObject.activeSelf;
		}
		private void OnEnable ()
		{
			IsEnabled = true;
			this.enableAnimationComponents.ForEach (a => a.Restart ());
		}

		private void OnDisable ()
		{
			IsEnabled = false;
			this.enableAnimationComponents.ForEach (a => a.Stop (true));
			this.disableAnimationComponents.ForEach (a => a.Stop (true));
		}

		private void Update ()
		{
			// An object that is still active while IsEnabled is false is playing its hide
			// animations. All returns true for an empty list, so with no disable components the
			// object deactivates on the next frame.
			if (gameObject.activeSelf && !IsEnabled)
			{
				if (this.disableAnimationComponents.All (c => !c.isPlaying))
				{
					gameObject.SetActive (false);
				}
			}
		}

		public void SetEnabled (bool enabled)
		{
			if (enabled)
				Enable ();
			else
				Disable ();
		}

		public void Disable ()
		{
			if (!IsEnabled) return;
			IsEnabled = false;
			this.enableAnimationComponents.ForEach (c => c.Stop (true));
			this.disableAnimationComponents.ForEach (c => c.Restart ());
		}

		public void Enable ()
		{
			if (IsEnabled) return;
			IsEnabled = true;

			// If the object was inactive, this runs OnEnable, which also sets IsEnabled and
			// restarts the enable set.
			gameObject.SetActive (true);
			this.disableAnimationComponents.ForEach (c => c.Stop (true));
			this.enableAnimationComponents.ForEach (c => c.Restart ());
		}


		public bool IsEnabled {get; private set;}
	}
}
