// Stand-in for UnityEngine.Debug, LogType and Application: logging to the console, paths, quitting, the log event.
using System;
using System.IO;

namespace UnityEngine
{
	public enum LogType { Error, Assert, Warning, Log, Exception }

	public static class Debug
	{
		public static bool isDebugBuild => true;
		public static bool developerConsoleVisible { get; set; }

		internal static void Write(LogType type, string text)
		{
			string prefix = type == LogType.Log ? "" : "[" + type + "] ";
			Console.WriteLine(prefix + text);
			Application.Notify(text, type == LogType.Exception || type == LogType.Error ? Environment.StackTrace : "", type);
		}
		public static void Log(object message) => Write(LogType.Log, message?.ToString() ?? "Null");
		public static void Log(object message, Object context) => Log(message);
		public static void LogWarning(object message) => Write(LogType.Warning, message?.ToString() ?? "Null");
		public static void LogWarning(object message, Object context) => LogWarning(message);
		public static void LogError(object message) => Write(LogType.Error, message?.ToString() ?? "Null");
		public static void LogError(object message, Object context) => LogError(message);
		public static void LogException(Exception exception) => Write(LogType.Exception, exception.ToString());
		public static void LogException(Exception exception, Object context) => LogException(exception);
		public static void LogFormat(string format, params object[] args) => Log(string.Format(format, args));
		public static void LogFormat(Object context, string format, params object[] args) => LogFormat(format, args);
		public static void LogWarningFormat(string format, params object[] args) => LogWarning(string.Format(format, args));
		public static void LogWarningFormat(Object context, string format, params object[] args) => LogWarningFormat(format, args);
		public static void LogErrorFormat(string format, params object[] args) => LogError(string.Format(format, args));
		public static void LogErrorFormat(Object context, string format, params object[] args) => LogErrorFormat(format, args);
		public static void Assert(bool condition) { if (!condition) Write(LogType.Assert, "Assertion failed"); }
		public static void Assert(bool condition, object message) { if (!condition) Write(LogType.Assert, message?.ToString()); }
		public static void Assert(bool condition, object message, Object context) => Assert(condition, message);
		public static void AssertFormat(bool condition, string format, params object[] args) { if (!condition) Write(LogType.Assert, string.Format(format, args)); }
		/// <summary>
		/// Break and the Draw methods do nothing here; Unity pauses the editor or draws lines in
		/// the Scene view.
		/// </summary>
		public static void Break() { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color = default, float duration = 0f, bool depthTest = true) { }
		public static void DrawRay(Vector3 start, Vector3 dir, Color color = default, float duration = 0f, bool depthTest = true) { }
	}

	public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, LinuxPlayer = 13, LinuxEditor = 16 }
	public enum SystemLanguage { English = 10, Unknown = 42 }

	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);
		public static event LogCallback logMessageReceived;
		public static event LogCallback logMessageReceivedThreaded;
		public static event Action quitting;
		public static event Func<bool> wantsToQuit;

		/// <summary>Root folder of the stand-in's data paths; the start may set it before running.</summary>
		public static string rootPath = Path.Combine(AppContext.BaseDirectory, "player");
		public static string persistentDataPath => Dir("persistent");
		public static string dataPath => Dir("data");
		public static string streamingAssetsPath => Dir(Path.Combine("data", "StreamingAssets"));
		public static string temporaryCachePath => Dir("temp");
		/// <summary>
		/// Each path getter creates its folder under rootPath when read; Unity's paths are fixed
		/// per platform and product, not under one settable root.
		/// </summary>
		static string Dir(string sub) { string p = Path.Combine(rootPath, sub); Directory.CreateDirectory(p); return p; }

		public static bool isPlaying => true;
		public static bool isEditor => false;
		public static bool isFocused => true;
		public static bool isBatchMode => true;
		public static bool runInBackground { get; set; } = true;
		public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
		public static SystemLanguage systemLanguage => SystemLanguage.English;
		public static string version { get; set; } = "1.0";
		public static string unityVersion => "2019.4.0f1";
		public static string productName { get; set; } = "Game";
		public static string companyName { get; set; } = "";
		public static string identifier => "com.game";
		public static int targetFrameRate { get; set; } = -1;
		public static string absoluteURL => "";

		static readonly int mainThread = Environment.CurrentManagedThreadId;
		internal static void Notify(string condition, string stackTrace, LogType type)
		{
			if (Environment.CurrentManagedThreadId == mainThread) logMessageReceived?.Invoke(condition, stackTrace, type);
			logMessageReceivedThreaded?.Invoke(condition, stackTrace, type);
		}
		public static void Quit() => Quit(0);
		/// <summary>
		/// The exit code is ignored and the process does not exit: Quit sends OnApplicationQuit and
		/// sets QuitRequested, which stops RunFrames; Unity ends the player with the given code.
		/// </summary>
		public static void Quit(int exitCode)
		{
			if (wantsToQuit != null) foreach (Func<bool> f in wantsToQuit.GetInvocationList()) if (!f()) return;
			quitting?.Invoke();
			EngineLoop.Quit();
		}
		/// <summary>
		/// Only logs the link; Unity opens it with the system's handler.
		/// </summary>
		public static void OpenURL(string url) => Debug.Log("Application.OpenURL: " + url);
		public static void LoadLevel(string name) => SceneManagement.SceneManager.LoadScene(name);
		public static void LoadLevel(int index) => SceneManagement.SceneManager.LoadScene(index);
	}
}
