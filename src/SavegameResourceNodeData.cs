using System;

namespace ProjectAutomata
{
	/// <summary>
	/// What a savegame keeps of a resource node.
	/// </summary>
	[Serializable]
	public class SavegameResourceNodeData
	{
		public int index;
		public int remainingResource;
		public int initialResource;
		// Days left until a constructable node is complete.
		public int spawnTime;
	}
}
