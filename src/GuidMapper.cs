/*
 * Keeps a two-way mapping between objects and GUIDs so that object references can be stored in
 * binary streams as 16-byte identifiers. On save, Write gives a new GUID to each object not seen
 * before and writes Guid.Empty for null. On load, objects are registered under their stored GUIDs
 * with RegisterObjectByGUID, and Read or TryRead turn a stored GUID back into its object. State
 * lives in a lazily created shared instance, and Initialize clears it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using ProjectAutomata;
using Object = System.Object;

public class GuidMapper {
    private static GuidMapper _instance = null;
    public static GuidMapper instance { 
        get {
            if(_instance == null) {
                _instance = new GuidMapper();
            }
            return _instance;
        }
    }
    
    /// <summary>
    /// Every add goes to both dictionaries, so each object has one GUID and each GUID one object.
    /// </summary>
    private Dictionary<Guid, Object> guidMappings = new Dictionary<Guid, Object>();
    private Dictionary<Object, Guid> objMappings = new Dictionary<Object, Guid>();

    public GuidMapper() {
        Initialize();
    }

    /// Set up internal state.
    public void Initialize() {
        guidMappings = new Dictionary<Guid, Object>();
        objMappings = new Dictionary<Object, Guid>();
    }

    public Guid GetGUIDForObject(Object obj) {
        // do not check for null, the guid of null should always be 'Empty'
        if(!objMappings.TryGetValue(obj, out Guid guid)) {
            // A GUID is created only on the first request for an object, and later calls return
            // the same one.
            guid = Guid.NewGuid();
            // null's guid should never be added!
            guidMappings.Add(guid, obj);
            objMappings.Add(obj, guid); 
        }
        return guid;
    }

	public void Write(BinaryWriter writer, object obj) {
		Guid guid = obj != null ? GetGUIDForObject(obj) : Guid.Empty;
		writer.Write(guid.ToByteArray());
	}

    public void RegisterObjectByGUID(Guid guid, Object obj) {
        if(Utils.IsNull(obj)) {
            Debug.LogError("Registered null object to guid " + guid);
        }

        // When the GUID or the object is already mapped, the existing mapping is kept and the new
        // one is dropped after logging.
        if(guidMappings.ContainsKey(guid)) {
            Debug.LogError("Duplicate key registering detected! " + obj + " " + guid + " - hash: " + (obj != null ? obj.GetHashCode().ToString() : "null"));
            return;
        }
        if(objMappings.ContainsKey(obj)) {
            Debug.LogError("Duplicate object registering detected! " + obj + " " + guid + " - hash: " + (obj != null ? obj.GetHashCode().ToString() : "null") + " - registered guid: " + objMappings[obj]);
            return;
        }

        guidMappings.Add(guid, obj);
        objMappings.Add(obj, guid);
    }

    /// Try get an object by its GUID.
    public bool TryGetObjectByGUID<T>(Guid guid, out T o) {
        Object outObj = null;
        bool exists = guidMappings.TryGetValue(guid, out outObj);
        if(!exists) {
            o = default(T);
            return false;
        }

        // The cast throws InvalidCastException if the stored object is not a T.
        o = (T) outObj;
        return true;
    }

    public bool TryGetObjectByGUID(Guid guid, out Object o) {
        Object outObj = null;
        bool exists = guidMappings.TryGetValue(guid, out outObj);
        if(!exists) {
            o = null;
            return false;
        }

        o = outObj;
        return true;
    }

    public T GetObjectByGuid<T>(Guid guid) {
        T obj = default(T);
        TryGetObjectByGUID(guid, out obj);
        return obj;
    }

    public T Read<T>(BinaryReader reader) {
        byte[] bytes = reader.ReadBytes(16);
        Guid uGuid = new Guid(bytes);
        // Guid.Empty is the marker Write uses for null, so it maps to default(T) without a lookup.
        if(uGuid == Guid.Empty) return default(T); // returns null for reference types
        return GetObjectByGuid<T>(uGuid);
    }

    public bool TryRead<T>(BinaryReader reader, out T value) {
        byte[] bytes = reader.ReadBytes(16);
        Guid uGuid = new Guid(bytes);
        // Unlike Read, the null marker returns false here, so the return value alone doesn't tell
        // it apart from an unknown GUID.
        if(uGuid == Guid.Empty) {
            value = default(T);
            return false;
        }
        return TryGetObjectByGUID<T>(uGuid, out value);
    }
}
