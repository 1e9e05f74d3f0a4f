// Stand-in for UnityEngine.Events: UnityEvent (0 to 3 arguments) and UnityAction, calling their listeners in order.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);
	public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
	public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);
	public delegate void UnityAction<T0, T1, T2, T3>(T0 arg0, T1 arg1, T2 arg2, T3 arg3);

	[Serializable]
	public abstract class UnityEventBase
	{
		internal readonly List<Delegate> listeners = new List<Delegate>();
		protected void Add(Delegate d) => listeners.Add(d);
		protected void Remove(Delegate d) { int i = listeners.LastIndexOf(d); if (i >= 0) listeners.RemoveAt(i); }
		protected Delegate[] Current => listeners.ToArray();
		public void RemoveAllListeners() => listeners.Clear();
		/// <summary>
		/// Always 0, and no listener comes from the inspector: only listeners added by code exist
		/// here, whereas Unity counts the serialized ones.
		/// </summary>
		public int GetPersistentEventCount() => 0;
		public string GetPersistentMethodName(int index) => null;
		public void SetPersistentListenerState(int index, UnityEventCallState state) { }
		internal UnityEventBase Copy(Func<Delegate, Delegate> remap)
		{
			UnityEventBase e = (UnityEventBase)Activator.CreateInstance(GetType(), true);
			foreach (Delegate d in listeners) e.listeners.Add(remap(d));
			return e;
		}
	}

	public enum UnityEventCallState { Off, EditorAndRuntime, RuntimeOnly }

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call) => Add(call);
		public void RemoveListener(UnityAction call) => Remove(call);
		public void Invoke() { foreach (UnityAction a in Current) a(); }
	}
	[Serializable]
	public class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call) => Add(call);
		public void RemoveListener(UnityAction<T0> call) => Remove(call);
		public void Invoke(T0 arg0) { foreach (UnityAction<T0> a in Current) a(arg0); }
	}
	[Serializable]
	public class UnityEvent<T0, T1> : UnityEventBase
	{
		public void AddListener(UnityAction<T0, T1> call) => Add(call);
		public void RemoveListener(UnityAction<T0, T1> call) => Remove(call);
		public void Invoke(T0 arg0, T1 arg1) { foreach (UnityAction<T0, T1> a in Current) a(arg0, arg1); }
	}
	[Serializable]
	public class UnityEvent<T0, T1, T2> : UnityEventBase
	{
		public void AddListener(UnityAction<T0, T1, T2> call) => Add(call);
		public void RemoveListener(UnityAction<T0, T1, T2> call) => Remove(call);
		public void Invoke(T0 arg0, T1 arg1, T2 arg2) { foreach (UnityAction<T0, T1, T2> a in Current) a(arg0, arg1, arg2); }
	}
}
