using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LZ4;

namespace ProjectAutomata
{
	/// <summary>
	/// The part of a save file written ahead of the game data: name, time, format version and the
	/// mods the game ran with. It can be read without reading the rest of the file.
	/// </summary>
	[Serializable]
	public class SavegameHeader
	{
		[Serializable]
		public class ModEntryInfo
		{
			public string name;
			public int version;
			public string versionString;
		}

		public string name;
		public long timestamp;
		public int saveFormatVersion;
		public List<ModEntryInfo> mods = new List<ModEntryInfo>();

		public static SavegameHeader Create(string name)
		{
			var header = new SavegameHeader { name = name, timestamp = Utils.GetTimestamp(), saveFormatVersion = Savegame.SaveformatVersion };
			if (ModLoader.instance != null)
				header.mods = ModLoader.instance.loadedMods.Select(m => new ModEntryInfo { name = m.description.name, version = m.description.version, versionString = m.description.versionString }).ToList();
			return header;
		}

		public static byte[] Serialize(SavegameHeader header)
		{
			using var stream = new MemoryStream();
			using (var writer = new BinaryWriter(stream))
			{
				writer.Write(header.name);
				writer.Write(header.timestamp);
				writer.Write(header.saveFormatVersion);
				writer.Write(header.mods.Count);
				foreach (var mod in header.mods)
				{
					writer.Write(mod.name ?? string.Empty);
					writer.Write(mod.version);
					writer.Write(mod.versionString ?? string.Empty);
				}
			}
			return stream.ToArray();
		}

		/// <summary>
		/// Reads the header from the bytes of a whole save file, as Savegame.Serialize wrote them:
		/// compressed, the header's length, then the header.
		/// </summary>
		public static SavegameHeader Deserialize(byte[] fileData)
		{
			using var lz4 = new LZ4Stream(new MemoryStream(fileData), LZ4StreamMode.Decompress, LZ4StreamFlags.None, 1024 * 1024);
			using var reader = new BinaryReader(lz4);
			reader.ReadInt32();
			var header = new SavegameHeader { name = reader.ReadString(), timestamp = reader.ReadInt64(), saveFormatVersion = reader.ReadInt32() };
			int count = reader.ReadInt32();
			for (int i = 0; i < count; i++)
				header.mods.Add(new ModEntryInfo { name = reader.ReadString(), version = reader.ReadInt32(), versionString = reader.ReadString() });
			return header;
		}
	}
}
