using System;
using System.IO;

namespace ProjectAutomata
{
	/// <summary>
	/// The game mode part of a savegame: whether achievements may be earned in this game.
	/// </summary>
	[Serializable]
	public class SavegameGameModeData
	{
		public bool achievementsEnabled;

		public void Serialize(BinaryWriter writer)
		{
			writer.Write(achievementsEnabled);
		}

		public void Deserialize(BinaryReader reader)
		{
			achievementsEnabled = reader.ReadBoolean();
		}

		public void Apply()
		{
			if (AchievementManager.instance)
				AchievementManager.instance.achievementsEnabled = achievementsEnabled;
		}
	}
}
