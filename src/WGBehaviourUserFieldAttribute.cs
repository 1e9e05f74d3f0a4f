using System;

namespace ProjectAutomata
{
	/// <summary>
	/// Marks a WGBehaviour field that the player may set. Fields sharing a presetName are set
	/// together from one choice: choice i gives each field its presetValues[i].
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	public class WGBehaviourUserFieldAttribute : Attribute
	{
		public string name;
		public string presetName;
		public string[] presets;
		public object[] presetValues;
		public int standardPresetValue;
	}

	public class WGBehaviourUserIntFieldAttribute : WGBehaviourUserFieldAttribute
	{
	}

	public class WGBehaviourUserEnumFieldAttribute : WGBehaviourUserFieldAttribute
	{
	}

	/// <summary>
	/// A float set with a 0 to 1 slider that is mapped onto min to max.
	/// </summary>
	public class WGBehaviourUserFloatPercentageFieldAttribute : WGBehaviourUserFieldAttribute
	{
		public readonly float min;
		public readonly float max;

		public WGBehaviourUserFloatPercentageFieldAttribute(float min, float max)
		{
			this.min = min;
			this.max = max;
		}
	}
}
