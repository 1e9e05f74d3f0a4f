using System;
using System.Reflection;

namespace ProjectAutomata {
	/** class for storing reflection info */
	public class ReflectionInfo {
		/// <summary>
		/// The reflected type; ReflectMessages reads its hook methods, so it must be set first.
		/// </summary>
		public Type type;

		// The OnSavegameSerialize method found on `SavegameManagerObjectAttribute`
		// or `SavegameEntityObjectAttribute` classes
		public MethodInfo OnSavegameSerialize;

		// The OnSavegameDeserialize method found on `SavegameManagerObjectAttribute`
		// or `SavegameEntityObjectAttribute` classes
		public MethodInfo OnSavegameDeserialize;

		// The OnDeserializedEntities method found on `SavegameManagerObjectAttribute`
		// or `SavegameEntityObjectAttribute` classes
		public MethodInfo OnDeserializedEntities;

		// The AfterSavegameLoad method found on `SavegameManagerObjectAttribute`
		// or `SavegameEntityObjectAttribute` classes
		public MethodInfo AfterSavegameLoad;

		/// <summary>
		/// Hooks are found by name through public lookup only; non-public methods are not found,
		/// and an overloaded name makes GetMethod throw an ambiguity error. A missing hook stays
		/// null and its Invoke call below does nothing.
		/// </summary>
		public void ReflectMessages() {
			OnSavegameSerialize = type.GetMethod ("OnSavegameSerialize");
			OnSavegameDeserialize = type.GetMethod ("OnSavegameDeserialize");
			OnDeserializedEntities = type.GetMethod ("OnDeserializedEntities");
			AfterSavegameLoad = type.GetMethod ("AfterSavegameLoad");
		}

		/// <summary>
		/// Hooks take no parameters, so null is passed as the argument list.
		/// </summary>
		public void InvokeOnSavegameSerialize(object obj) {
			if (OnSavegameSerialize != null)
				OnSavegameSerialize.Invoke (obj, null);
		}
		public void InvokeOnSavegameDeserialize(object obj) {
			if (OnSavegameDeserialize != null)
				OnSavegameDeserialize.Invoke (obj, null);
		}
		/// <summary>
		/// The entity array is wrapped so it arrives as one object[] parameter instead of being
		/// spread into separate arguments.
		/// </summary>
		public void InvokeOnDeserializedEntities(object obj, object[] entities) {
			if (OnDeserializedEntities != null)
				OnDeserializedEntities.Invoke (obj, new object[] { entities });
		}
		public void InvokeAfterSavegameLoad(object obj) {
			if (AfterSavegameLoad != null)
				AfterSavegameLoad.Invoke (obj, null);
		}
	}

	/** base reflection info type for reflection info of classes using a certain attribute */
	public class GenericReflectionInfo<T> : ReflectionInfo where T : Attribute {
		public T attribute;
	}

	public class ManagerReflectionInfo : GenericReflectionInfo<SavegameManagerObjectAttribute>
	{
		// The entity list field, marked by `SavegameEntityListAttribute`
		public FieldInfo entityListField;

		// The list of all serialized fields
		public FieldInfo[] serializedFields;
	}

	/** SavegameSpecialSerializedAttribute reflection info */
	public class SpecialSerializedReflectionInfo : GenericReflectionInfo<SavegameSpecialSerializedAttribute> {
		// The list of all serialized fields
		public FieldInfo[] serializedFields;
	}

	/** SavegameEntityObjectAttribute reflection info */
	public class EntityReflectionInfo : GenericReflectionInfo<SavegameEntityObjectAttribute> {
		// The constructor params fields. The param type should be `SavegameEntityConstructorParams`
		public FieldInfo constructorParamsField;

		// The list of all serialized fields
		public FieldInfo[] serializedFields;

		// The entity constructor method. The 
		//method is found on `SavegameEntityObjectAttribute` classes and the `SavegameEntityConstructorAttribute` attribute
		public MethodInfo constructor;
	}

	/** SavegameEntityComponentAttribute reflection info */
	public class EntityComponentReflectionInfo : GenericReflectionInfo<SavegameEntityComponentAttribute> {
		// The list of all serialized fields
		public FieldInfo[] serializedFields;
	}
}
