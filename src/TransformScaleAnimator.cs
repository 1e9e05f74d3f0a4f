/*
 * Animates a Transform's localScale over normalized time. FromTo blends from → to. To blends from
 * the scale captured at start to `to`. From blends from `from` back to that captured scale.
 */
using UnityEngine;

namespace ProjectAutomata
{
	public class TransformScaleAnimator : AnimationComponent
	{
		public Vector3 from;
		public Vector3 to;
		public Transform target;
		private Vector3 start;

		protected override void Initialize ()
		{
			// If no target is assigned, FindTarget supplies one when the animation initializes.
			if (!this.target)
			{
				this.target = this.FindTarget<Transform>();
			}
		}

		protected override void OnStart ()
		{
			// The scale captured here is the base for the To and From modes.
			this.start = this.target.localScale;
		}

		protected override void Animate (float normalizedTime)
		{
			if (this.animationType == AnimationComponent.AnimationType.FromTo)
			{
				this.target.localScale = Vector3.Lerp (this.from, this.to, normalizedTime);
			}
			else if (this.animationType == AnimationComponent.AnimationType.To)
			{
				this.target.localScale = Vector3.Lerp (start, to, normalizedTime);
			}
			else if (this.animationType == AnimationComponent.AnimationType.From)
			{
				this.target.localScale = Vector3.Lerp (from, start, normalizedTime);
			}
		}
	}
}
