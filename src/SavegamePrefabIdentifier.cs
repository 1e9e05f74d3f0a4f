/*
 * Identifies an asset by its type's assembly-qualified name and its object name, both kept as
 * plain strings so they can be stored. GetPrefab turns the type string back into a Type and asks
 * GameData for the asset with that name.
 */
using System;
using UnityEngine;
using UnityEngine.Profiling;

namespace ProjectAutomata {
	#region Prefab identifier

	[System.Serializable]
	public class SavegamePrefabIdentifier {
		public string name;
		public string type;

		public SavegamePrefabIdentifier() {
		}

		/// <summary>
		/// Records typeof(T), the compile-time type argument, not obj's runtime type.
		/// </summary>
		public static SavegamePrefabIdentifier Create<T>(T obj) where T : UnityEngine.Object {
			return Create (typeof(T), obj.name);
		}

		public static SavegamePrefabIdentifier Create<T>(string name) where T : UnityEngine.Object {
			return Create (typeof(T), name);
		}

		public static SavegamePrefabIdentifier Create(Type type, string name) {
			return Create (type.AssemblyQualifiedName, name);
		}

		public static SavegamePrefabIdentifier Create(string type, string name) {
			var spi = new SavegamePrefabIdentifier ();
			spi.name = name;
			spi.type = type;
			return spi;
		}

		public static SavegamePrefabIdentifier Create(Type type, UnityEngine.Object obj) {
			return Create(type, obj.name);
		}

		public object GetPrefab() {
			return GameData.instance.GetAsset (ReflectionHelper.GetTypeFast (type), name);
		}

	}

	#endregion
}
