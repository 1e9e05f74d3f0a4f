/*
 * Sets a UI Graphic's color by sampling the gradient at the normalized time. The target must be
 * assigned, since Initialize finds nothing.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ProjectAutomata
{
	public class ColorAnimator : AnimationComponent
	{
		public Graphic target;
		public Gradient gradient;

		protected override void Initialize ()
		{
		}

		protected override void Animate (float normalizedTime)
		{
			this.target.color = this.gradient.Evaluate (normalizedTime);
		}
	}
}
