// Stand-in for the engine's Instantiate: a deep copy of a game object and its children, whose serialized fields are copied and whose references into the original point into the copy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	internal static class Cloner
	{
		const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		static readonly HashSet<Type> skipDeclared = new HashSet<Type> { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(Transform), typeof(ScriptableObject) };

		internal static Object Instantiate(Object original, Transform parent, bool worldStays, Vector3? position, Quaternion? rotation)
		{
			GameObject srcGo = original as GameObject ?? (original as Component)?.gameObject;
			Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			if (srcGo == null)
			{
				Object copy = (Object)New(original.GetType());
				CopyFields(original, copy, map);
				SerializedDefaults.Fill(copy);
				copy.name = original.name + "(Clone)";
				if (copy is ScriptableObject so) so.Wake();
				return copy;
			}
			List<(Object src, Object dst)> pairs = new List<(Object, Object)>();
			GameObject root = CloneTree(srcGo, map, pairs);
			root.name = srcGo.name + "(Clone)";
			foreach (var p in pairs) { CopyFields(p.src, p.dst, map); SerializedDefaults.Fill(p.dst); }
			Transform t = root.transform;
			if (parent != null)
			{
				t.parentT = parent;
				parent.children.Add(t);
			}
			if (position.HasValue) { t.position = position.Value; t.rotation = rotation.Value; }
			else if (worldStays && parent != null) { t.position = srcGo.transform.position; t.rotation = srcGo.transform.rotation; }
			root.isAsset = false;
			Lifecycle.ActiveChanged(root, false);
			return (Object)map[original];
		}

		static GameObject CloneTree(GameObject src, Dictionary<object, object> map, List<(Object, Object)> pairs)
		{
			GameObject g = new GameObject(src.name);
			g.isAsset = true;
			g.active = src.activeSelf;
			g.tag = src.tag; g.layer = src.layer; g.isStatic = src.isStatic; g.hideFlags = src.hideFlags;
			map[src] = g;
			Transform st = src.transform;
			if (st.GetType() != typeof(Transform)) g.AddComponent(st.GetType());
			Transform t = g.transform;
			t.lp = st.lp; t.lr = st.lr; t.ls = st.ls;
			map[st] = t;
			pairs.Add((st, t));
			foreach (Component c in src.components)
			{
				if (c is Transform || !c) continue;
				Component n = (Component)New(c.GetType());
				n.go = g;
				if (c is Behaviour b) ((Behaviour)n).isEnabled = b.isEnabled;
				g.components.Add(n);
				map[c] = n;
				pairs.Add((c, n));
			}
			foreach (Transform child in st.children)
			{
				GameObject cg = CloneTree(child.gameObject, map, pairs);
				cg.isAsset = false;
				cg.transform.parentT = t;
				t.children.Add(cg.transform);
			}
			return g;
		}

		static object New(Type type)
		{
			if (type.IsValueType || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
				return Activator.CreateInstance(type, true);
			return RuntimeHelpers.GetUninitializedObject(type);
		}

		static bool IsEngine(Type t) => t.Assembly == typeof(Object).Assembly;

		// Copies the fields that the engine serializes: all of an engine type's own fields, and a game type's public or [SerializeField] fields.
		static void CopyFields(object src, object dst, Dictionary<object, object> map, int depth = 0)
		{
			for (Type t = src.GetType(); t != null && t != typeof(object); t = t.BaseType)
			{
				if (skipDeclared.Contains(t)) continue;
				bool engine = IsEngine(t);
				foreach (FieldInfo f in t.GetFields(Flags))
				{
					if (!engine && (f.IsInitOnly || f.IsNotSerialized || (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null && f.GetCustomAttribute<SerializeReference>() == null)))
						continue;
					if (TryCopy(f.GetValue(src), f.FieldType, engine, map, depth, out object v)) f.SetValue(dst, v);
				}
			}
		}

		// A listener whose target, or an object that its closure holds, lies in the copied tree calls into the copy, as the engine's
		// persistent listeners (a target, a method and an argument) do.
		static Delegate Remap(Delegate d, Dictionary<object, object> map)
		{
			object target = d.Target;
			if (target is Object o) target = map.TryGetValue(o, out object copy) ? copy : o;
			else if (target != null && target.GetType().IsDefined(typeof(CompilerGeneratedAttribute), false))
			{
				target = RuntimeHelpers.GetUninitializedObject(target.GetType());
				foreach (FieldInfo f in target.GetType().GetFields(Flags))
				{
					object v = f.GetValue(d.Target);
					f.SetValue(target, v is Object fo && map.TryGetValue(fo, out object fc) ? fc : v);
				}
			}
			return target == d.Target ? d : Delegate.CreateDelegate(d.GetType(), target, d.Method);
		}

		static bool TryCopy(object v, Type declared, bool engine, Dictionary<object, object> map, int depth, out object result)
		{
			result = v;
			if (v == null || v is string || v is Type) return true;
			Type t = v.GetType();
			if (t.IsPrimitive || t.IsEnum) return true;
			if (v is Object o) { if (map.TryGetValue(o, out object m)) result = m; return true; }
			if (v is Events.UnityEventBase ev) { result = ev.Copy(d => Remap(d, map)); return true; }
			if (depth > 10) return engine;
			// Arrays and lists nested inside another array or list are copied here element by
			// element, whereas Unity does not serialize nested containers, so its clone does not
			// carry them over.
			if (v is Array a && a.Rank == 1)
			{
				Array n = Array.CreateInstance(t.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) if (TryCopy(a.GetValue(i), t.GetElementType(), engine, map, depth + 1, out object e)) n.SetValue(e, i);
				result = n;
				return true;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList n = (IList)Activator.CreateInstance(t);
				foreach (object e in (IList)v) { TryCopy(e, t.GetGenericArguments()[0], engine, map, depth + 1, out object c); n.Add(c); }
				result = n;
				return true;
			}
			// For a field of a game type, a value type from a System namespace, such as DateTime
			// or Guid, keeps its value in the copy, whereas Unity does not serialize those types,
			// so its clone leaves such a field at its default.
			if (IsEngine(t) || t.Namespace?.StartsWith("System") == true) return engine || t.IsValueType;
			if (!t.IsSerializable || typeof(Delegate).IsAssignableFrom(t)) return engine;
			object copy = New(t);
			CopyFields(v, copy, map, depth + 1);
			result = copy;
			return true;
		}
	}
}
