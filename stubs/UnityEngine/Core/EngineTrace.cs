// Stand-in's own opt-in trace (the start's --trace): logs the life-cycle messages sent, scene loads and unloads, destruction, and coroutines going on after a wait.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class EngineTrace
	{
		public static bool on;
		static readonly HashSet<string> lifeCycle = new HashSet<string> { "Awake", "OnEnable", "Start", "FixedUpdate", "Update", "LateUpdate", "OnDisable", "OnDestroy" };
		static readonly HashSet<string> once = new HashSet<string>();

		internal static void Write(string text) { if (on) Debug.Log("[trace] " + text); }

		// Messages go to the game's behaviours only (not the stand-in's own); Update-like ones and a coroutine's going on are logged the first time only for each.
		static bool First(Object target, string what) => once.Add(target.GetInstanceID() + " " + what);

		internal static void Message(Object target, string message)
		{
			if (!on || target.GetType().Assembly == typeof(Object).Assembly || !lifeCycle.Contains(message) || (message.EndsWith("Update") && !First(target, message))) return;
			Write(message + " " + (target is Component c ? c.gameObject.name + " (" + c.GetType().Name + ")" : target.name + " (" + target.GetType().Name + ")") + (message.EndsWith("Update") ? " (first)" : ""));
		}

		internal static void Resumed(MonoBehaviour owner, string method, string wait)
		{
			if (on && First(owner, method)) Write("coroutine " + owner.GetType().Name + "." + method + " goes on after its wait (" + wait + ")");
		}
	}
}
