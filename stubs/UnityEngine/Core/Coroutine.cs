// Stand-in for the engine's coroutines and yield instructions: null, WaitForSeconds(Realtime), WaitForEndOfFrame, WaitUntil/While, nested routines, async operations.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction { }
	public sealed class WaitForSeconds : YieldInstruction { internal readonly float seconds; public WaitForSeconds(float seconds) { this.seconds = seconds; } }
	public sealed class WaitForEndOfFrame : YieldInstruction { }
	/// <summary>
	/// Ready has no case for this type, so the wait ends as yield null does, in the next frame's
	/// coroutine pass after Update; Unity resumes it after the next FixedUpdate.
	/// </summary>
	public sealed class WaitForFixedUpdate : YieldInstruction { }

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current => null;
		public bool MoveNext() => keepWaiting;
		public virtual void Reset() { }
	}
	public class WaitForSecondsRealtime : CustomYieldInstruction
	{
		float until = -1f;
		public float waitTime { get; set; }
		public WaitForSecondsRealtime(float time) { waitTime = time; }
		public override bool keepWaiting
		{
			get
			{
				// Time.realtimeSinceStartup is the stub's unscaled time, which grows by
				// FrameSeconds on each RunFrame, so this wait counts run frames rather than
				// wall-clock time as Unity's does.
				if (until < 0f) until = Time.realtimeSinceStartup + waitTime;
				if (Time.realtimeSinceStartup < until) return true;
				until = -1f;
				return false;
			}
		}
	}
	public sealed class WaitUntil : CustomYieldInstruction
	{
		readonly Func<bool> predicate;
		public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
		public override bool keepWaiting => !predicate();
	}
	public sealed class WaitWhile : CustomYieldInstruction
	{
		readonly Func<bool> predicate;
		public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
		public override bool keepWaiting => predicate();
	}

	public class AsyncOperation : YieldInstruction
	{
		Action<AsyncOperation> onDone;
		bool done;
		public bool isDone { get { if (!done) Poll(); return done; } }
		internal virtual void Poll() { }
		public float progress { get; internal set; }
		public int priority { get; set; }
		public bool allowSceneActivation { get; set; } = true;
		public event Action<AsyncOperation> completed
		{
			add { if (done) value(this); else onDone += value; }
			remove => onDone -= value;
		}
		internal void Complete()
		{
			if (done) return;
			progress = 1f;
			done = true;
			onDone?.Invoke(this);
		}
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal static readonly List<Coroutine> running = new List<Coroutine>();
		readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		MonoBehaviour owner;
		object wait;
		int waitFrame;
		float waitUntil;
		internal bool done;
		internal IEnumerator Root;
		internal string MethodName;
		string waited;

		internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
		{
			Coroutine c = new Coroutine { owner = owner, Root = routine, MethodName = routine.GetType().Name.Split('>')[0].TrimStart('<') };
			c.stack.Push(routine);
			owner.coroutines.Add(c);
			running.Add(c);
			c.Step();
			return c;
		}

		internal void Stop()
		{
			done = true;
			owner.coroutines.Remove(this);
			running.Remove(this);
		}

		bool Ready(bool endOfFrame)
		{
			switch (wait)
			{
				case WaitForEndOfFrame _: return endOfFrame;
				case WaitForSeconds _: return !endOfFrame && Time.time >= waitUntil;
				case Coroutine c: return c.done;
				case AsyncOperation op: return op.isDone;
				default: return !endOfFrame && Time.frameCount > waitFrame;
			}
		}

		void Step()
		{
			while (!done)
			{
				object cur;
				if (waited != null && !(stack.Peek() is CustomYieldInstruction)) { EngineTrace.Resumed(owner, MethodName, waited); waited = null; }
				try
				{
					if (!stack.Peek().MoveNext())
					{
						stack.Pop();
						if (stack.Count == 0) { Stop(); return; }
						continue;
					}
					cur = stack.Peek().Current;
				}
				catch (Exception e)
				{
					Debug.LogException(e, owner);
					Stop();
					return;
				}
				if (cur is IEnumerator nested) { if (nested is CustomYieldInstruction) waited = nested.GetType().Name; stack.Push(nested); continue; }
				wait = cur;
				if (!(stack.Peek() is CustomYieldInstruction)) waited = cur?.GetType().Name ?? "null";
				waitFrame = Time.frameCount;
				if (cur is WaitForSeconds w) waitUntil = Time.time + w.seconds;
				return;
			}
		}

		// Resumes the routines whose wait is over; endOfFrame runs those waiting for the frame's end.
		internal static void RunAll(bool endOfFrame)
		{
			foreach (Coroutine c in running.ToArray())
			{
				if (c.done) continue;
				if (!c.owner) { c.Stop(); continue; }
				if (c.Ready(endOfFrame)) c.Step();
			}
		}
	}

	internal static class Invoker
	{
		class Entry { public MonoBehaviour target; public string method; public float at, rate; }
		static readonly List<Entry> entries = new List<Entry>();

		internal static void Add(MonoBehaviour target, string method, float time, float rate) =>
			entries.Add(new Entry { target = target, method = method, at = Time.time + time, rate = rate });
		internal static void Cancel(MonoBehaviour target, string method) => entries.RemoveAll(e => e.target == (object)target && (method == null || e.method == method));
		internal static bool Has(MonoBehaviour target, string method) => entries.Exists(e => e.target == (object)target && (method == null || e.method == method));

		internal static void Run()
		{
			foreach (Entry e in entries.ToArray())
			{
				if (!entries.Contains(e) || Time.time < e.at) continue;
				if (!e.target) { entries.Remove(e); continue; }
				if (e.rate >= 0f) e.at += Math.Max(e.rate, 0.0001f); else entries.Remove(e);
				Lifecycle.Invoke(e.target, e.method);
			}
		}
	}
}
