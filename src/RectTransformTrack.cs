/*
 * Each frame copies the target's world position onto this object; does nothing without a target or
 * when this transform is not a RectTransform.
 */
using UnityEngine;

namespace ProjectAutomata
{
	public class RectTransformTrack : MonoBehaviour
	{
		public RectTransform target;

		private void Update()
		{
			if (!this.target)
			{
				return;
			}
			RectTransform rectTransform = base.transform as RectTransform;
			if (rectTransform)
			{
				rectTransform.transform.position = this.target.transform.position;
			}
		}
	}
}
