// Stand-in for UnityEngine.ScriptableObject: data objects made by CreateInstance, which get Awake and OnEnable.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class ScriptableObject : Object
	{
		internal static readonly List<ScriptableObject> all = new List<ScriptableObject>();
		public ScriptableObject() { all.Add(this); }

		public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
		public static ScriptableObject CreateInstance(string className)
		{
			foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
				foreach (Type t in asm.GetTypes())
					if (t.Name == className && typeof(ScriptableObject).IsAssignableFrom(t)) return CreateInstance(t);
			return null;
		}
		public static ScriptableObject CreateInstance(Type type)
		{
			ScriptableObject so = (ScriptableObject)Activator.CreateInstance(type, true);
			SerializedDefaults.Fill(so);
			so.Wake();
			return so;
		}
		internal void Wake()
		{
			Lifecycle.Invoke(this, "Awake");
			Lifecycle.Invoke(this, "OnEnable");
		}
		internal override void DestroyNow()
		{
			Lifecycle.Invoke(this, "OnDisable");
			Lifecycle.Invoke(this, "OnDestroy");
			destroyed = true;
			all.Remove(this);
		}
		/// <summary>
		/// Does nothing here; in the Unity editor it marks the object as changed.
		/// </summary>
		public void SetDirty() { }
	}
}
