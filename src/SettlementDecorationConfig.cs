using System;

namespace ProjectAutomata
{
	/// <summary>
	/// Decoration buildings of a settlement type and how many per planned house (density).
	/// </summary>
	[Serializable]
	public class SettlementDecorationConfig
	{
		public Building[] prefabs;
		public float density;
	}
}
