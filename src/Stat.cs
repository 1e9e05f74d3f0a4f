using UnityEngine;

namespace ProjectAutomata
{
	/// <summary>
	/// A named game statistic asset. SetValue keeps the value inside minValue..maxValue unless
	/// overflow or underflow is allowed.
	/// </summary>
	public class Stat : ScriptableObject
	{
		public float minValue;
		public float maxValue = float.MaxValue;
		public float value;

		public void SetValue(float newValue, bool allowOverflow = false, bool allowUnderflow = false)
		{
			if (!allowOverflow)
				newValue = Mathf.Min(newValue, maxValue);
			if (!allowUnderflow)
				newValue = Mathf.Max(newValue, minValue);
			value = newValue;
		}
	}
}
