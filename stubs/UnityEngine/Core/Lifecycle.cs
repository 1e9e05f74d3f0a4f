// Stand-in for the engine's message dispatch: Awake, OnEnable, Start, OnDisable, OnDestroy called by name on behaviours.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	internal static class Lifecycle
	{
		static readonly Dictionary<(Type, string, int), MethodInfo> cache = new Dictionary<(Type, string, int), MethodInfo>();
		const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		internal static MethodInfo Find(Type type, string name, int args)
		{
			if (cache.TryGetValue((type, name, args), out MethodInfo m)) return m;
			for (Type t = type; m == null && t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
				m = t.GetMethods(Flags).FirstOrDefault(x => x.Name == name && x.GetParameters().Length == args && !x.IsGenericMethodDefinition);
			return cache[(type, name, args)] = m;
		}

		internal static bool Has(Object target, string name) => Find(target.GetType(), name, 0) != null;

		// Calls a message method by name (none: null); the game's exceptions are logged as the engine does.
		internal static object Invoke(Object target, string name, object[] args = null)
		{
			MethodInfo m = Find(target.GetType(), name, args?.Length ?? 0) ?? (args != null ? Find(target.GetType(), name, 0) : null);
			if (m == null) return null;
			EngineTrace.Message(target, name);
			try { return m.Invoke(target, m.GetParameters().Length == 0 ? null : args); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e, target); }
			return null;
		}

		internal static bool Send(MonoBehaviour mb, string name, object value)
		{
			MethodInfo m = Find(mb.GetType(), name, 1) ?? Find(mb.GetType(), name, 0);
			if (m == null) return false;
			Invoke(mb, name, m.GetParameters().Length == 0 ? null : new[] { value });
			return true;
		}

		internal static void Added(Component c)
		{
			if (c is Behaviour b && c.go.activeInHierarchy) Wake(b);
		}

		internal static void Wake(Behaviour b)
		{
			if (!b.awoken)
			{
				b.awoken = true;
				Invoke(b, "Awake");
			}
			if (b && b.enabled && !b.onEnabled && b.go.activeInHierarchy)
			{
				b.onEnabled = true;
				EngineLoop.Enabled(b);
				Invoke(b, "OnEnable");
			}
		}

		static void Disable(Behaviour b, bool stopCoroutines)
		{
			if (!b.onEnabled) return;
			b.onEnabled = false;
			EngineLoop.Disabled(b);
			if (stopCoroutines && b is MonoBehaviour mb) mb.StopAllCoroutines();
			Invoke(b, "OnDisable");
		}

		// The game object and those children whose own active flag is set.
		static IEnumerable<GameObject> ActiveSubtree(GameObject go)
		{
			yield return go;
			foreach (Transform child in go.transform.children.ToArray())
				if (child.gameObject.activeSelf)
					foreach (GameObject g in ActiveSubtree(child.gameObject)) yield return g;
		}

		internal static void ActiveChanged(GameObject go, bool was)
		{
			bool now = go.activeInHierarchy;
			if (now == was) return;
			foreach (GameObject g in ActiveSubtree(go).ToArray())
				foreach (Component c in g.components.ToArray())
					if (c is Behaviour b && b)
					{
						if (now) { if (g.activeInHierarchy) Wake(b); }
						else Disable(b, true);
					}
		}

		internal static void EnabledChanged(Behaviour b)
		{
			if (b.go == null || !b.go.activeInHierarchy || !b) return;
			if (b.enabled) Wake(b); else Disable(b, false);
		}

		internal static void DestroyComponent(Component c)
		{
			if (c is Transform) { Debug.LogError("Can't destroy Transform component of '" + c.name + "'."); return; }
			if (c is Behaviour b)
			{
				Disable(b, true);
				if (b.awoken) Invoke(b, "OnDestroy");
			}
			if (c is MonoBehaviour mb) { mb.StopAllCoroutines(); Invoker.Cancel(mb, null); }
			c.go.components.Remove(c);
			c.destroyed = true;
		}

		internal static void DestroyGameObject(GameObject go)
		{
			List<GameObject> all = go.SelfAndDescendants(true).ToList();
			EngineTrace.Write("destroy " + go.name + (all.Count > 1 ? " (+" + (all.Count - 1) + " under it)" : ""));
			foreach (GameObject g in all)
				foreach (Component c in g.components.ToArray())
					if (c is Behaviour b && b) Disable(b, true);
			foreach (GameObject g in all)
				foreach (Component c in g.components.ToArray())
				{
					if (c is Behaviour b && b && b.awoken) Invoke(b, "OnDestroy");
					if (c is MonoBehaviour mb) { mb.StopAllCoroutines(); Invoker.Cancel(mb, null); }
				}
			foreach (GameObject g in all)
			{
				foreach (Component c in g.components) c.destroyed = true;
				g.destroyed = true;
				GameObject.all.Remove(g);
			}
			go.transform.parent?.children.Remove(go.transform);
		}
	}
}
