/*
 * While loop is set, checks every listed component each frame and plays any that is not playing,
 * so the animations repeat continuously.
 */
using System.Collections.Generic;

namespace ProjectAutomata
{
	public class LoopAnimationController : AnimationControllerBase
	{
		public List<AnimationComponent> components;
		public bool loop = true;

		private void Update ()
		{
			if (this.loop)
			{
				foreach (var c in this.components)
				{
					if (!c.isPlaying)
					{
						c.Play ();
					}
				}
			}
		}
	}
}
