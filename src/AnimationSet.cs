using UnityEngine;

namespace ProjectAutomata
{
	/// <summary>
	/// Animation set that can be easily triggered by UnityEvent.
	/// </summary>
	public class AnimationSet : MonoBehaviour
	{
		/// <summary>
		/// Each method applies the same call to every entry, in array order.
		/// </summary>
		public AnimationComponent[] animationComponents;

		public void Restart()
		{
			foreach (var a in this.animationComponents)
			{
				a.Restart();
			}
		}

		public void Stop ()
		{
			foreach (var a in this.animationComponents)
			{
				a.Stop(true);
			}
		}

		public void Play()
		{
			foreach (var a in this.animationComponents)
			{
				a.Play();
			}
		}
	}
}
