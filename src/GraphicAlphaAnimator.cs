/*
 * Animates the alpha of a UI Graphic's color over normalized time, with the same FromTo, To and
 * From modes as the other alpha animator. Only alpha changes. RequireComponent keeps a Graphic on
 * this object for the fallback in Initialize.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ProjectAutomata
{
	[RequireComponent(typeof(Graphic))]
	public class GraphicAlphaAnimator : AnimationComponent
	{
		public float from;
		public float to;
		public Graphic graphic;
		private float start;

		private void Reset()
		{
			// The editor Reset uses FindTarget, while Initialize falls back to the Graphic on this
			// object.
			this.graphic = this.FindTarget<Graphic>();
		}

		protected override void Initialize ()
		{
			if (!this.graphic)
			{
				this.graphic = GetComponent<Graphic>();
			}
		}

		protected override void OnStart ()
		{
			this.start = this.graphic.color.a;
		}

		protected override void Animate (float normalizedTime)
		{
			// Color is a struct, so the copy is edited and written back; setting the alpha on the
			// property directly would not compile.
			Color c = this.graphic.color;
			
			if (this.animationType == AnimationComponent.AnimationType.FromTo)
			{
				c.a = Mathf.Lerp (this.from, this.to, normalizedTime);
			}
			else if (this.animationType == AnimationComponent.AnimationType.To)
			{
				c.a = Mathf.Lerp (start, to, normalizedTime);
			}
			else if (this.animationType == AnimationComponent.AnimationType.From)
			{
				c.a = Mathf.Lerp (from, start, normalizedTime);
			}

			this.graphic.color = c;
		}
	}
}
