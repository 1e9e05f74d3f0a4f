/*
 * Keeps a registry of game data assets: a serialized list of objects, plus lookup indexes by type,
 * by group and type, by type and name, and by category, which registration and deregistration keep
 * in step. Each object is indexed under its own class and under every base class down to, but not
 * including, MonoBehaviour, ScriptableObject or UnityEngine.Object. The instance property loads
 * the asset from Resources, and in play mode it hands out an instantiated copy so that
 * registrations at runtime leave the asset itself untouched. OnGameDataLoaded then calls every
 * listener object in ascending attribute order, and Validate reports GameObjects, null entries and
 * duplicates by their list index.
 */
using System.Collections.Generic;
using System;
using System.IO;
using System.Linq;
using UnityEngine;

namespace ProjectAutomata
{

public class GameData : ScriptableObject
{
  /// <summary>
  /// The path given to Resources.Load for the registry asset.
  /// </summary>
  const string resourcesPath = "GDB";
  /// <summary>
  /// The group used for objects that don't implement IGameDataObject or that report a null group
  /// name.
  /// </summary>
  const string standardGroup = "STD";

  /// <summary>
  /// One finding from Validate; objectIndex is the position in objects that the finding refers to.
  /// </summary>
  public struct ValidationError
  {
    public ValidationErrorType type;
    public string message;
    public int objectIndex;

    public ValidationError(ValidationErrorType type, string message, int objectIndex)
    {
      this.type = type;
      this.message = message;
      this.objectIndex = objectIndex;
    }
  }

  public enum ValidationErrorType
  {
    WARNING,
    ERROR
  }

  /// <summary>
  /// Only this list is stored in the asset; the dictionaries below are filled from it by
  /// Initialize.
  /// </summary>
  public List<UnityEngine.Object> objects;
  /// <summary>
  /// Each type in an object's class chain maps to every object of it, so a query for a base class
  /// also returns its subclasses.
  /// </summary>
  Dictionary<Type, List<UnityEngine.Object>> typeMap = new Dictionary<Type, List<UnityEngine.Object>>();
  Dictionary<string, Dictionary<Type, List<UnityEngine.Object>>> groupMap = new Dictionary<string, Dictionary<Type, List<UnityEngine.Object>>>();
  /// <summary>
  /// Per type, each name maps to one object, so two objects that share a name and a type in their
  /// chains make Dictionary.Add throw.
  /// </summary>
  Dictionary<Type, Dictionary<string, UnityEngine.Object>> nameMap = new Dictionary<Type, Dictionary<string, UnityEngine.Object>>();
  Dictionary<DataCategory, List<UnityEngine.Object>> categoryMap = new Dictionary<DataCategory, List<UnityEngine.Object>>();
  /// <summary>
  /// Objects that RegisterObjectNameOnly has added to nameMap and objects; they stay here until
  /// FlushNameOnlyObjects indexes them fully.
  /// </summary>
  List<UnityEngine.Object> nameOnlyObjects = new List<UnityEngine.Object>();
  /// <summary>
  /// Holds only the objects that were listed when Initialize ran.
  /// </summary>
  HashSet<UnityEngine.Object> _builtInAssets = new HashSet<UnityEngine.Object>();


  public void Validate(List<ValidationError> errors)
  {
    for (int i = 0; i < objects.Count; i++)
    {
      var obj = objects[i];
      // game objects
      if (obj is GameObject)
        errors.Add(new ValidationError(ValidationErrorType.WARNING, "GameObject found in GameData", i));

      // nulls
      if (obj == null)
        errors.Add(new ValidationError(ValidationErrorType.ERROR, "Null reference found in GameData", i));

      // duplicates
      var cnt = objects.Where(o => ReferenceEquals(o, obj)).Count();
      // ReferenceEquals also matches null with null, so several null entries each get a duplicate
      // error as well as a null error, and a reference listed twice yields two errors.
      if (cnt > 1)
        errors.Add(new ValidationError(ValidationErrorType.ERROR, "Duplicate in GameData", i));
    }
  }

  static GameData _instance;
  static GameData _assetRef;

  public static GameData instance
  {
    get
    {
      // The asset is loaded and indexed once, on first access, and it is reused after that.
      if (Utils.IsNull(_assetRef))
      {
        _assetRef = Resources.Load<GameData>(resourcesPath);
        if (Utils.IsNull(_assetRef))
        {
          Debug.LogError("FATAL ERROR! GameData asset not found! The game will not run :<");
        }

        _assetRef.Initialize();
      }

      if (Application.isPlaying)
      {
        if (Utils.IsNull(_instance))
        {
          // Instantiate copies the serialized objects list, but the new copy starts with empty
          // maps, so it needs its own Initialize.
          _instance = GameObject.Instantiate(_assetRef);
          _instance.Initialize();
        }
        return _instance;

      }

      // Outside play mode the loaded asset itself is returned, so registrations made then change
      // it directly.
      return _assetRef;
    }
  }
  
  /// <summary>
  /// Dictionary.Add in nameMap means that indexing the same objects twice throws on duplicate
  /// names.
  /// </summary>
  void Initialize()
  {
    foreach (var obj in objects)
    {
      _RegisterObject(obj);
      _builtInAssets.Add(obj);
    }
  }

  /// <summary>
  /// Objects added here are indexed fully but are not marked as built-in.
  /// </summary>
  public void RegisterObject(UnityEngine.Object obj)
  {
    objects.Add(obj);
    _RegisterObject(obj);
  }

  /// <summary>
  /// The object becomes findable through GetAsset and TryGetAsset but stays out of the type, group
  /// and category indexes until it is flushed.
  /// </summary>
  public void RegisterObjectNameOnly(UnityEngine.Object obj)
  {
    nameOnlyObjects.Add(obj);
    objects.Add(obj);

    var types = ListPool<System.Type>.Get();
    DetectTypeMapping(obj, types);
    foreach (var type in types)
    {
      nameMap.GetSafe(type).Add(obj.name, obj);
    }
    ListPool<Type>.Return(types);
  }

  /// <summary>
  /// Each pending object's name entries and list entry are removed first, because RegisterObject
  /// adds both again and nameMap.Add would throw on the name that is still there.
  /// </summary>
  public void FlushNameOnlyObjects()
  {
    foreach (var obj in nameOnlyObjects)
    {
      objects.Remove(obj);
      var types = ListPool<System.Type>.Get();
      DetectTypeMapping(obj, types);
      foreach (var type in types)
      {
        nameMap.GetSafe(type).Remove(obj.name);
      }
      ListPool<Type>.Return(types);
      RegisterObject(obj);
    }
    
    nameOnlyObjects.Clear();
  }

  /// <summary>
  /// Null or unlisted objects are logged and ignored instead of throwing.
  /// </summary>
  public void DeregisterObject(UnityEngine.Object obj)
  {
    if (obj == null || !objects.Contains(obj))
    {
      Debug.LogError("Tried to deregister invalid game data object: " + obj);
      return;
    }

    objects.Remove(obj);
    _DeregisterObject(obj);
  }

  /// <summary>
  /// Objects without IGameDataObject get the standard group and no category; types is taken from
  /// ListPool when it is null, and the caller returns it.
  /// </summary>
  void GetObjectMappingInformation(UnityEngine.Object obj, out string groupName, out DataCategory category, ref List<Type> types)
  {
    groupName = null;
    category = null;
    if (obj is IGameDataObject)
    {
      groupName = (obj as IGameDataObject).groupName;
      category = (obj as IGameDataObject).category;
    }

    if (ReferenceEquals(groupName, null))
      groupName = standardGroup;

    ListPool<Type>.GetIfNull(ref types);
            
    DetectTypeMapping(obj, types);
  }

  /// <summary>
  /// Entries are found by the object's current group, category and name, so these must still match
  /// what they were at registration for every entry to be removed.
  /// </summary>
  void _DeregisterObject(UnityEngine.Object obj)
  {
    string groupName;
    DataCategory category;
    List<Type> types = null;

    GetObjectMappingInformation(obj, out groupName, out category, ref types);

    foreach (var type in types)
      typeMap.GetSafe(type).Remove(obj);

    if (!ReferenceEquals(groupName, null))
      foreach (var type in types)
        groupMap.GetSafe(groupName).GetSafe(type).Remove(obj);

    foreach (var type in types)
      nameMap.GetSafe(type).Remove(obj.name);

    if (!ReferenceEquals(category, null))
      categoryMap.GetSafe(category).Remove(obj);

    ListPool<Type>.Return(types);
  }

  /// <summary>
  /// If nameMap.Add throws on a duplicate name, the type and group entries added just before it
  /// remain.
  /// </summary>
  void _RegisterObject(UnityEngine.Object obj)
  {
    string groupName;
    DataCategory category;
    List<Type> types = null;

    GetObjectMappingInformation(obj, out groupName, out category, ref types);

    foreach (var type in types)
      typeMap.GetSafe(type).Add(obj);

    if (!ReferenceEquals(groupName, null))
      foreach (var type in types)
        groupMap.GetSafe(groupName).GetSafe(type).Add(obj);

    foreach (var type in types)
      nameMap.GetSafe(type).Add(obj.name, obj);

    if (!ReferenceEquals(category, null))
      categoryMap.GetSafe(category).Add(obj);

    ListPool<Type>.Return(types);
  }

  /// <summary>
  /// Walks from the runtime class up through BaseType and appends to the given list without
  /// clearing it; for class B : A : ScriptableObject the result is [B, A].
  /// </summary>
  List<System.Type> DetectTypeMapping(UnityEngine.Object obj, List<System.Type> preAlloc = null)
  {
    // Unity's overloaded == also treats a destroyed object as null here.
    if (obj == null)
      throw new System.NullReferenceException("Cannot detect type mappings for object that is null!");
      
    ListPool<System.Type>.GetIfNull(ref preAlloc);

    var type = obj.GetType();

    while (type != null && type != typeof(MonoBehaviour) && 
            type != typeof(ScriptableObject) && type != typeof(UnityEngine.Object))
    {
      preAlloc.Add(type);
      type = type.BaseType;
    }

    return preAlloc;
  }

  /// <summary>
  /// Re-files an object whose category or group has changed: it is removed from every category list
  /// and from every group's lists for its types, then added under its current values. The type and
  /// name indexes are left as they are.
  /// </summary>
  public void UpdateObjectCategory<T>(T obj) where T : UnityEngine.Object, IGameDataObject
  {
    var types = DetectTypeMapping(obj);

    // remove the object from every category it's registered in
    foreach (var kvp in categoryMap)
    {
      var collection = kvp.Value;
      collection.Remove(obj);
    }

    if (obj.category)
      categoryMap.GetSafe(obj.category).Add(obj);


    foreach (var type in types)
    {
      // remove the object from every group it's registered in
      foreach (var kvp in groupMap)
      {
        var groupDict = kvp.Value;
        groupDict.GetSafe(type).Remove(obj);
      }

      // A null group name files the object under the standard group, as registration does.
      groupMap.GetSafe(obj.groupName ?? standardGroup).GetSafe(type).Add(obj);
    }

    // No list was passed to DetectTypeMapping, so it took this one from ListPool, and it goes back
    // here.
    ListPool<System.Type>.Return(types);
  }

  /// <summary>
  /// Objects registered after Initialize, including flushed name-only objects, return false here.
  /// </summary>
  public bool IsBuiltInAsset(UnityEngine.Object obj)
  {
    return _builtInAssets.Contains(obj);
  }

  public ReadOnlyList<UnityEngine.Object> GetAssetsRO(System.Type type)
  {
    return new ReadOnlyList<UnityEngine.Object>(typeMap.GetSafe(type));
  }

  public ReadOnlyList<UnityEngine.Object> GetAssetsRO(System.Type type, string groupName)
  {
    return new ReadOnlyList<UnityEngine.Object>(groupMap.GetSafe(groupName).GetSafe(type));
  }

  public ReadOnlyList<UnityEngine.Object> GetAssetsRO(DataCategory category)
  {
    return new ReadOnlyList<UnityEngine.Object>(categoryMap.GetSafe(category));
  }
  
  /// <summary>
  /// Appends to preAlloc, or to a pooled list when none is given, without clearing it; an unknown
  /// type returns the list with nothing added.
  /// </summary>
  public List<UnityEngine.Object> GetAssets(Type type, List<UnityEngine.Object> preAlloc = null)
  {
    ListPool<UnityEngine.Object>.GetIfNull(ref preAlloc);
    List<UnityEngine.Object> objects = null;
    if (!typeMap.TryGetValue(type, out objects))
      return preAlloc;

    foreach (var obj in objects)
    {
      if (type.IsAssignableFrom(obj.GetType()))
        preAlloc.Add(obj);
    }
    return preAlloc;
  }

  /// <summary>
  /// The as T cast can't fail here, since typeMap[typeof(T)] holds only objects whose class chain
  /// includes T.
  /// </summary>
  public List<T> GetAssets<T>(List<T> preAlloc = null) where T : UnityEngine.Object
  {
    ListPool<T>.GetIfNull(ref preAlloc);
    List<UnityEngine.Object> objects = null;
    if (!typeMap.TryGetValue(typeof(T), out objects))
      return preAlloc;

    foreach (var obj in objects)
      preAlloc.Add(obj as T);

    return preAlloc;
  }

  /// <summary>
  /// An unknown group, or a type missing from that group, returns preAlloc with nothing added.
  /// </summary>
  public List<T> GetAssets<T>(string groupName, List<T> preAlloc = null) where T : UnityEngine.Object
  {
    ListPool<T>.GetIfNull(ref preAlloc);
    Dictionary<Type, List<UnityEngine.Object>> groupDict = null;
    if (!groupMap.TryGetValue(groupName, out groupDict))
      return preAlloc;

    List<UnityEngine.Object> objects = null;
    if (groupDict.TryGetValue(typeof(T), out objects))
    {
      foreach (var obj in objects)
        preAlloc.Add(obj as T);
    }

    return preAlloc;
  }

  public List<UnityEngine.Object> GetAssets(System.Type type, string groupName, List<UnityEngine.Object> preAlloc = null)
  {
    ListPool<UnityEngine.Object>.GetIfNull(ref preAlloc);
    Dictionary<Type, List<UnityEngine.Object>> groupDict = null;
    if (!groupMap.TryGetValue(groupName, out groupDict))
      return preAlloc;

    List<UnityEngine.Object> objects = null;
    if (groupDict.TryGetValue(type, out objects))
    {
      foreach (var obj in objects)
        preAlloc.Add(obj);
    }

    return preAlloc;
  }

  /// <summary>
  /// Category lists mix types, so entries are filtered with is T.
  /// </summary>
  public List<T> GetAssets<T>(DataCategory category, List<T> preAlloc = null) where T : UnityEngine.Object, IGameDataObject
  {
    ListPool<T>.GetIfNull(ref preAlloc);
    List<UnityEngine.Object> objects = null;
    if (categoryMap.TryGetValue(category, out objects))
    {
      foreach (var obj in objects)
        if (obj is T)
          preAlloc.Add(obj as T);
    }

    return preAlloc;
  }

  /// <summary>
  /// An unknown type or name gives null rather than throwing.
  /// </summary>
  public UnityEngine.Object GetAsset(Type type, string name)
  {
    Dictionary<string, UnityEngine.Object> assetDict = null;
    if (!nameMap.TryGetValue(type, out assetDict))
      return null;

    UnityEngine.Object asset = null;
    if (!assetDict.TryGetValue(name, out asset))
      return null;

    return asset;
  }

  public T GetAsset<T>(string name) where T : UnityEngine.Object
  {
    Dictionary<string, UnityEngine.Object> assetDict = null;
    if (!nameMap.TryGetValue(typeof(T), out assetDict))
      return null;

    UnityEngine.Object asset = null;
    if (!assetDict.TryGetValue(name, out asset))
      return null;

    return asset as T;
  }

  /// <summary>
  /// The return converts asset to bool through UnityEngine.Object, so it is false for a null result
  /// or a failed cast.
  /// </summary>
  public bool TryGetAsset<T>(string name, out T asset) where T : UnityEngine.Object
  {
    Dictionary<string, UnityEngine.Object> assetDict = null;
    if (!nameMap.TryGetValue(typeof(T), out assetDict))
    {
      asset = null;
      return false;
    }

    UnityEngine.Object _asset = null;
    if (!assetDict.TryGetValue(name, out _asset))
    {
      asset = null;
      return false;
    }

    asset = _asset as T;
    return asset;
  }

  /// <summary>
  /// The name string is consumed even when the lookup fails, so the reader is left positioned after
  /// it; a null or empty name gives false without searching.
  /// </summary>
  public bool TryGetAsset<T>(BinaryReader reader, out T asset) where T : UnityEngine.Object
  {
    string name = reader.ReadString();

    if (string.IsNullOrEmpty(name))
    {
      asset = null;
      return false;
    }

    Dictionary<string, UnityEngine.Object> assetDict = null;
    if (!nameMap.TryGetValue(typeof(T), out assetDict))
    {
      asset = null;
      return false;
    }

    UnityEngine.Object _asset = null;
    if (!assetDict.TryGetValue(name, out _asset))
    {
      asset = null;
      return false;
    }

    asset = _asset as T;
    return asset;
  }

  /// <summary>
  /// As with TryGetAsset, the name is read before the lookup, so the reader advances either way.
  /// </summary>
  public T GetAsset<T>(BinaryReader reader) where T : UnityEngine.Object
  {
    string name = reader.ReadString();

    if (string.IsNullOrEmpty(name))
    {
      return null;
    }

    return GetAsset<T>(name);
  }

  /// <summary>
  /// Reads GameDataLoadedListenerAttribute from the class or its bases, and classes without it
  /// count as 0; for example, Formula's int.MinValue sorts before any listener at 0.
  /// </summary>
  int CompareListeners(IGameDataLoadedListener x, IGameDataLoadedListener y)
  {
    var attrType = typeof(GameDataLoadedListenerAttribute);

    var attrX = x.GetType().GetCustomAttributes(attrType, true).FirstOrDefault() as GameDataLoadedListenerAttribute;
    var attrY = y.GetType().GetCustomAttributes(attrType, true).FirstOrDefault() as GameDataLoadedListenerAttribute;

    int orderX = attrX?.executionOrder ?? 0;
    int orderY = attrY?.executionOrder ?? 0;

    return orderX.CompareTo(orderY);
  }

  /// <summary>
  /// List.Sort is not stable, so listeners that share an order value have no fixed order relative
  /// to each other.
  /// </summary>
  public void OnGameDataLoaded()
  {
    var listeners = ListPool<IGameDataLoadedListener>.Get();
    try
    {
      foreach (var obj in objects)
      {
        var listener = obj as IGameDataLoadedListener;
        if (listener != null)
        {
          listeners.Add(listener);
        }
      }
      listeners.Sort(CompareListeners);

      foreach (var listener in listeners)
      {
        // A listener that throws is logged and the remaining listeners still run.
        try
        {
          listener.OnGameDataLoaded();
        }
        catch (Exception e)
        {
          // Unity objects are reported by their asset name, and other listeners by their type
          // name.
          string objName = (listener as UnityEngine.Object)?.name ?? listener.GetType().Name;
          Debug.LogError(string.Format("Error while invoking {0} on '{1}':", typeof(IGameDataLoadedListener), objName));
          Debug.LogException(e);
        }
      }
    }
    finally
    {
      // The pooled list goes back even if collecting or sorting throws.
      ListPool<IGameDataLoadedListener>.Return(listeners);
    }
  }
}

}
