/*
 * Animates a CanvasGroup's alpha over the normalized time that AnimationComponent supplies. FromTo
 * blends from → to. To blends from the alpha captured at start to `to`. From blends from `from`
 * back to that captured alpha.
 */
using UnityEngine;

namespace ProjectAutomata
{
	public class CanvasGroupAlphaAnimator : AnimationComponent
	{
		public float from;
		public float to;
		public CanvasGroup canvasGroup;
		private float start;

		private void Reset()
		{
			this.canvasGroup = GetComponent<CanvasGroup>();
		}

		protected override void Initialize ()
		{
			// If no group is assigned, FindTarget supplies the target when the animation
			// initializes.
			if (!this.canvasGroup)
			{
				this.canvasGroup = this.FindTarget<CanvasGroup>();
			}
		}

		protected override void OnStart ()
		{
			// Capturing the alpha at start makes To and From relative to whatever alpha the group
			// had then.
			start = this.canvasGroup.alpha;
		}

		protected override void Animate (float normalizedTime)
		{
			if (this.animationType == AnimationComponent.AnimationType.FromTo)
			{
				this.canvasGroup.alpha = Mathf.Lerp (this.from, this.to, normalizedTime);
			}
			else if (this.animationType == AnimationComponent.AnimationType.To)
			{
				this.canvasGroup.alpha = Mathf.Lerp (this.start, this.to, normalizedTime);
			}
			else if (this.animationType == AnimationComponent.AnimationType.From)
			{
				// For example, from 0 with a captured alpha of 1 gives 0.25 at t = 0.25.
				this.canvasGroup.alpha = Mathf.Lerp (this.from, this.start, normalizedTime);
			}
		}
	}
}
