// Stand-in for the engine's player loop: the start calls RunFrame to advance time and run Start, Update, coroutines, LateUpdate and destruction.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public static class EngineLoop
	{
		static readonly List<Behaviour> active = new List<Behaviour>();
		static readonly List<Behaviour> pendingStart = new List<Behaviour>();
		static readonly List<Object> destroyQueue = new List<Object>();
		static readonly List<(Object obj, float at)> destroyLater = new List<(Object, float)>();

		/// <summary>Seconds of game time that one frame lasts (before Time.timeScale).</summary>
		public static float FrameSeconds = 1f / 60f;
		/// <summary>Set by Application.Quit; the start stops running frames.</summary>
		public static bool QuitRequested { get; internal set; }

		/// <summary>A game object kept as an asset (a prefab), or a child of one: its behaviours get no messages, Find does not see it, a scene change keeps it; Instantiate makes live copies.</summary>
		public static GameObject NewPrefab(string name, Transform parent = null)
		{
			GameObject go = new GameObject(name);
			go.isAsset = true;
			if (parent == null) return go;
			go.transform.SetParent(parent, false);
			go.isAsset = false;
			return go;
		}

		internal static void Enabled(Behaviour b)
		{
			active.Add(b);
			if (!b.started && !pendingStart.Contains(b)) pendingStart.Add(b);
		}
		internal static void Disabled(Behaviour b) => active.Remove(b);
		internal static void QueueDestroy(Object o) { if (!destroyQueue.Contains(o)) destroyQueue.Add(o); }
		internal static void DestroyLater(Object o, float at) => destroyLater.Add((o, at));

		static void RunStarts()
		{
			while (pendingStart.Count > 0)
			{
				Behaviour[] now = pendingStart.ToArray();
				pendingStart.Clear();
				foreach (Behaviour b in now)
				{
					if (!b || b.started) continue;
					if (!b.isActiveAndEnabled) continue;
					b.started = true;
					object r = Lifecycle.Invoke(b, "Start");
					if (r is System.Collections.IEnumerator e && b is MonoBehaviour mb && mb) mb.StartCoroutine(e);
				}
			}
		}

		static void Call(string message)
		{
			foreach (Behaviour b in active.ToArray())
				if (b && b.started && b.onEnabled && Lifecycle.Has(b, message)) Lifecycle.Invoke(b, message);
		}

		/// <summary>Runs one frame: scene loads, time, input, Start, FixedUpdate, Update, Invoke, coroutines, LateUpdate, end-of-frame routines, destruction.</summary>
		public static void RunFrame()
		{
			SceneManagement.SceneManager.RunPending();
			Time.Advance(FrameSeconds);
			Input.NextFrame();
			RunStarts();
			Call("FixedUpdate");
			Call("Update");
			Invoker.Run();
			Coroutine.RunAll(false);
			RunStarts();
			Call("LateUpdate");
			Coroutine.RunAll(true);
			FlushDestroyed();
		}

		/// <summary>Runs frames until the count is reached or the game quits.</summary>
		public static void RunFrames(int count)
		{
			for (int i = 0; i < count && !QuitRequested; i++) RunFrame();
		}

		/// <summary>Destroys what Destroy queued, as the engine does at the end of the frame in which it was called.</summary>
		public static void FlushDestroyed()
		{
			foreach (var d in destroyLater.Where(d => d.at <= Time.time).ToArray())
			{
				destroyLater.Remove(d);
				QueueDestroy(d.obj);
			}
			while (destroyQueue.Count > 0)
			{
				Object o = destroyQueue[0];
				destroyQueue.RemoveAt(0);
				if (o) o.DestroyNow();
			}
		}

		internal static void Quit()
		{
			foreach (Behaviour b in active.ToArray()) if (b) Lifecycle.Invoke(b, "OnApplicationQuit");
			QuitRequested = true;
		}
	}

	public static class Time
	{
		static float scale = 1f;
		public static float time { get; private set; }
		public static float deltaTime { get; private set; }
		public static float unscaledTime { get; private set; }
		public static float unscaledDeltaTime { get; private set; }
		public static float smoothDeltaTime => deltaTime;
		public static float timeSinceLevelLoad => time - levelLoadTime;
		internal static float levelLoadTime;
		public static float fixedTime => time;
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float fixedUnscaledDeltaTime => fixedDeltaTime;
		public static float maximumDeltaTime { get; set; } = 0.3333333f;
		public static float timeScale { get => scale; set => scale = Math.Max(0f, value); }
		public static int frameCount { get; private set; }
		public static float realtimeSinceStartup => unscaledTime;
		public static double timeAsDouble => time;
		public static double realtimeSinceStartupAsDouble => unscaledTime;

		internal static void Advance(float seconds)
		{
			frameCount++;
			unscaledDeltaTime = seconds;
			unscaledTime += seconds;
			deltaTime = seconds * scale;
			time += deltaTime;
		}
	}
}
