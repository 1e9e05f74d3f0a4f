using System;
using System.Collections.Generic;
using System.IO;
using LZ4;
using UnityEngine;

namespace ProjectAutomata {
    /// <summary>
    /// Keeps a list of paths in a compressed file under the persistent data path, written for one
    /// version key; the list is generated again when the file is missing or has another key.
    /// </summary>
    public static class PathConverter {
        public static List<string> GetOrGenerate(string fileName, string versionKey, Func<List<string>> generate) {
            string file = System.IO.Path.Combine(Application.persistentDataPath, fileName);
            if (File.Exists(file)) {
                using var reader = new BinaryReader(new LZ4Stream(File.OpenRead(file), LZ4StreamMode.Decompress));
                if (reader.ReadString() == versionKey) {
                    var paths = new List<string>();
                    for (int count = reader.ReadInt32(); count > 0; count--)
                        paths.Add(reader.ReadString());
                    return paths;
                }
            }
            List<string> generated = generate();
            using (var writer = new BinaryWriter(new LZ4Stream(File.Create(file), LZ4StreamMode.Compress))) {
                writer.Write(versionKey);
                writer.Write(generated.Count);
                foreach (string path in generated)
                    writer.Write(path);
            }
            return generated;
        }
    }
}
