using System;
using System.IO;

namespace ProjectAutomata
{
	/// <summary>
	/// Metadata of a savegame: the build the world was first created with.
	/// </summary>
	[Serializable]
	public class SavegameMetadata
	{
		public string createdSavegameBuild;

		public void Serialize(BinaryWriter writer)
		{
			writer.Write(createdSavegameBuild ?? string.Empty);
		}

		public void Deserialize(BinaryReader reader)
		{
			createdSavegameBuild = reader.ReadString();
		}

		public void Apply()
		{
			World.instance.creationSavegameBuild = createdSavegameBuild;
		}
	}
}
