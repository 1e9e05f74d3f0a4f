/*
 * Upgrades loaded savegame records in place. The helpers edit the reflected-field dictionaries of
 * object, component and manager records, add, remove or swap entity components, rewrite tech tree
 * unlock states, and rewrite length-prefixed binary collections. Fields are found through GetField
 * by declaring type and name, so each field helper is generic over the type that owns the field.
 * Component and entity lists are arrays, so each add or remove builds a new array and assigns it
 * back to the record.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
namespace ProjectAutomata {
public static class SavegameUpdaterUtility
{
	/// <summary>
	/// Overwrites any value already stored; the name check only rejects a field that TObject does
	/// not have.
	/// </summary>
	public static void AddField<TObject>(ObjectSaveData data, string fieldName, object value)
	{
		var field = GetField<TObject>(fieldName);
		if (field == null)
		{
			ThrowFieldExcepton<TObject>(fieldName);
		}

		data.serializedFields[field] = value;
	}

	public static bool RemoveField<TObject>(ObjectSaveData data, string fieldName)
	{
		var field = GetField<TObject>(fieldName);
		if (field == null)
		{
			ThrowFieldExcepton<TObject>(fieldName);
		}

		// Returns false when the record held no value for a field that does exist.
		return data.serializedFields.Remove(field);
	}

	public static void SetField<TObject>(ObjectSaveData data, string fieldName, object value)
	{
		var field = GetField<TObject>(fieldName);
		data.serializedFields[field] = value;
	}

	public static TValue ReadField<TObject, TValue>(ObjectSaveData data, string fieldName)
	{
		// The found flag is dropped, so a missing or null value yields default(TValue), e.g. 0 for
		// int.
		_ = TryReadField<TObject, TValue>(data, fieldName, out var value);
		return value;
	}

	public static bool TryReadField<TObject, TValue>(ObjectSaveData data, string fieldName, out TValue value)
	{
		value = default;
		var field = GetField<TObject>(fieldName);
		if (field == null)
		{
			ThrowFieldExcepton<TObject>(fieldName);
		}

		// A stored null counts as missing, so the out value stays at its default.
		if (!data.serializedFields.TryGetValue(field, out var objValue) || objValue == null)
		{
			return false;
		}

		// This is an unboxing cast, so a boxed value must match TValue exactly, e.g. a stored int
		// read as long throws InvalidCastException.
		value = (TValue)objValue;
		return true;
	}

	/// <summary>
	/// Example: a stored int 5 changed to float is written back under the same field as 5f; an
	/// absent value is converted from default(TOldValue).
	/// </summary>
	public static TNewValue ChangeFieldType<TObject, TOldValue, TNewValue>(ObjectSaveData data, string fieldName)
	{
		var oldValue = ReadField<TObject, TOldValue>(data, fieldName);
		var newValue = (TNewValue)Convert.ChangeType(oldValue, typeof(TNewValue));

		AddField<TObject>(data, fieldName, newValue);
		return newValue;
	}

	public static bool HasComponent(EntitySaveData entity, Type componentType)
	{
		// Matches the exact type only; a component whose type derives from componentType is not
		// counted.
		return Array.Find(
			entity.components,
			component => component.objectType == componentType) != null;
	}

	public static EntityComponentSaveData AddComponent(
		EntitySaveData entity,
		Type componentType)
	{
		EntityComponentSaveData componentData = new()
		{
			guid = Guid.NewGuid(),
			objectType = componentType,
			serializedFields = new Dictionary<FieldInfo, object>(),
		};

		List<EntityComponentSaveData> componentDatas = entity.components.ToList();
		componentDatas.Add(componentData);
		entity.components = componentDatas.ToArray();

		return componentData;
	}

	public static EntityComponentSaveData RemoveComponent(
		EntitySaveData entity,
		Type componentType)
	{
		// Only the first component of that type is removed; returns null when there is none.
		var componentData = entity.components.FirstOrDefault(component => component.objectType == componentType);
		if (componentData != null)
		{
			List<EntityComponentSaveData> componentDatas = entity.components.ToList();
			componentDatas.Remove(componentData);
			entity.components = componentDatas.ToArray();
		}

		return componentData;
	}

	public static EntityComponentSaveData ReplaceComponent(
		EntitySaveData entity,
		Type toReplace,
		Type replaceWith)
	{
		var oldComponent = RemoveComponent(entity, toReplace);
		var newComponent = AddComponent(entity, replaceWith);

		// keep guid to preserve existing components referring to this one
		newComponent.guid = oldComponent.guid;

		// copy serialized fields

		foreach (var kv in oldComponent.serializedFields)
		{
			// Keys are the old type's FieldInfo objects and are copied unchanged into the new
			// component's empty dictionary.
			newComponent.serializedFields[kv.Key] = kv.Value;
		}
		return newComponent;
	}

	public static void RemoveUnlock(EntityComponentSaveData data, string unlockName)
	{
		// Reads the private TechTreeAgent field that maps unlock identifiers to their unlocked
		// flag; names are matched case-insensitively.
		var field = typeof(TechTreeAgent).GetField("_saveUnlockStates", BindingFlags.NonPublic | BindingFlags.Instance);
		var unlockStates = ((Dictionary<SavegamePrefabIdentifier, bool>)data.serializedFields[field]).ToList();
		unlockStates.RemoveAll(kv => string.Compare(kv.Key.name, unlockName, StringComparison.OrdinalIgnoreCase) == 0);

		// The filtered pairs are built into a new dictionary that replaces the stored one.
		data.serializedFields[field] = unlockStates.ToDictionary(x => x.Key, x => x.Value);
	}

	public static void RenameUnlock(EntityComponentSaveData data, string oldName, string newName)
	{
		var field = typeof(TechTreeAgent).GetField("_saveUnlockStates", BindingFlags.NonPublic | BindingFlags.Instance);
		var unlockStates = ((Dictionary<SavegamePrefabIdentifier, bool>)data.serializedFields[field]).ToList();
		var state = unlockStates.FirstOrDefault(kv => string.Compare(kv.Key.name, oldName, StringComparison.OrdinalIgnoreCase) == 0);
		// A default KeyValuePair has a null Key, which means no unlock had the old name; the data
		// is then left unchanged.
		if (state.Key == null)
		{
			return;
		}

		unlockStates.RemoveAll(kv => string.Compare(kv.Key.name, oldName, StringComparison.OrdinalIgnoreCase) == 0);

		// If no TechTreeUnlock asset has the new name, the old entry is still removed and nothing
		// replaces it.
		if (GameData.instance.TryGetAsset<TechTreeUnlock>(newName, out var unlock))
		{
			var newState = new KeyValuePair<SavegamePrefabIdentifier, bool>(SavegamePrefabIdentifier.Create(unlock), state.Value);
			unlockStates.Add(newState);
		}

		data.serializedFields[field] = unlockStates.ToDictionary(kv => kv.Key, kv => kv.Value);
	}

	public static void ClearResearchData(EntityComponentSaveData data)
	{
		// The research state is a nested record in TechTreeAgent's _research field; its queue and
		// progress blobs are each reset to a 4-byte zero count.
		var agentData = ReadField<TechTreeAgent, ObjectSaveData>(data, "_research");
		ClearSavegameCollection32<TechTreeAgentResearchState>(agentData, "_queue");
		ClearSavegameCollection32<TechTreeAgentResearchState>(agentData, "_researchProgress");
	}

	/// <summary>
	/// Decodes a blob laid out as an Int32 count followed by that many elements, keeps the elements
	/// that elementFilter accepts, and re-encodes them behind the new count. elementReader and
	/// elementWriter must read and write the same per-element layout; e.g. a count of 3 with one
	/// rejected element is rewritten as a count of 2 followed by two elements.
	/// </summary>
	public static void FilterSavegameCollection<TObject, TElement>(
		string fieldName,
		ObjectSaveData data,
		Func<BinaryReader, TElement> elementReader,
		Func<TElement, bool> elementFilter,
		Action<BinaryWriter, TElement> elementWriter)
	{
		var field = GetField<TObject>(fieldName);

		var binaryData = (ObjectSaveData.FixedSerializationData)data.serializedFields[field];
		var items = new List<TElement>();
		using (var ms = new MemoryStream(binaryData.data))
		{
			using (var reader = new BinaryReader(ms))
			{
				int count = reader.ReadInt32();
				for (int i = 0; i < count; i++)
				{
					var item = elementReader(reader);
					if (elementFilter(item))
					{
						items.Add(item);
					}
				}
			}
		}

		using (var ms = new MemoryStream())
		{
			using (var writer = new BinaryWriter(ms))
			{
				writer.Write(items.Count);
				foreach (var item in items)
				{
					elementWriter(writer, item);
				}
			}

			// ToArray runs after the writer is disposed so that its buffered bytes are flushed;
			// MemoryStream.ToArray still works on a closed stream.
			binaryData.data = ms.ToArray();
		}
	}

	/// <summary>
	/// For collections with a 2-byte unsigned length prefix; the blob becomes that zero count
	/// alone, two bytes long.
	/// </summary>
	public static void ClearSavegameCollection16<TObject>(ObjectSaveData data, string fieldName)
	{
		var field = GetField<TObject>(fieldName);
		var binaryData = (ObjectSaveData.FixedSerializationData)data.serializedFields[field];
		using (var ms = new MemoryStream())
		{
			using (var writer = new BinaryWriter(ms))
			{
				writer.Write((ushort)0);
			}

			binaryData.data = ms.ToArray();
		}
	}

	public static void ClearSavegameCollection32<TObject>(ObjectSaveData data, string fieldName)
	{
		var field = GetField<TObject>(fieldName);
		var binaryData = (ObjectSaveData.FixedSerializationData)data.serializedFields[field];
		using (var ms = new MemoryStream())
		{
			using (var writer = new BinaryWriter(ms))
			{
				// Writes an Int32 zero, a 4-byte blob that the layout read by
				// FilterSavegameCollection treats as empty.
				writer.Write(0);
			}

			binaryData.data = ms.ToArray();
		}
	}

	public static FieldInfo GetField<TObject>(string fieldName)
	{
		return ReflectionHelper.GetFieldInfoFast(typeof(TObject), fieldName);
	}

	private static void ThrowFieldExcepton<TObject>(
		string fieldName)
	{
		throw new ArgumentException(string.Format("Field {0} not found on type {1}.", fieldName, typeof(TObject).FullName), "fieldName");
	}

	/// <summary>
	/// Creates a manager record with no entities; the callback can fill its fields before the
	/// record is stored, and any existing record for T is replaced.
	/// </summary>
	public static void AddManager<T>(
		Savegame savegame,
		Action<Dictionary<FieldInfo, object>> addSerializedFieldsCallback = null)
	{
		ManagerSaveData manager = new()
		{
			objectType = typeof(T),
			serializedFields = new Dictionary<FieldInfo, object>(),
			entities = new EntitySaveData[0],
		};

		addSerializedFieldsCallback?.Invoke(manager.serializedFields);

		savegame.managerSaveData[typeof(T)] = manager;
	}

	public static void RemoveBuildings(ManagerSaveData buildingManagerData, params string[] prefabs)
	{
		buildingManagerData.entities = buildingManagerData.entities.Where(x =>
		{
			// An entity is kept only if its constructor parameters include a prefab identifier
			// whose name is not in prefabs, so entities without an identifier are dropped too.
			var prefab = x.constructorParams.OfType<SavegamePrefabIdentifier>().FirstOrDefault();
			return prefab != null && Array.IndexOf(prefabs, prefab.name) == -1;
		}).ToArray();
	}

	public static void RemoveBuildings(ManagerSaveData buildingManagerData, List<EntitySaveData> removedBuildings, params string[] prefabs)
	{
		// Each dropped entity, including one without a prefab identifier, is added to
		// removedBuildings; ToArray runs the lazy Where, so each entity is tested once.
		buildingManagerData.entities = buildingManagerData.entities.Where(x =>
		{
			var prefab = x.constructorParams.OfType<SavegamePrefabIdentifier>().FirstOrDefault();

			if (prefab != null && Array.IndexOf(prefabs, prefab.name) == -1)
			{
				return true;
			}

			// removed by filter
			removedBuildings.Add(x);
			return false;
		}).ToArray();
	}

	public static void ClearManager(ManagerSaveData data)
	{
		data.entities = Array.Empty<EntitySaveData>();
	}

	public static void ClearPooledManager<T>(ManagerSaveData data)
	{
		// Resets both pooled lists to new empty lists.
		SetField<T>(data, "_savegameEntities", new List<ObjectSaveData>());
		SetField<T>(data, "_savegameIds", new List<ulong>());
	}
}
}
