using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using LZ4;
using Debug = UnityEngine.Debug;

namespace ProjectAutomata
{
    /// <summary>
    /// The part of the savegame that represents the game data.
    /// </summary>
    [Serializable]
    public class Savegame
    {
        /// <summary>
        /// The current savegame version.
        /// </summary>
        public static readonly int SaveformatVersion = GameVersion.Get().GetSavegameVersion();

        /// <summary>
        /// Should compression be used on a global scale?
        /// </summary>
        public const bool UseCompression = true;

        /// <summary>
        /// World data.
        /// </summary>
        public SavegameWorldData worldData;
        
        /// <summary>
        /// Camera data.
        /// </summary>
        public SavegameCameraData cameraData;
        
        /// <summary>
        /// Game mode specific info.
        /// </summary>
        public SavegameGameModeData gameModeData;

        /// <summary>
        /// Metadata.
        /// </summary>
        public SavegameMetadata metadata;

        /// <summary>
        /// Savegame version number.
        /// </summary>
        public int savegameVersion = SaveformatVersion;

        /// <summary>
        /// World parameters.
        /// </summary>
        public WorldParameters worldParameters;

        /// <summary>
        /// Manager save data.
        /// </summary>
        public Dictionary<Type, ManagerSaveData> managerSaveData = new Dictionary<Type, ManagerSaveData>();

        /// <summary>
        /// Private serialize to stream function.
        /// </summary>
        /// <param name="saveGame"></param>
        /// <param name="stream"></param>
        private static void SerializeRaw(Savegame saveGame, Stream stream)
        {
            // Disposing the writer also closes the stream passed in, so nothing can be written to
            // that stream after this method returns.
            using var binaryWriter = new BinaryWriter(stream);

            // The format has no field tags; this write order must match the read order in
            // DeserializeRaw exactly.
            saveGame.metadata.Serialize(binaryWriter);
            saveGame.worldData.Serialize(binaryWriter);
            Serializer.Serialize(binaryWriter, saveGame.cameraData.position);
            Serializer.Serialize(binaryWriter, saveGame.cameraData.rotation);
            Serializer.Serialize(binaryWriter, saveGame.cameraData.zoom);
            Serializer.Serialize(binaryWriter, saveGame.cameraData.mode);
            saveGame.gameModeData.Serialize(binaryWriter);
            Serializer.Serialize(binaryWriter, saveGame.managerSaveData);
            // The version is written near the end, so it cannot be used to decide how the earlier
            // parts are read.
            Serializer.Serialize(binaryWriter, saveGame.savegameVersion);
            // World parameters come last, so a save that ends before them can still load;
            // DeserializeRaw treats a failure here as non-fatal.
            Serializer.Serialize(binaryWriter, saveGame.worldParameters);
        }

        /// <summary>
        /// Deserialize from stream function.
        /// </summary>
        /// <param name="stream"></param>
        /// <returns></returns>
        public static Savegame DeserializeRaw(Stream stream)
        {
            var stopwatch = Stopwatch.StartNew();
            
            var savegame = new Savegame();
            savegame.cameraData = new SavegameCameraData();
            savegame.worldData = new SavegameWorldData();
            savegame.gameModeData = new SavegameGameModeData();
            savegame.metadata = new SavegameMetadata();

            using var binaryReader = new BinaryReader(stream);

            savegame.metadata.Deserialize(binaryReader);
            savegame.worldData.Deserialize(binaryReader);
            // Each cast unboxes the stored value, so a value of a different type throws
            // InvalidCastException and aborts the load.
            savegame.cameraData.position = (UnityEngine.Vector3)Serializer.Deserialize(binaryReader);
            savegame.cameraData.rotation = (UnityEngine.Quaternion)Serializer.Deserialize(binaryReader);
            savegame.cameraData.zoom = (float)Serializer.Deserialize(binaryReader);
            savegame.cameraData.mode = (CameraModeType)Serializer.Deserialize(binaryReader);
            savegame.gameModeData.Deserialize(binaryReader);
            savegame.managerSaveData = (Dictionary<Type, ManagerSaveData>)Serializer.Deserialize(binaryReader);
            savegame.savegameVersion = (int)Serializer.Deserialize(binaryReader);

            // Try to read world parameters, if it does not exist, we fail quietly on this one, so newer versions are
            // still able to play back the savegames.
            try
            {
                // The "as" cast turns a value of another type into null instead of throwing; read
                // errors are logged and the rest of the save is kept.
                savegame.worldParameters = Serializer.Deserialize(binaryReader) as WorldParameters;
            }
            catch(Exception e)
            {
                Debug.LogException(e);
            }
            
            stopwatch.Stop();
            Debug.Log($"Raw serialization (SaveGame) took {stopwatch.Elapsed.TotalMilliseconds} ms");
            
            return savegame;
        }

        /// <summary>
        /// Serializes the given SaveGame instance and associated data with compression.
        /// </summary>
        /// <param name="saveGame">The SaveGame instance to serialize.</param>
        /// <param name="header">The header data to include in the serialization.</param>
        /// <returns>Returns the serialized data as a byte array.</returns>
        public static byte[] Serialize(Savegame saveGame, SavegameHeader header)
        {
            using var outputStream = new MemoryStream();

            // The LZ4 stream must be disposed before ToArray so its last buffered block is flushed
            // into outputStream. The block size is 1024 * 1024 = 1,048,576 bytes.
            using (var lz4 = new LZ4Stream(outputStream, LZ4StreamMode.Compress, LZ4StreamFlags.None, 1024 * 1024))
            {
                Serialize(saveGame, header, lz4);
            }
            return outputStream.ToArray();
        }

        /// <summary>
        /// Serializes the given SaveGame instance and associated data to a stream.
        /// </summary>
        /// <param name="saveGame">The SaveGame instance to be serialized.</param>
        /// <param name="header">The SavegameHeader containing metadata to be serialized.</param>
        /// <param name="stream">The stream to which the serialized data will be written.</param>
        private static void Serialize(Savegame saveGame, SavegameHeader header, Stream stream)
        {
            // Validate that the savegame is technically valid before we proceed to save it!
            saveGame.Validate();

            // Validation only logs problems; saving continues afterwards.
            var stopwatch = Stopwatch.StartNew();

            // Serialize header first.
            var headerBytes = SavegameHeader.Serialize(header);
                
            // Write the data length, and then the data.
            stream.Write(BitConverter.GetBytes(headerBytes.Length), 0, 4);
            // The header is prefixed by its length as 4 bytes in BitConverter's machine byte
            // order; Deserialize reads the prefix back with the same converter.
            stream.Write(headerBytes, 0, headerBytes.Length);

            // Raw serialize save game.
            SerializeRaw(saveGame, stream);
            
            stopwatch.Stop();
            Debug.Log($"Serialization took {stopwatch.Elapsed.TotalMilliseconds} ms");
        }

        /// <summary>
        /// Deserializes an array of bytes into a Savegame object.
        /// </summary>
        /// <param name="data">The byte array to be deserialized into the Savegame object.</param>
        /// <returns>The deserialized Savegame object.</returns>
        public static Savegame Deserialize(byte[] data)
        {
            Savegame saveGame = null;
            
            using var outputStream = new MemoryStream(data);
            
            using var lz4Stream = new LZ4Stream(outputStream, LZ4StreamMode.Decompress, LZ4StreamFlags.None, 1024 * 1024);
            saveGame = Deserialize(lz4Stream);
            
            return saveGame;
        }

        /// <summary>
        /// Deserializes the data stored in the provided stream.
        /// </summary>
        /// <param name="stream">The stream containing the serialized data.</param>
        /// <returns>The deserialized Savegame object.</returns>
        private static Savegame Deserialize(Stream stream)
        {
            var stopwatch = Stopwatch.StartNew();

            // First read out the length and then the serialized header data.
            byte[] dataLength = new byte[4];
            // The header is read only to move past it; its contents are not used by this method.
            stream.Read(dataLength, 0, 4);
                
            // For example, on a little-endian machine the bytes 10 00 00 00 give a header length
            // of 16.
            var length = BitConverter.ToInt32(dataLength, 0);
            var headerData = new byte[length];
            stream.Read(headerData, 0, length);
            
            var savegame = DeserializeRaw(stream);

            stopwatch.Stop();
            Debug.Log($"Deserialization took {stopwatch.Elapsed.TotalMilliseconds} ms");

            return savegame;
        }

        /// <summary>
        /// Validate the entire savegame to ensure it is free of any issues (with backend data / serializer system).
        /// </summary>
        public void Validate()
        {
            // Without manager data there is nothing to check.
            if(managerSaveData == null) return;

            // Validate manager based saved data.
            foreach (var kv in managerSaveData)
            {
                // Validate manager base save data.
                ValidateObjectSaveData(kv.Value);
                
                // Validate all entity data.
                if(kv.Value == null || kv.Value.entities == null) continue;
                
                foreach (var entity in kv.Value.entities)
                {
                    // Validate entity save data.
                    ValidateObjectSaveData(entity);

                    if (entity.components != null)
                    {
                        // Validate entity components.
                        foreach (var component in entity.components)
                        {
                            ValidateObjectSaveData(component);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Function to validate save data, by making sure all serialized object types do have their correct
        /// serialization functions.
        /// </summary>
        /// <param name="data"></param>
        private void ValidateObjectSaveData(ObjectSaveData data)
        {
            // A null object or field dictionary ends the recursion.
            if (data?.serializedFields == null) return;

            foreach (var sfField in data.serializedFields)
            {
                // Handle field value.
                if (sfField.Value != null && !Serializer.CanSerialize(sfField.Value.GetType()))
                {
                    Debug.LogError($"Field {sfField.Key} value on type {sfField.Key.DeclaringType} has a type ({sfField.Value.GetType()}) which is not serializable!");
                }
                
                // In case this is as well an object save data type field, also recurse down into that one.
                if (sfField.Key.FieldType == typeof(ObjectSaveData))
                {
                    ValidateObjectSaveData((ObjectSaveData)sfField.Value);
                }
            }
        }
        
        /// <summary>
        /// Additional information added after the savegame loads.
        /// </summary>
        public void FinishLoading()
        {
            // Restore camera data.
            cameraData.ApplyToCurrentCamera();
            // Camera state is restored first, then game mode data and metadata.
            gameModeData.Apply();
            metadata.Apply();
        }
    }
}
