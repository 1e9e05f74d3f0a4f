using System;

namespace ProjectAutomata {
	// This attribute is internal, do not use this in your code!
	// This is a generic base class!
	[System.AttributeUsage(System.AttributeTargets.Class |
		System.AttributeTargets.Interface,
		Inherited = true)]
	[Serializable]
	public class INTERNAL_SavegameSerializableAttribute : Attribute { 
	}

	// Use this attribute for all savegame serializable manager objects
	[Serializable]
	[System.AttributeUsage(System.AttributeTargets.Class |
		System.AttributeTargets.Interface,
		Inherited = true)]
	public class SavegameManagerObjectAttribute : INTERNAL_SavegameSerializableAttribute {
		/// <summary>
		/// Default 100 matches the fallback in SaveSystemReflection.GetTypeQueue for types with no
		/// recorded queue.
		/// </summary>
		public int queue = 100;
	}

	// Use this attribute for all savegame serializable entity objects
	[Serializable]
	[System.AttributeUsage(System.AttributeTargets.Class |
		System.AttributeTargets.Interface,
		Inherited = true)]
	public class SavegameEntityObjectAttribute : INTERNAL_SavegameSerializableAttribute {
	}

	// Use this attribute for all entity lists (only one)
	// Type needs to be `IList<EntityType>`! (subclassing is fine)
	[System.AttributeUsage(System.AttributeTargets.Field,
		Inherited = true)]
	[Serializable]
	public class SavegameEntityListAttribute : Attribute { 
	}


	// Use this attribute for all members which should be serialized (any class or struct)
	[System.AttributeUsage(System.AttributeTargets.Field,
		Inherited = true)]
	[Serializable]
	public class SavegameSerializedAttribute : Attribute {
		/// <summary>
		/// Per-field flag that the save system can read from this attribute.
		/// </summary>
		public bool isGameDataEntity = false;
	}

	// Use this attribute for the field which stores the parameters type for an entity constructor call
	[System.AttributeUsage(System.AttributeTargets.Field,
		Inherited = true)]
	[Serializable]
	public class SavegameConstructorParamsAttribute : Attribute {
	}

	// Use this attribute for all savegame serializable special objects
	[Serializable]
	[System.AttributeUsage(System.AttributeTargets.Class |
		System.AttributeTargets.Struct |
		System.AttributeTargets.Interface,
		Inherited = true)]
	public class SavegameSpecialSerializedAttribute : Attribute {
		public SavegameHandling handling;
		public Type serializedType;

		public SavegameSpecialSerializedAttribute() {
		}

		public SavegameSpecialSerializedAttribute(SavegameHandling handling, Type serializedType) {
			this.handling = handling;
			this.serializedType = serializedType;
		}
	}

	// Use this attribute for all savegame identifier constructors for entities
	[System.AttributeUsage(System.AttributeTargets.Method,
		Inherited = true)]
	[Serializable]
	public class SavegameEntityConstructorAttribute : Attribute {
	}

	// Use this attribute for all savegame serializable entity components
	[Serializable]
	[System.AttributeUsage(System.AttributeTargets.Class |
		System.AttributeTargets.Interface,
		Inherited = true)]
	public class SavegameEntityComponentAttribute : Attribute {
		public SavegameHandling saveHandling;
		public SavegameHandling loadHandling;

		public SavegameEntityComponentAttribute() {
		}

		public SavegameEntityComponentAttribute(SavegameHandling saveHandling, SavegameHandling loadHandling) {
			this.saveHandling = saveHandling;
			this.loadHandling = loadHandling;
		}
	}

	// How a savegame-marked type is handled: serialized on its own, or as a component of its entity or settlement prefab
	public enum SavegameHandling {
		Serialize,
		EntityComponentOwnedByEntityOrSettlementPrefab
	}

	// Use this attribute runtime gamedata objects
	[Serializable]
	[System.AttributeUsage(System.AttributeTargets.Class |
		System.AttributeTargets.Interface,
		Inherited = true)]
	public class SavegameGameDataObjectAttribute : Attribute {
		// The game data object type
		public string gameDataType;
	}
}
