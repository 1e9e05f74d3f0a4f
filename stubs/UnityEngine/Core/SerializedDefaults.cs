// Stand-in for the engine's deserialization of a new or copied object: its serialized fields that are null get the engine's empty value before Awake
// (strings "", arrays and lists empty, serializable classes a new instance, filled in turn to a depth of 7, as are the elements of lists and arrays); fields of an engine object type stay null.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class SerializedDefaults
	{
		const int MaxDepth = 7;
		const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		static readonly Dictionary<Type, FieldInfo[]> cache = new Dictionary<Type, FieldInfo[]>();

		internal static void Fill(object o, int depth = 0)
		{
			foreach (FieldInfo f in Fields(o.GetType()))
			{
				Type t = f.FieldType;
				bool empty = t == typeof(string) || t.IsArray || IsList(t);
				object v = f.GetValue(o);
				if (empty ? v != null : depth >= MaxDepth)
				{
					// A list's or array's elements are serialized too: a struct's or serializable class's own fields get their empty values.
					if (v is System.Collections.IList items && !(v is string) && depth < MaxDepth)
						for (int i = 0; i < items.Count; i++)
							if (items[i] != null && !(items[i] is string) && Fillable(items[i].GetType())) { object e = items[i]; Fill(e, depth + 1); items[i] = e; }
					continue;
				}
				if (v == null) v = t == typeof(string) ? "" : t.IsArray ? Array.CreateInstance(t.GetElementType(), 0) : Activator.CreateInstance(t, true);
				if (!empty) Fill(v, depth + 1);
				f.SetValue(o, v);
			}
		}

		static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);

		// The serialized fields of a type that can hold a null or a fillable value: public ones not [NonSerialized], others [SerializeField]; the engine's own types fill themselves.
		static FieldInfo[] Fields(Type type)
		{
			if (cache.TryGetValue(type, out FieldInfo[] fields)) return fields;
			List<FieldInfo> list = new List<FieldInfo>();
			for (Type t = type; t != null && t != typeof(object) && t.Assembly != typeof(Object).Assembly; t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(Flags))
					if (!f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsDefined(typeof(SerializeReference)) && Fillable(f.FieldType))
						list.Add(f);
			return cache[type] = list.ToArray();
		}

		static bool Fillable(Type t)
		{
			if (t == typeof(string)) return true;
			if (t.IsArray) return t.GetArrayRank() == 1 && Element(t.GetElementType());
			if (IsList(t)) return Element(t.GetGenericArguments()[0]);
			if (t.IsValueType) return !t.IsPrimitive && !t.IsEnum && Own(t) && Fields(t).Length > 0;
			return SerializableClass(t);
		}

		static bool Element(Type e) => e.IsPrimitive || e.IsEnum || e == typeof(string) || typeof(Object).IsAssignableFrom(e) || e.IsValueType && Own(e) || SerializableClass(e);

		// The engine serializes no class or struct of the .NET library (Dictionary, KeyValuePair, ...).
		static bool Own(Type t) => t.IsSerializable && t.Namespace?.StartsWith("System") != true;

		static bool SerializableClass(Type t) => t.IsClass && !t.IsAbstract && Own(t) && !typeof(Object).IsAssignableFrom(t) && !typeof(Delegate).IsAssignableFrom(t)
			&& t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null;
	}
}
