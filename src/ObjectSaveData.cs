using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace ProjectAutomata
{
    /// <summary>
    /// Represents the serialized data of an object.
    /// </summary>
    [Serializable]
    public class ObjectSaveData
    {
        /// <summary>
        /// Class representing fixed size array (ISavegameSerializable only) serialization data.
        /// Fixed size arrays of ISavegameSerializable objects are serialized to fixed length arrays and not stored as
        /// full wrapped ObjectSaveDatas.
        /// </summary>
        [Serializable]
        public class FixedSerializationData
        {
            /// <summary>
            /// The field type of the serialized data.
            /// </summary>
            public FieldType fieldType;

            /// <summary>
            /// Raw byte data.
            /// </summary>
            public byte[] data;

            /// <summary>
            /// Number of elements in the above data array.
            /// </summary>
            public int elementCount;
        }

        /// <summary>
        /// If the field in question is an array or a list.
        /// </summary>
        public enum FieldType
        {
            /// <summary>
            /// The field in question is not an array or a list,
            /// just a regular type.
            /// </summary>
            Regular = 0,
                
            /// <summary>
            /// The field in question is an array.
            /// </summary>
            Array,
                
            /// <summary>
            /// The field in question is a list.
            /// </summary>
            List
        }
            
        /// <summary>
        /// The type of this saved object.
        /// </summary>
        public Type objectType;

        /// <summary>
        /// Serialized field data.
        /// </summary>
        public Dictionary<FieldInfo, object> serializedFields;

        /// <summary>
        /// Private function that determines the field type from boolean flags passed to it.
        /// </summary>
        /// <param name="isArray"></param>
        /// <param name="isList"></param>
        /// <returns></returns>
        private static FieldType GetFieldTypeFromFlags(bool isArray, bool isList)
        {
            // Array is checked first, so Array wins if both flags are set; with neither flag the
            // field counts as Regular.
            if (isArray) return FieldType.Array;
            if (isList) return FieldType.List;
                
            return FieldType.Regular;
        }

        /// <summary>
        /// Private function that determines the current element count for arrays and lists.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        private static int GetElementCount(object obj)
        {
            // Anything that is not an ICollection, null included, counts as zero elements, so the
            // helpers build an empty array or list for it.
            if (!(obj is ICollection c)) return 0;

            return c.Count;
        }

        /// <summary>
        /// Virtual function to write the object to binary stream data.
        /// </summary>
        /// <param name="writer"></param>
        public virtual void Serialize(BinaryWriter writer)
        {
            // Write the type.
            writer.Write(objectType.AssemblyQualifiedName);
            
            // Write number of serialized fields.
            writer.Write(serializedFields.Count);

            // Write the serialized field data to the stream.
            foreach (KeyValuePair<FieldInfo,object> kv in serializedFields)
            {
                // Write the field name.
                writer.Write(kv.Key.Name);
                
                // Serialize the object.
                Serializer.Serialize(writer, kv.Value);
            }
        }

        /// <summary>
        /// Function to read a object from the binary stream data.
        /// </summary>
        /// <param name="reader"></param>
        public virtual void Deserialize(BinaryReader reader)
        {
            // Get the type.
            objectType = Type.GetType(reader.ReadString());
            
            // Get field count.
            var fieldCount = reader.ReadInt32();
            
            // Create field output dictionary.
            serializedFields = new Dictionary<FieldInfo, object>();

            // Deserialize the field data.
            for (var i = 0; i < fieldCount; i++)
            {
                // First read the field name.
                var fieldName = reader.ReadString();
                
                // Get the field info using reflection.
                var field = objectType?.GetField(fieldName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                
                // Then read the serialized data (can by anything).
                // (This data might get thrown away later, but we need it to construct the objects).
                var data = Serializer.Deserialize(reader);

                // The value has already been read, so dropping an unknown field still leaves the
                // stream at the start of the next field. If objectType could not be resolved,
                // every field ends up here and the dictionary stays empty.
                if (field == null)
                {
                    Debug.LogError("Error deserializing object save data, missing field " + fieldName + " on object of type " + this.objectType?.AssemblyQualifiedName);
                    continue;
                }

                // Only fields marked with SavegameSerializedAttribute (inherited lookup) are
                // accepted, so a saved name cannot target other fields of the type.
                if (!field.IsDefined(typeof(SavegameSerializedAttribute), true))
                {
                    Debug.LogError("Error deserializing object save data, field " + fieldName + " on object of type " + this.objectType.AssemblyQualifiedName + " is not a savegame serialized field");
                    continue;
                }
                
                // Write to the dictionary.
                serializedFields.Add(field, data);
            }
        }

        /// <summary>
        /// Private function that determines the element type of a field (if it's not an array or a list it's just the field type).
        /// </summary>
        /// <param name="field"></param>
        /// <returns></returns>
        private Type GetFieldElementType(FieldInfo field)
        {
            // Handle arrays.
            if (field.FieldType.IsArray)
                return field.FieldType.GetElementType();
            
            // Handle lists.
            if(field.FieldType.IsGenericType && typeof(IList).IsAssignableFrom(field.FieldType))
                return field.FieldType.GetGenericArguments()[0];
				
            // Every other type is handled as a single value, including non-generic IList types and
            // generic collections that are not IList.
            return field.FieldType;
        }

        /// <summary>
        /// Function to write fields to given object.
        /// Reconstruction using reflection.
        /// This can be transferred to any compatible and fitting object containing the same field names and types to reconstruct an object instance.
        /// </summary>
        /// <param name="obj"></param>
        public void WriteFields(object obj)
        {
            // This sets plain values and game data references. Entity, entity component and
            // special-serialized fields are skipped here and assigned by WriteFieldsGuidRemap,
            // which the nested restore below runs after this method.
            foreach (var kv in serializedFields)
            {
                var value = kv.Value;
                var field = kv.Key;
                var elementType = GetFieldElementType(kv.Key);
                var fieldType = GetFieldElementType(kv.Key);

                // Get the flags (is the field an array or a list)?
                var serializationAttribute = (SavegameSerializedAttribute)field.GetCustomAttributes(typeof(SavegameSerializedAttribute), true).FirstOrDefault();
                // The attribute is checked on the element type, so a List<T> or T[] of a
                // special-serialized T is skipped as a whole.
                var hasSpecialSerialization = ((SavegameSpecialSerializedAttribute)elementType.GetCustomAttributes(typeof(SavegameSpecialSerializedAttribute), true).FirstOrDefault()) != null;
                var isArray = field.FieldType.IsArray;
                var isList = field.FieldType.IsGenericType && typeof(IList).IsAssignableFrom(field.FieldType);
                var fieldTypeFlags = GetFieldTypeFromFlags(isArray, isList);

                if (serializationAttribute == null)
                {
                    Debug.LogError("No serialized attribute on field " + field +"?!?");
                    continue;
                }

                // Skip any types with special serialization, savegame entity data or other prefab related object data
                // as those fields are handled elsewhere.
                if (hasSpecialSerialization || (!serializationAttribute.isGameDataEntity && 
                    (SaveSystemReflection.GetEntityReflectionInfo(elementType) != null || 
                     SaveSystemReflection.GetEntityComponentReflectionInfo(elementType) != null)))
                {
                    continue;
                }
                
                // Check if the target type uses a game data object attribute (requiring us to reconstruct the target object from a prefab).
                var gameDataAttribute = SaveSystemReflection.GetGameDataAttribute(elementType);

                // Game data values were stored as SavegamePrefabIdentifier (one, or a list of
                // them) and are turned back into prefab references here; assigning the identifiers
                // directly would make SetValue throw on the type mismatch.
                if (value != null && gameDataAttribute != null)
                {
                    value = SingleArrayListHelper(fieldTypeFlags, index =>
                    {
                        // Get the prefab and instantiate it.
                        SavegamePrefabIdentifier savedPrefab = null;
                        
                        switch (fieldTypeFlags)
                        {
                            case FieldType.Regular: savedPrefab = (SavegamePrefabIdentifier)value; break;
                            // ReadFields stores arrays as List<SavegamePrefabIdentifier> too, so
                            // the array case also indexes a list.
                            case FieldType.Array:   savedPrefab = ((List<SavegamePrefabIdentifier>)value)[index]; break;
                            case FieldType.List:    savedPrefab = ((List<SavegamePrefabIdentifier>)value)[index]; break;
                        }
                        
                        // Empty slots stay null instead of being looked up.
                        return Utils.IsNull(savedPrefab) ? null : savedPrefab.GetPrefab();
                    }, fieldType, GetElementCount(value));
                }

                // Values that reach this point are assigned exactly as stored, so the stored type
                // must fit the field; for example, a List<int> field gets back the List<int> that
                // ReadFields stored.
                kv.Key.SetValue(obj, value);
            }
        }
        
        /// <summary>
        /// Function to read fields from given object.
        /// Reconstruction using reflection.
        /// This can be transferred to any compatible and fitting object containing the same field names and types to reconstruct an object instance.
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="fieldInfos"></param>
        public void ReadFields(object obj, FieldInfo[] fieldInfos)
        {
            // Create serialized fields dictionary.
            serializedFields = new Dictionary<FieldInfo, object>();

            // Iterate and serialize each field in the dictionary.
            foreach (var field in fieldInfos)
            {
                // All attribute and reflection lookups use the element type, so for T[] or List<T>
                // the rules of T decide how the field is saved.
                var elementType = GetFieldElementType(field);
                var value = field.GetValue(obj);
                var isArray = field.FieldType.IsArray;
                var isList = field.FieldType.IsGenericType && typeof(IList).IsAssignableFrom(field.FieldType);
                var fieldType = GetFieldTypeFromFlags(isArray, isList);
                var serializationAttribute = (SavegameSerializedAttribute)field.GetCustomAttributes(typeof(SavegameSerializedAttribute), true).FirstOrDefault();
                var specialSerialization = (SavegameSpecialSerializedAttribute)elementType.GetCustomAttributes(typeof(SavegameSpecialSerializedAttribute), true).FirstOrDefault();
                var entityReflectionInfo = SaveSystemReflection.GetEntityReflectionInfo(elementType);
                var specialSerializedReflectionInfo = SaveSystemReflection.GetSpecialSerializedReflectionInfo(elementType);
                var entityComponentReflectionInfo = SaveSystemReflection.GetEntityComponentReflectionInfo(elementType);
                var gameDataAttribute = SaveSystemReflection.GetGameDataAttribute(elementType);
                var hasSpecialSerialization = specialSerialization != null;

                // A field without the attribute is not added at all, so it is absent from the save
                // rather than saved as null.
                if (serializationAttribute == null)
                {
                    Debug.LogError("No serialized attribute on field " + field +"?!?");
                    continue;
                }

                // Null values skip every conversion and are stored as null. Non-null values take
                // the first matching branch: entity, entity component, game data, special
                // serialization; anything else is stored as is. Fields flagged isGameDataEntity
                // never take the entity branches.
                if(value != null)
                {
                    if (!serializationAttribute.isGameDataEntity && entityReflectionInfo != null)
                    {
                        value = ReadEntityHelper(fieldType, value, entityReflectionInfo);
                    }
                    else if (!serializationAttribute.isGameDataEntity && entityComponentReflectionInfo != null)
                    {
                        value = ReadEntityComponentHelper(fieldType, value, entityComponentReflectionInfo);
                    }
                    else if (gameDataAttribute != null)
                    {
                        if (value != null)
                        {
                            // Arrays and lists are both stored as a List of identifiers, which is
                            // why WriteFields reads both kinds by list index.
                            value = SingleArrayListHelper(fieldType == FieldType.Regular ?
                                FieldType.Regular : FieldType.List, index =>
                            {
                                var obj = fieldType == FieldType.Regular ? value :
                                    fieldType == FieldType.Array ? ((Array)value).GetValue(index) :
                                    ((IList)value)[index];
                                
                                if (Utils.IsNull(obj)) return null;

                                // Retrieve the asset name from the object
                                var prefabIdentifier = SavegamePrefabIdentifier.Create(elementType, ((UnityEngine.Object)obj).name);

                                return prefabIdentifier;
                            }, typeof(SavegamePrefabIdentifier), GetElementCount(value));
                        }
                    }
                    else if(hasSpecialSerialization && value != null)
                    {
                        // Some types can be serialized directly without major reflection overhead.
                        if (typeof(ISavegameSerializable).IsAssignableFrom(elementType))
                        {
                            // Elements are written back to back with no per-element length, so
                            // each Deserialize must consume exactly the bytes its Serialize wrote,
                            // or every later element is read from the wrong position.
                            using var memStream = new MemoryStream();
                            
                            // Single type.
                            if (fieldType == FieldType.Regular)
                            {
                                var writer = new BinaryWriter(memStream);

                                // Serialize the object.
                                ((ISavegameSerializable)value).Serialize(writer);

                                var serializedData = new FixedSerializationData();
                                serializedData.fieldType = fieldType;
                                serializedData.data = memStream.ToArray();
                                value = serializedData;
                            }
                            // Array or list?
                            else
                            {
                                var writer = new BinaryWriter(memStream);
                                var collection = (ICollection)value;

                                foreach (var item in collection)
                                {
                                    ((ISavegameSerializable)item).Serialize(writer);
                                }
                                
                                var serializedData = new FixedSerializationData();
                                serializedData.fieldType = fieldType;
                                serializedData.data = memStream.ToArray();
                                // The count is stored because the blob has no delimiters; three
                                // items give elementCount 3 and their bytes in order. A single
                                // value leaves elementCount at 0, which the Regular path on load
                                // ignores.
                                serializedData.elementCount = collection.Count;
                                value = serializedData;
                            }
                        }
                        else
                        {
                            // Other special-serialized types get a full nested ObjectSaveData,
                            // built by recursing into ReadFields with the field list from the
                            // reflection info of the runtime type.
                            value = SingleArrayListHelper(fieldType == FieldType.Regular ?
                                FieldType.Regular : FieldType.List, index =>
                            {
                                var obj = fieldType == FieldType.Regular ? value : 
                                    fieldType == FieldType.Array ? ((Array)value).GetValue(index) :
                                    ((IList)value)[index];

                                if (Utils.IsNull(obj)) return null;
                                
                                var objectSaveData = new ObjectSaveData();
                                objectSaveData.objectType = obj.GetType();

                                var specialSerializedObjRI = SaveSystemReflection.GetSpecialSerializedReflectionInfo(objectSaveData.objectType);
                                    
                                // Public Callback.
                                specialSerializedObjRI.InvokeOnSavegameSerialize(obj);
                                    
                                objectSaveData.ReadFields(obj, specialSerializedObjRI.serializedFields.ToArray());

                                return objectSaveData;
                            }, typeof(ObjectSaveData), GetElementCount(value));
                        }
                    }
                }
                // Every attributed field is added, null values included; passing the same
                // FieldInfo twice makes Dictionary.Add throw.
                serializedFields.Add(field, value);
            }
        }
        
        /// <summary>
        /// Function to write fields to the given object, while remapping guids to existing (valid) GUIDs.
        /// </summary>
        /// <param name="obj"></param>
        public void WriteFieldsGuidRemap(object obj)
        {
            // Counterpart of WriteFields: only entity, entity component and special-serialized
            // fields are assigned here; all other fields keep what WriteFields set.
            foreach (var kv in serializedFields)
            {
                var elementType = GetFieldElementType(kv.Key);
                var field = kv.Key;

                var isArray = field.FieldType.IsArray;
                var isList = field.FieldType.IsGenericType && typeof(IList).IsAssignableFrom(field.FieldType);
                var fieldType = GetFieldTypeFromFlags(isArray, isList);
                var entityReflectionInfo = SaveSystemReflection.GetEntityReflectionInfo(elementType);
                var entityComponentReflectionInfo = SaveSystemReflection.GetEntityComponentReflectionInfo(elementType);
                var specialSerializedReflectionInfo = SaveSystemReflection.GetSpecialSerializedReflectionInfo(elementType);
                var gameDataAttribute = SaveSystemReflection.GetGameDataAttribute(elementType);
                var serializationAttribute = (SavegameSerializedAttribute)field.GetCustomAttributes(typeof(SavegameSerializedAttribute), true).FirstOrDefault();
                var specialSerialization = (SavegameSpecialSerializedAttribute)elementType.GetCustomAttributes(typeof(SavegameSpecialSerializedAttribute), true).FirstOrDefault();
                var hasSpecialSerialization = specialSerialization != null;
                
                if (serializationAttribute == null)
                {
                    Debug.LogError("No serialized attribute on field " + field +"?!?");
                    continue;
                }

                // Skip any game data entities.
                if (serializationAttribute.isGameDataEntity)
                {
                    // Game data entity fields were already assigned by WriteFields.
                    continue;
                }

                // Entity references take priority over component and special handling, in the same
                // order ReadFields used when storing them.
                if (entityReflectionInfo != null)
                {
                    // Entities are stored as GUIDs. Retrieve the GUID, remap it to a valid/existing guid for this session,
                    // and then retrieve the location in memory for it. Then assign it to the field.
                    field.SetValue(obj, WriteEntityHelper(fieldType, kv.Value, entityReflectionInfo, field));
                }
                else if(entityComponentReflectionInfo != null)
                {
                    // Entities are stored as GUIDs. Retrieve the GUID, remap it to a valid/existing guid for this session,
                    // and then retrieve the location in memory for it. Then assign it to the field.
                    field.SetValue(obj, WriteEntityComponentHelper(fieldType, kv.Value, entityComponentReflectionInfo, field));
                }
                else if (hasSpecialSerialization)
                {
                    var value = kv.Value;

                    if (value != null)
                    {
                        // Some types can be serialized directly without full reflection overhead.
                        if (typeof(ISavegameSerializable).IsAssignableFrom(elementType))
                        {
                            // Assert that the stored data is of the right type..
                            if (!(value is FixedSerializationData serializedData))
                            {
                                Debug.Log("ERROR! ISavegameSerializable but serialized data is not of type FixedSerializationData!");
                                continue;
                            }

                            // Same assert.
                            if (serializedData.fieldType != fieldType)
                            {
                                Debug.Log("ERROR! ISavegameSerializable field type mismatch!");
                                continue;
                            }

                            // One reader is shared by all elements, so the stream position rather
                            // than the index selects each element, and elements must be read in
                            // saved order. If Deserialize throws, the exception is logged and the
                            // partly filled object is still returned.
                            using var memStream = new MemoryStream(serializedData.data);
                            var reader = new BinaryReader(memStream);
                            value = SingleArrayListHelper(fieldType, (index) =>
                            {
                                // Create / Instantiate object instance.
                                var obj = Activator.CreateInstance(elementType);
                                var serializableObj = (ISavegameSerializable)obj;

                                try
                                {
                                    serializableObj.Deserialize(reader);
                                }
                                catch (Exception e)
                                {
                                    Debug.LogException(e);
                                }

                                return obj;
                            }, elementType, serializedData.elementCount);
                        }
                        else
                        {
                            value = SingleArrayListHelper(fieldType, (index) =>
                            {
                                // ReadFields stores arrays as lists as well, so both collection
                                // kinds cast to List<ObjectSaveData>.
                                var objectSaveData = fieldType == FieldType.Regular ? (ObjectSaveData)value :
                                    fieldType == FieldType.Array ? ((List<ObjectSaveData>)value)[index] :
                                    ((List<ObjectSaveData>)value)[index];

                                if (Utils.IsNull(objectSaveData)) return null;

                                // Only types that fit the field are instantiated.
                                if (objectSaveData.objectType == null || !elementType.IsAssignableFrom(objectSaveData.objectType))
                                {
                                    Debug.LogError("Saved object type " + objectSaveData.objectType + " does not match field " + field.Name + " of type " + elementType);
                                    return null;
                                }
                                    
                                // Create / Instantiate object instance.
                                var obj = Activator.CreateInstance(objectSaveData.objectType);
                                
                                // Save and write fields.
                                objectSaveData.WriteFields(obj);
                                // Plain fields are set before references are remapped, so nested
                                // entity links resolve on an object that is already filled. The
                                // deserialize callback after this uses the reflection info of the
                                // field's element type, not of the saved subtype.
                                objectSaveData.WriteFieldsGuidRemap(obj);

                                // Public Callback.
                                specialSerializedReflectionInfo.InvokeOnSavegameDeserialize(obj);

                                return obj;
                            }, elementType, GetElementCount(value));
                        }
                    }
                    
                    // A null stored value sets the field to null.
                    field.SetValue(obj, value);
                }
            }
        }
        
        /// <summary>
        /// Private helper function that helps to reconstruct either single objects, or arrays, lists, depending on the flags set.
        /// This data can then be assigned via reflection to an object instance.
        /// </summary>
        /// <param name="fieldType"></param>
        /// <param name="lambda"></param>
        /// <param name="elementType"></param>
        /// <param name="elementCount"></param>
        /// <returns></returns>
        private object SingleArrayListHelper<T>(FieldType fieldType, Func<int, T> lambda, Type elementType, int elementCount = 0)
        {
            // Regular calls the lambda once with index 0 and ignores elementCount.
            switch (fieldType)
            {
                case FieldType.Regular:
                {
                    return lambda.Invoke(0);
                }

                case FieldType.Array:
                {
                    // Elements are first collected as T[] and then copied into an array of the
                    // exact element type, because T may be object or a base type while the field
                    // needs the element type; Array.Copy throws if an element cannot be stored.
                    // This path does not catch exceptions from the lambda.
                    var fieldArray = new T[elementCount];

                    for (var i = 0; i < elementCount; i++)
                    {
                        fieldArray[i] = lambda.Invoke(i);
                    }
                        
                    var reconstructedArray = Array.CreateInstance(elementType, fieldArray.Length);
                    
                    Array.Copy(fieldArray, reconstructedArray, fieldArray.Length);

                    return reconstructedArray;
                }

                case FieldType.List:
                {
                    // Here each element is guarded, so a failing element is logged and left out:
                    // five elements with the third throwing give a four-element list.
                    var typedList = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(elementType!));

                    for (var i = 0; i < elementCount; i++)
                    {
                        try
                        {
                            typedList.Add(lambda.Invoke(i));
                        }
                        catch (Exception e)
                        {
                            Debug.LogException(e);
                        }
                    }

                    return typedList;
                }
            }

            // Only reached for values outside the FieldType enum.
            Debug.LogError("SingleArrayListHelper unknown problem (this should never ever happen, if it does something went REALLY wrong).");
            
            return null;
        }

        /// <summary>
        /// Private write helper method that writes (potentially buries in array or list) serialized entity references.
        /// </summary>
        /// <param name="fieldType"></param>
        /// <param name="val"></param>
        /// <param name="entityReflectionInfo"></param>
        /// <param name="targetField"></param>
        /// <returns></returns>
        private object WriteEntityHelper(FieldType fieldType, object val, EntityReflectionInfo entityReflectionInfo, FieldInfo targetField = null)
        {
            // A null stored value leaves the field null.
            if (Utils.IsNull(val)) return null;
            
            // Entity targets must be MonoBehaviour types or interfaces; anything else is logged
            // and set to null.
            if (typeof(MonoBehaviour).IsAssignableFrom(entityReflectionInfo.type) || entityReflectionInfo.type.IsInterface)
            {
                if (entityReflectionInfo == null)
                {
                    Debug.LogError("Cannot save entity component link for " + val + "! No reflected entity type found! Skipping!");
                    return null;
                }

                return SingleArrayListHelper(fieldType, index =>
                {
                    // ReadEntityHelper stores arrays as List<Guid> too, so both collection kinds
                    // index a list.
                    var targetGuid = fieldType switch
                    {
                        FieldType.Regular => (Guid)val,
                        FieldType.Array => ((List<Guid>)val)[index],
                        FieldType.List => ((List<Guid>)val)[index],
                        _ => default
                    };
                    
                    if (!GuidMapper.instance.TryGetObjectByGUID(targetGuid, out var remapped))
                    {
                        // Guid.Empty is what ReadEntityHelper stores for a null or
                        // non-MonoBehaviour reference, so it silently becomes null; any other miss
                        // is logged and whatever the lookup returned is used.
                        if (targetGuid == default) return null;

                        Debug.LogError($"Guid remapping failed for guid {targetGuid} on type {entityReflectionInfo.type} on field " +
                                       (targetField != null ? targetField.Name : "NULL!?!?!"));
                    }

                    return remapped;
                }, entityReflectionInfo.type, GetElementCount(val));
            }
            
            Debug.LogError("Entity components need to derive from monobehaviour!");
            return null;
        }
        
        /// <summary>
        /// Private read helper method that reads (potentially buries in array or list) serialized entity references.
        /// </summary>
        /// <param name="fieldType"></param>
        /// <param name="val"></param>
        /// <param name="entityTypeReflectionInfo"></param>
        /// <returns></returns>
        private object ReadEntityHelper(FieldType fieldType, object val, EntityReflectionInfo entityTypeReflectionInfo)
        {
            // Arrays and lists are both stored as List<Guid>, which is the form WriteEntityHelper
            // reads back.
            return SingleArrayListHelper(fieldType == FieldType.Regular ?
                FieldType.Regular : FieldType.List, index =>
            {
                var obj = fieldType == FieldType.Regular ? val : fieldType == FieldType.Array ? ((Array)val).GetValue(index) : ((IList)val)[index];

                // Store the entity as GUID. We remap the entity on load-back and assign it back.
                if(obj is MonoBehaviour mb)
                {
                    // References are stored as GUIDs, because object identity does not survive a
                    // save; WriteEntityHelper maps them back to live objects on load.
                    return GuidMapper.instance.GetGUIDForObject(obj);
                }

                Debug.LogError("Entity needs to derive from monobehaviour! Type that does not derive from monobehaviour (this might or might not be harmfull): " + (obj != null ? obj.GetType().ToString() : "NULL"));
                // Guid.Empty marks a missing reference and is restored as null without an error.
                return Guid.Empty;
            }, typeof(Guid), GetElementCount(val));
        }
        
        /// <summary>
        /// Private write helper method that writes (potentially buries in array or list) serialized entity component references.
        /// </summary>
        /// <param name="fieldType"></param>
        /// <param name="val"></param>
        /// <param name="entityComponentReflectionInfo"></param>
        /// <param name="targetField"></param>
        /// <returns></returns>
        private object WriteEntityComponentHelper(FieldType fieldType, object val, EntityComponentReflectionInfo entityComponentReflectionInfo, FieldInfo targetField = null)
        {
            if (Utils.IsNull(val)) return null;
            
            if (typeof(MonoBehaviour).IsAssignableFrom(entityComponentReflectionInfo.type) || entityComponentReflectionInfo.type.IsInterface)
            {
                if (entityComponentReflectionInfo == null)
                {
                    Debug.LogError("Cannot save entity component link for " + val + "! No reflected entity type found! Skipping!");
                    return null;
                }
                
                return SingleArrayListHelper(fieldType, index =>
                {
                    var targetGuid = default(Guid);
                    targetGuid = fieldType switch
                    {
                        FieldType.Regular => (Guid)val,
                        FieldType.List => ((List<Guid>)val)[index],
                        FieldType.Array => ((List<Guid>)val)[index],
                        _ => targetGuid
                    };
                    
                    // Unlike entity references, a failed lookup is always logged here, including
                    // for Guid.Empty.
                    if (!GuidMapper.instance.TryGetObjectByGUID(targetGuid, out var remapped))
                    {
                        Debug.LogError($"Guid remapping failed for guid {val} on type {targetField?.DeclaringType} on field {targetField?.Name}");
                    }
                    
                    // Only MonoBehaviour results are assigned; anything else, a failed lookup
                    // included, leaves a null slot.
                    if (remapped is MonoBehaviour b)
                    {
                        return remapped;
                    }
                    
                    Debug.LogError($"Guid remapping for component returned object not deriving from MonoBehaviour: {remapped} on field " + (targetField != null ? targetField.Name : "NULL!?!?!"));
                    return null;
                }, entityComponentReflectionInfo.type, GetElementCount(val));
            }
            
            Debug.LogError("Entity components need to derive from monobehaviour!");
            return null;
        }
        
        /// <summary>
        /// Private read helper method that reads (potentially buries in array or list) serialized entity component references.
        /// </summary>
        /// <param name="fieldType"></param>
        /// <param name="val"></param>
        /// <param name="entityComponentReflectionInfo"></param>
        /// <returns></returns>
        private object ReadEntityComponentHelper(FieldType fieldType, object val, EntityComponentReflectionInfo entityComponentReflectionInfo)
        {
            // Arrays and lists are both stored as List<Guid>, which WriteEntityComponentHelper
            // reads back by index.
            return SingleArrayListHelper(fieldType == FieldType.Regular ?
                FieldType.Regular : FieldType.List, index =>
            {
                var obj = fieldType == FieldType.Regular ? val : fieldType == FieldType.Array ? ((Array)val).GetValue(index) : ((IList)val)[index];
                
                // Store the entity as GUID. We remap the entity on load-back and assign it back.
                if(obj is MonoBehaviour)
                {
                    return GuidMapper.instance.GetGUIDForObject(obj);
                }

                Debug.LogError("Entity components need to derive from monobehaviour! Type that does not derive from monobehaviour: " + (obj != null ? obj.GetType().ToString() : "NULL"));
                // Guid.Empty marks a missing component and comes back as a logged failure and a
                // null slot on load.
                return Guid.Empty;
            }, typeof(Guid), GetElementCount(val));
        }
    }
}
