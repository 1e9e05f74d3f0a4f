/*
 * Binary save records for entities and their components, each writing its base ObjectSaveData
 * fields first. An entity writes its GUID as 16 raw bytes, then a count-prefixed list of component
 * records, then a count-prefixed list of constructor parameters through Serializer. Deserialize
 * must read in exactly this order, so a change to one method has to be mirrored in the other.
 */
using System;
using System.IO;
using UnityEngine;

namespace ProjectAutomata {
    [Serializable]
    public class EntityComponentSaveData : ObjectSaveData {
        public Guid guid;

        public override void Serialize(BinaryWriter writer) {
            base.Serialize(writer);
            writer.Write(guid.ToByteArray());
        }

        public override void Deserialize(BinaryReader reader) {
            base.Deserialize(reader);
            // Guid.ToByteArray always yields 16 bytes, so reading exactly 16 back restores the
            // same value.
            guid = new Guid(reader.ReadBytes(16));
        }
    }

    [Serializable]
    public class EntitySaveData : ObjectSaveData {
        public Guid guid;
        public EntityComponentSaveData[] components;
        // used to pass constructor parameters NOT saved in components
        public object[] constructorParams;

        public override void Serialize(BinaryWriter writer) {
            base.Serialize(writer);
            writer.Write(guid.ToByteArray());
            // Both components and constructorParams must be non-null before Serialize is called.
            writer.Write(components.Length);
            foreach(EntityComponentSaveData compSaveData in components) {
                compSaveData.Serialize(writer);
            }
            writer.Write(constructorParams.Length);
            foreach(object constructorParam in constructorParams) {
                Serializer.Serialize(writer, constructorParam);
            }
        }

        public override void Deserialize(BinaryReader reader) {
            base.Deserialize(reader);
            guid = new Guid(reader.ReadBytes(16));
            int componentCount = reader.ReadInt32();
            components = new EntityComponentSaveData[componentCount];
            for(int i = 0; i < componentCount; i++) {
                // Each component record starts empty and is filled from the stream in the order it
                // was written.
                components[i] = new EntityComponentSaveData();
                components[i].Deserialize(reader);
            }
            int paramsCount = reader.ReadInt32();
            constructorParams = new object[paramsCount];
            for(int i = 0; i < paramsCount; i++) {
                object param = Serializer.Deserialize(reader);
                constructorParams[i] = param;
            }
        }
    }
}
