/*
 * Holds the world part of a savegame and passes each field through Serializer as one value.
 * Deserialize reads the fields in the order Serialize writes them, so a field added, removed or
 * moved in one method needs the same change in the other.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace ProjectAutomata
{
	/// <summary>
	/// The world part of a savegame: size, name, the random state and the per-tile maps.
	/// </summary>
	[Serializable]
	public class SavegameWorldData
	{
		public int[] randomState;
		public int sizeX;
		public int sizeY;
		public byte[] height;
		public uint[] water;
		public Dictionary<string, List<SavegameResourceNodeData>> resourceNodes;
		public string worldName;
		public byte[] biomes;
		public uint[] blocked;

		public void Serialize(BinaryWriter writer)
		{
			// The write order here is the file layout that Deserialize reads back.
			Serializer.Serialize(writer, randomState);
			Serializer.Serialize(writer, sizeX);
			Serializer.Serialize(writer, sizeY);
			Serializer.Serialize(writer, height);
			Serializer.Serialize(writer, water);
			Serializer.Serialize(writer, resourceNodes);
			Serializer.Serialize(writer, worldName);
			Serializer.Serialize(writer, biomes);
			Serializer.Serialize(writer, blocked);
		}

		public void Deserialize(BinaryReader reader)
		{
			// Each value is cast to its field's type, so a value of another type in that position
			// makes the cast throw.
			randomState = (int[])Serializer.Deserialize(reader);
			sizeX = (int)Serializer.Deserialize(reader);
			sizeY = (int)Serializer.Deserialize(reader);
			height = (byte[])Serializer.Deserialize(reader);
			water = (uint[])Serializer.Deserialize(reader);
			resourceNodes = (Dictionary<string, List<SavegameResourceNodeData>>)Serializer.Deserialize(reader);
			worldName = (string)Serializer.Deserialize(reader);
			biomes = (byte[])Serializer.Deserialize(reader);
			blocked = (uint[])Serializer.Deserialize(reader);
		}
	}
}
