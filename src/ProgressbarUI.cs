using UnityEngine;
using UnityEngine.UI;

namespace ProjectAutomata {
	/// <summary>
	/// A bar filled to percentage, from 0 to 1.
	/// </summary>
	public class ProgressbarUI : MonoBehaviour {
		public Image fill;

		[SerializeField, Range(0f, 1f)]
		private float _percentage;

		public float percentage {
			get { return _percentage; }
			set {
				_percentage = Mathf.Clamp01(value);
				if (fill) {
					fill.fillAmount = _percentage;
				}
			}
		}
	}
}
