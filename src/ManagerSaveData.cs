/*
 * Binary save record for a manager that writes a count-prefixed list of entity records after the
 * base fields, and Deserialize reads them back in the same order.
 */
using System;
using System.IO;
using UnityEngine;

namespace ProjectAutomata {
    [Serializable]
    public class ManagerSaveData : ObjectSaveData {
        public EntitySaveData[] entities;

        public override void Serialize(BinaryWriter writer) {
            base.Serialize(writer);
            // A null list is replaced with an empty one, so it saves as count 0 and loads back as
            // an empty array rather than null.
            if(entities == null) entities = new EntitySaveData[0];
            writer.Write(entities.Length);
            foreach (EntitySaveData saveData in entities) {
                saveData.Serialize(writer);
            }
        }

        public override void Deserialize(BinaryReader reader) {
            base.Deserialize(reader);
            int count = reader.ReadInt32();
            entities = new EntitySaveData[count];
            for(int i = 0; i < count; i++) {
                entities[i] = new EntitySaveData();
                entities[i].Deserialize(reader);
            }
        }
    }
}
