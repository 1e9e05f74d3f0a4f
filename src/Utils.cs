using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ProjectAutomata
{
	/// <summary>
	/// General helpers for collections, game objects and the pointer. Partial, so that helpers
	/// of other areas can live in files of their own.
	/// </summary>
	public static partial class Utils
	{
		private static readonly List<RaycastResult> _raycastResults = new List<RaycastResult>();

		/// <summary>
		/// A missing key with a null default gets a new value, which is added and returned; any
		/// other default is returned without being added.
		/// </summary>
		public static V GetSafe<K, V>(this IDictionary<K, V> dictionary, K key, V defaultValue = default(V))
		{
			if (dictionary.TryGetValue(key, out V value))
				return value;
			if (defaultValue == null)
			{
				defaultValue = Activator.CreateInstance<V>();
				dictionary[key] = defaultValue;
			}
			return defaultValue;
		}

		public static void SetSafe<K, V>(this IDictionary<K, V> dictionary, K key, V value)
		{
			dictionary[key] = value;
		}

		/// <summary>
		/// True for null and for destroyed engine objects.
		/// </summary>
		public static bool IsNull(object obj)
		{
			return obj == null || (obj is UnityEngine.Object unityObject && unityObject == null);
		}

		/// <summary>
		/// Calls the action for every component on the source's object that implements TReceiver.
		/// </summary>
		public static void Invoke<T, TReceiver>(this T source, Action<TReceiver, T> action) where T : Component
		{
			List<TReceiver> receivers = ListPool<TReceiver>.Get();
			source.GetComponents(receivers);
			foreach (TReceiver receiver in receivers)
				action(receiver, source);
			ListPool<TReceiver>.Return(receivers);
		}

		/// <summary>
		/// Searches all children, depth first; null when none matches.
		/// </summary>
		public static Transform FindChildWithName(GameObject go, string name)
		{
			return FindChild(go.transform, t => t.name == name);
		}

		public static Transform FindChildWithNameStartingWith(GameObject go, string prefix)
		{
			return FindChild(go.transform, t => t.name.StartsWith(prefix, StringComparison.Ordinal));
		}

		private static Transform FindChild(Transform parent, Predicate<Transform> match)
		{
			for (int i = 0; i < parent.childCount; i++)
			{
				Transform child = parent.GetChild(i);
				if (match(child))
					return child;
				Transform found = FindChild(child, match);
				if (found != null)
					return found;
			}
			return null;
		}

		/// <summary>
		/// Sets the layer of the object and of all its children.
		/// </summary>
		public static void SetLayer(this GameObject go, int layer)
		{
			go.layer = layer;
			foreach (Transform child in go.transform)
				SetLayer(child.gameObject, layer);
		}

		public static void Destroy(UnityEngine.Object obj)
		{
			UnityEngine.Object.Destroy(obj);
		}

		/// <summary>
		/// Adds the item unless the lookup already holds it; a null lookup adds always.
		/// </summary>
		public static void AddWithLookup<T>(List<T> list, T item, HashSet<T> lookup)
		{
			if (lookup == null || lookup.Add(item))
				list.Add(item);
		}

		public static void AddRange<T>(this ICollection<T> target, IEnumerable<T> source)
		{
			foreach (T item in source)
				target.Add(item);
		}

		/// <summary>
		/// Copies every entry; a key already present takes the source's value.
		/// </summary>
		public static void AddRange<K, V>(this IDictionary<K, V> target, IDictionary<K, V> source)
		{
			foreach (KeyValuePair<K, V> entry in source)
				target[entry.Key] = entry.Value;
		}

		public static bool ArrayContains<T>(this T[] array, T item)
		{
			return Array.IndexOf(array, item) >= 0;
		}

		/// <summary>
		/// The deterministic path uses the world's seeded random.
		/// </summary>
		public static T RandomItem<T>(this IList<T> list, bool deterministic = false)
		{
			int index = deterministic ? World.instance.deterministicRandom.Next(list.Count) : UnityEngine.Random.Range(0, list.Count);
			return list[index];
		}

		/// <summary>
		/// Shuffles in place; the deterministic path uses the world's seeded random.
		/// </summary>
		public static void Shuffle<T>(this IList<T> list, bool deterministic = false)
		{
			for (int i = list.Count - 1; i > 0; i--)
			{
				int j = deterministic ? World.instance.deterministicRandom.Next(i + 1) : UnityEngine.Random.Range(0, i + 1);
				(list[i], list[j]) = (list[j], list[i]);
			}
		}

		public static bool ContainsReference<T>(this IList<T> list, T item)
		{
			for (int i = 0; i < list.Count; i++)
				if (ReferenceEquals(list[i], item))
					return true;
			return false;
		}

		/// <summary>
		/// Same length and the same objects in the same order.
		/// </summary>
		public static bool ListReferenceEquality<T>(this IList<T> list, IList<T> other)
		{
			if (list.Count != other.Count)
				return false;
			for (int i = 0; i < list.Count; i++)
				if (!ReferenceEquals(list[i], other[i]))
					return false;
			return true;
		}

		public static void ThreadPoolQueue(WaitCallback callback, object state)
		{
			ThreadPool.QueueUserWorkItem(callback, state);
		}

		/// <summary>
		/// "Farm 3" becomes "Farm 4"; a name without a trailing number gets one, 1 when zeroBased
		/// and 2 otherwise.
		/// </summary>
		public static string IncreaseIndex(string name, bool zeroBased)
		{
			int end = name.Length;
			int start = end;
			while (start > 0 && char.IsDigit(name[start - 1]))
				start--;
			if (start == end)
				return name + " " + (zeroBased ? 1 : 2);
			return name.Substring(0, start) + (int.Parse(name.Substring(start)) + 1);
		}

		public static int CombineHashCodes(int h1, int h2)
		{
			return ((h1 << 5) + h1) ^ h2;
		}

		/// <summary>
		/// Adds a component of the original's type to the destination and copies its fields.
		/// </summary>
		public static T CopyComponent<T>(T original, GameObject destination) where T : Component
		{
			Type type = original.GetType();
			Component copy = destination.AddComponent(type);
			for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					field.SetValue(copy, field.GetValue(original));
			return (T)copy;
		}

		private static readonly Dictionary<string, Type> typesByName = new Dictionary<string, Type>();

		/// <summary>
		/// The loaded type whose name or full name is the given one; null when there is none.
		/// </summary>
		public static Type GetTypeByName(string name)
		{
			if (!typesByName.TryGetValue(name, out Type found))
			{
				foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
					foreach (Type type in assembly.GetTypes())
						if (found == null && (type.Name == name || type.FullName == name))
							found = type;
				typesByName[name] = found;
			}
			return found;
		}

		/// <summary>
		/// Fills results with the object's components of the type named typeName (see GetTypeByName).
		/// </summary>
		public static void GetComponents(GameObject go, string typeName, List<Component> results)
		{
			results.Clear();
			Type type = GetTypeByName(typeName);
			if (type != null)
				go.GetComponents(type, results);
		}

		public static T GetOrAddComponent<T>(this GameObject go) where T : Component
		{
			T component = go.GetComponent<T>();
			return component ? component : go.AddComponent<T>();
		}

		public static T GetOrAddComponent<T>(this Component owner) where T : Component
		{
			return owner.gameObject.GetOrAddComponent<T>();
		}

		public static bool IsPointerOverUI()
		{
			return IsPointerOverUI(out _);
		}

		/// <summary>
		/// The object is the topmost UI object under the pointer, or null.
		/// </summary>
		public static bool IsPointerOverUI(out GameObject pointerOverUI)
		{
			pointerOverUI = null;
			EventSystem eventSystem = EventSystem.current;
			if (!eventSystem)
				return false;
			PointerEventData data = new PointerEventData(eventSystem) { position = Input.mousePosition };
			eventSystem.RaycastAll(data, _raycastResults);
			if (_raycastResults.Count > 0)
				pointerOverUI = _raycastResults[0].gameObject;
			return pointerOverUI != null || eventSystem.IsPointerOverGameObject();
		}

		/// <summary>
		/// True while a text field has the keyboard focus.
		/// </summary>
		public static bool IsInputtingTextToUI()
		{
			GameObject selected = EventSystem.current ? EventSystem.current.currentSelectedGameObject : null;
			if (!selected)
				return false;
			InputField inputField = selected.GetComponent<InputField>();
			TMP_InputField tmpInputField = selected.GetComponent<TMP_InputField>();
			return (inputField && inputField.isFocused) || (tmpInputField && tmpInputField.isFocused);
		}

		/// <summary>
		/// Seconds since the base date the save list counts from (DateTime.MinValue plus 1970 years).
		/// </summary>
		public static long GetTimestamp()
		{
			return (long)(DateTime.UtcNow - DateTime.MinValue.AddYears(1970)).TotalSeconds;
		}

		/// <summary>
		/// Replaces each character that a file name may not hold with '_'.
		/// </summary>
		public static string ReplaceIllegalNameCharacters(string name)
		{
			foreach (char c in System.IO.Path.GetInvalidFileNameChars())
				name = name.Replace(c, '_');
			return name;
		}

		/// <summary>
		/// A shallow copy of the array.
		/// </summary>
		public static T[] CopyArray<T>(this T[] array)
		{
			return (T[])array.Clone();
		}

		/// <summary>
		/// A copy of the array without the element at index.
		/// </summary>
		public static T[] CreateNewRemoveAt<T>(T[] array, int index)
		{
			List<T> list = new List<T>(array);
			list.RemoveAt(index);
			return list.ToArray();
		}

		/// <summary>
		/// The first pair of connections, one from each manager, on the same network.
		/// </summary>
		public static bool FindConnectionMatches(BuildingConnectionManager a, BuildingConnectionManager b, out Connection foundA, out Connection foundB)
		{
			foreach (Connection ca in a.connections)
				foreach (Connection cb in b.connections)
					if (ca.network == cb.network)
					{
						foundA = ca;
						foundB = cb;
						return true;
					}
			foundA = foundB = null;
			return false;
		}
	}
}
