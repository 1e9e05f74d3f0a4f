/*
 * Savegame hash set of ints. Each element is written as a 4-byte little-endian value through
 * BinaryWriter and read back with ReadInt32, and reading always reports success.
 */
using System.Collections.Generic;
using System.IO;

namespace ProjectAutomata
{
    public class IntSavegameHashset : SavegameHashSet<int>
    {
        public IntSavegameHashset()
        {
        }

        public IntSavegameHashset(IEnumerable<int> collection) : base(collection)
        {
        }

        public override bool DeserializeElement(BinaryReader reader, out int value)
        {
            value = reader.ReadInt32();
            return true;
        }

        public override void SerializeElement(BinaryWriter writer, int element)
        {
            writer.Write(element);
        }
    }
}
