// Stand-in for UnityEngine.Input and Cursor: keys, mouse and axes fed by the start's input script, frame by frame.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum CursorLockMode { None, Locked, Confined }

	public static class Cursor
	{
		public static bool visible { get; set; } = true;
		public static CursorLockMode lockState { get; set; }
		/// <summary>
		/// Setting a cursor does nothing in this stub, unlike Unity, which replaces the pointer
		/// image with the given texture.
		/// </summary>
		public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) { }
	}
	public enum CursorMode { Auto, ForceSoftware }

	public static class Input
	{
		static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
		static readonly List<KeyCode> taps = new List<KeyCode>(), releaseNext = new List<KeyCode>();
		static readonly List<(KeyCode key, bool hold)> changes = new List<(KeyCode, bool)>();
		static readonly Dictionary<string, float> axes = new Dictionary<string, float>(), nextAxes = new Dictionary<string, float>(), prevAxes = new Dictionary<string, float>();
		static string text = "", nextText = "";
		// The pointer starts in the middle of the screen (1920 x 1080), where no edge scrolls the camera.
		static Vector3 mouse = new Vector3(960f, 540f, 0f), nextMouse = mouse, lastMouse = mouse;
		static Vector2 nextScroll;

		// The start's API: events given here take effect at the next frame.
		/// <summary>Presses a key (a KeyCode name or an engine key string such as "space", "left shift") for one frame.</summary>
		public static void PressKey(string name) => PressKey(ParseKey(name));
		public static void PressKey(KeyCode key) => taps.Add(key);
		/// <summary>Holds (true) or releases (false) a key or mouse button until told otherwise.</summary>
		public static void SetKey(KeyCode key, bool isDown) => changes.Add((key, isDown));
		public static void ClickMouse(int button) => PressKey(KeyCode.Mouse0 + button);
		public static void SetMousePosition(Vector3 position) => nextMouse = position;
		public static void Scroll(Vector2 delta) => nextScroll += delta;
		/// <summary>Sets an axis or button value ("Horizontal", "Submit", ...) from the next frame on.</summary>
		public static void SetAxis(string axisName, float value) => nextAxes[axisName] = value;
		public static void TypeText(string s) => nextText += s;

		internal static void NextFrame()
		{
			down.Clear(); up.Clear();
			foreach (KeyCode k in releaseNext) if (held.Remove(k)) up.Add(k);
			releaseNext.Clear();
			foreach (var c in changes)
				if (c.hold) { if (held.Add(c.key)) down.Add(c.key); }
				else if (held.Remove(c.key)) up.Add(c.key);
			changes.Clear();
			foreach (KeyCode k in taps) { if (held.Add(k)) down.Add(k); releaseNext.Add(k); }
			taps.Clear();
			lastMouse = mouse; mouse = nextMouse;
			mouseScrollDelta = nextScroll; nextScroll = Vector2.zero;
			text = nextText; nextText = "";
			prevAxes.Clear();
			foreach (var a in axes) prevAxes[a.Key] = a.Value;
			foreach (var a in nextAxes) axes[a.Key] = a.Value;
			nextAxes.Clear();
		}

		public static KeyCode ParseKey(string name)
		{
			string n = name.Trim();
			if (Enum.TryParse(n.Replace(" ", ""), true, out KeyCode k) && !int.TryParse(n, out _)) return k;
			switch (n.ToLowerInvariant())
			{
				case "up": return KeyCode.UpArrow;
				case "down": return KeyCode.DownArrow;
				case "left": return KeyCode.LeftArrow;
				case "right": return KeyCode.RightArrow;
				case "enter": return KeyCode.KeypadEnter;
				case "left ctrl": return KeyCode.LeftControl;
				case "right ctrl": return KeyCode.RightControl;
				case "left cmd": return KeyCode.LeftCommand;
				case "right cmd": return KeyCode.RightCommand;
				case "esc": return KeyCode.Escape;
				case "-": return KeyCode.Minus;
				case "=": return KeyCode.Equals;
				case "+": return KeyCode.Plus;
			}
			if (n.Length == 1 && char.IsDigit(n[0])) return KeyCode.Alpha0 + (n[0] - '0');
			if (n.Length == 3 && n[0] == '[' && char.IsDigit(n[1])) return KeyCode.Keypad0 + (n[1] - '0');
			if (n.StartsWith("mouse ")) return KeyCode.Mouse0 + int.Parse(n.Substring(6));
			throw new ArgumentException("Input Key named: " + name + " is unknown");
		}

		public static bool GetKey(KeyCode key) => held.Contains(key);
		public static bool GetKeyDown(KeyCode key) => down.Contains(key);
		public static bool GetKeyUp(KeyCode key) => up.Contains(key);
		public static bool GetKey(string name) => GetKey(ParseKey(name));
		public static bool GetKeyDown(string name) => GetKeyDown(ParseKey(name));
		public static bool GetKeyUp(string name) => GetKeyUp(ParseKey(name));
		public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
		public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
		public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);
		public static bool anyKey => held.Count > 0;
		public static bool anyKeyDown => down.Count > 0;
		public static string inputString => text;
		public static Vector3 mousePosition => mouse;
		public static Vector2 mouseScrollDelta { get; private set; }
		/// <summary>
		/// This stub always reports a mouse and never any touches, whatever the device, unlike
		/// Unity, which reports the real hardware.
		/// </summary>
		public static bool mousePresent => true;
		public static int touchCount => 0;
		public static bool touchSupported => false;
		public static bool multiTouchEnabled { get; set; }
		public static bool simulateMouseWithTouches { get; set; }
		public static string compositionString => "";

		public static float GetAxisRaw(string axisName)
		{
			switch (axisName)
			{
				case "Mouse X": return (mouse.x - lastMouse.x) * 0.1f;
				case "Mouse Y": return (mouse.y - lastMouse.y) * 0.1f;
				case "Mouse ScrollWheel": return mouseScrollDelta.y * 0.1f;
				case "Horizontal": return Pair(KeyCode.D, KeyCode.RightArrow, KeyCode.A, KeyCode.LeftArrow, axisName);
				case "Vertical": return Pair(KeyCode.W, KeyCode.UpArrow, KeyCode.S, KeyCode.DownArrow, axisName);
			}
			// An axis name that was never set gives 0 in this stub, unlike Unity, which throws for
			// an axis that is not set up.
			return axes.TryGetValue(axisName, out float v) ? v : 0f;
		}
		static float Pair(KeyCode p1, KeyCode p2, KeyCode n1, KeyCode n2, string axisName)
		{
			float v = (GetKey(p1) || GetKey(p2) ? 1f : 0f) - (GetKey(n1) || GetKey(n2) ? 1f : 0f);
			return v != 0f ? v : axes.TryGetValue(axisName, out float a) ? a : 0f;
		}
		/// <summary>
		/// GetAxis returns the raw value in this stub, unlike Unity, which smooths keyboard and
		/// joystick axes toward the target.
		/// </summary>
		public static float GetAxis(string axisName) => GetAxisRaw(axisName);
		public static bool GetButton(string buttonName) => GetAxisRaw(buttonName) != 0f;
		public static bool GetButtonDown(string buttonName) => GetButton(buttonName) && !(prevAxes.TryGetValue(buttonName, out float v) && v != 0f);
		public static bool GetButtonUp(string buttonName) => !GetButton(buttonName) && prevAxes.TryGetValue(buttonName, out float v) && v != 0f;
		public static void ResetInputAxes() { held.Clear(); axes.Clear(); }
	}
}
