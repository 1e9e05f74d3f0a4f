// Stand-in for UnityEngine.Resources and TextAsset: assets the start registers by path, and text files from a folder on disk.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		readonly byte[] data;
		public TextAsset() : this("") { }
		public TextAsset(string text) { data = System.Text.Encoding.UTF8.GetBytes(text); }
		internal TextAsset(byte[] bytes) { data = bytes; }
		public string text => System.Text.Encoding.UTF8.GetString(data);
		public byte[] bytes => data;
		public long dataSize => data.Length;
		public override string ToString() => text;
	}

	public static class Resources
	{
		static readonly Dictionary<string, List<Object>> registered = new Dictionary<string, List<Object>>(StringComparer.OrdinalIgnoreCase);
		/// <summary>Folder whose files Load reads as TextAssets (path without extension); the start may set it.</summary>
		public static string root = Path.Combine(AppContext.BaseDirectory, "Resources");

		/// <summary>Registers an asset (a prefab from EngineLoop.NewPrefab, a ScriptableObject, a material...) under a Resources path.</summary>
		public static void Register(string path, Object asset)
		{
			path = path.Trim('/');
			if (!registered.TryGetValue(path, out List<Object> list)) registered[path] = list = new List<Object>();
			list.Add(asset);
			if (string.IsNullOrEmpty(asset.name)) asset.name = Path.GetFileName(path);
		}

		public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
		public static Object Load(string path) => Load(path, typeof(Object));
		public static Object Load(string path, Type systemTypeInstance)
		{
			path = path.Trim('/');
			if (registered.TryGetValue(path, out List<Object> list))
			{
				Object o = list.FirstOrDefault(a => a && systemTypeInstance.IsInstanceOfType(a));
				if (o != null) return o;
			}
			// Files on disk only ever load as TextAsset, whatever their extension, so a request
			// for any other type gets null here; Unity imports each file as its own asset type, an
			// image as a texture for example.
			if (!systemTypeInstance.IsAssignableFrom(typeof(TextAsset))) return null;
			string dir = Path.Combine(root, Path.GetDirectoryName(path) ?? "");
			if (!Directory.Exists(dir)) return null;
			string file = Directory.GetFiles(dir, Path.GetFileName(path) + ".*").FirstOrDefault(f => !f.EndsWith(".meta"));
			return file == null ? null : FileAsset(file);
		}

		/// <summary>
		/// Each load from disk reads the file again and makes a new TextAsset, where Unity returns
		/// the same loaded object on repeated calls.
		/// </summary>
		static TextAsset FileAsset(string file) => new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileNameWithoutExtension(file) };

		public static T[] LoadAll<T>(string path) where T : Object => LoadAll(path, typeof(T)).Cast<T>().ToArray();
		public static Object[] LoadAll(string path) => LoadAll(path, typeof(Object));
		public static Object[] LoadAll(string path, Type systemTypeInstance)
		{
			path = path.Trim('/');
			List<Object> found = registered.Where(p => path.Length == 0 || p.Key.Equals(path, StringComparison.OrdinalIgnoreCase) || p.Key.StartsWith(path + "/", StringComparison.OrdinalIgnoreCase))
				.SelectMany(p => p.Value).Where(a => a && systemTypeInstance.IsInstanceOfType(a)).ToList();
			string dir = Path.Combine(root, path);
			if (systemTypeInstance.IsAssignableFrom(typeof(TextAsset)) && Directory.Exists(dir))
				found.AddRange(Directory.GetFiles(dir, "*", SearchOption.AllDirectories).Where(f => !f.EndsWith(".meta")).Select(FileAsset));
			return found.ToArray();
		}

		public static T[] FindObjectsOfTypeAll<T>() where T : Object => FindObjectsOfTypeAll(typeof(T)).Cast<T>().ToArray();
		public static Object[] FindObjectsOfTypeAll(Type type) =>
			Object.FindAll(type, true).Concat(GameObject.all.Where(g => g && g.InAsset).SelectMany(g => g.GetComponents(type).Cast<Object>().Prepend(g)).Where(type.IsInstanceOfType))
				.Concat(registered.Values.SelectMany(l => l).Where(a => a && type.IsInstanceOfType(a) && !(a is GameObject)))
				.Distinct().ToArray();
		/// <summary>
		/// Completes at once and frees nothing, and UnloadAsset below has an empty body, whereas
		/// Unity releases the unused or given assets from memory.
		/// </summary>
		public static AsyncOperation UnloadUnusedAssets() { AsyncOperation op = new AsyncOperation(); op.Complete(); return op; }
		public static void UnloadAsset(Object assetToUnload) { }
	}

	public static class PlayerPrefs
	{
		static Dictionary<string, object> prefs;
		static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
		static Dictionary<string, object> Prefs
		{
			get
			{
				if (prefs != null) return prefs;
				prefs = new Dictionary<string, object>();
				if (File.Exists(FilePath))
					foreach (var p in Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(FilePath)).Properties())
						prefs[p.Name] = p.Value.Type == Newtonsoft.Json.Linq.JTokenType.Integer ? (object)p.Value.ToObject<int>()
							: p.Value.Type == Newtonsoft.Json.Linq.JTokenType.Float ? p.Value.ToObject<float>() : p.Value.ToObject<string>();
				return prefs;
			}
		}
		/// <summary>
		/// Every set writes the whole file to disk at once, where Unity keeps changes in memory
		/// until Save is called or the application quits.
		/// </summary>
		static void Set(string key, object value) { Prefs[key] = value; Save(); }
		public static void SetInt(string key, int value) => Set(key, value);
		public static void SetFloat(string key, float value) => Set(key, value);
		public static void SetString(string key, string value) => Set(key, value);
		public static int GetInt(string key, int defaultValue = 0) => Prefs.TryGetValue(key, out object v) && v is int i ? i : defaultValue;
		public static float GetFloat(string key, float defaultValue = 0f) => Prefs.TryGetValue(key, out object v) && v is float f ? f : defaultValue;
		public static string GetString(string key, string defaultValue = "") => Prefs.TryGetValue(key, out object v) && v is string s ? s : defaultValue;
		public static bool HasKey(string key) => Prefs.ContainsKey(key);
		public static void DeleteKey(string key) { if (Prefs.Remove(key)) Save(); }
		public static void DeleteAll() { Prefs.Clear(); Save(); }
		public static void Save() => File.WriteAllText(FilePath, Newtonsoft.Json.JsonConvert.SerializeObject(Prefs, Newtonsoft.Json.Formatting.Indented));
	}
}
