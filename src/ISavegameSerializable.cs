/*
 * Writes itself to a BinaryWriter and reads itself back from a BinaryReader; both must handle
 * fields in the same order for reading to match writing.
 */
using System.IO;

namespace ProjectAutomata
{
	public interface ISavegameSerializable
	{
		void Serialize(BinaryWriter writer);

		void Deserialize(BinaryReader reader);
	}
}
