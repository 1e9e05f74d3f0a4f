/*
 * Animates a RectTransform's anchoredPosition over normalized time. Unlike the other animators,
 * From and To here are offsets added to the position captured at start, not absolute positions.
 * FromTo alone blends between absolute positions.
 */
using UnityEngine;

namespace ProjectAutomata
{
	[RequireComponent(typeof(RectTransform))]
	public class RectPositionAnimator : AnimationComponent
	{
		public Vector2 from;
		public Vector2 to;
		public RectTransform rectTransform;
		private Vector2 start;

		private void Reset()
		{
			this.rectTransform = GetComponent<RectTransform>();
		}

		protected override void Initialize ()
		{
			if (!this.rectTransform)
			{
				this.rectTransform = this.FindTarget<RectTransform>();
			}
		}

		protected override void OnStart ()
		{
			this.start = rectTransform.anchoredPosition;
		}

		/// <summary>
		/// Sealed, so subclasses cannot replace how position is computed.
		/// </summary>
		protected sealed override void Animate (float normalizedTime)
		{
			switch (this.animationType)
			{
				case AnimationComponent.AnimationType.FromTo:
					this.rectTransform.anchoredPosition = Vector2.Lerp (this.from, this.to, normalizedTime);
					break;
				
				case AnimationComponent.AnimationType.From:
					// For example, start (100, 0) with from (0, 50) at t = 0.5 gives (100, 25). It
					// ends exactly at start.
					this.rectTransform.anchoredPosition = start + (from * (1f - normalizedTime));
					break;
				
				case AnimationComponent.AnimationType.To:
					// This ends at start + to, not at to.
					this.rectTransform.anchoredPosition = start + (to * normalizedTime);
					break;
			}
		}
	}
}
