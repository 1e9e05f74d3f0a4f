// Stand-in for UnityEngine's Material, MaterialPropertyBlock, Shader and ComputeShader: properties and keywords kept in dictionaries; nothing is drawn or dispatched.
using System.Collections.Generic;

namespace UnityEngine
{
	// Named shader properties by their Shader.PropertyToID number.
	public class ShaderProperties
	{
		internal readonly Dictionary<int, object> values = new Dictionary<int, object>();
		internal void Set(int id, object value) => values[id] = value;
		internal T Get<T>(int id) => values.TryGetValue(id, out object v) && v is T t ? t : default;
	}

	public class Shader : Object
	{
		static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
		static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();
		static readonly ShaderProperties globals = new ShaderProperties();

		public static Shader Find(string name)
		{
			// Any name gives a Shader here, made once and reused; Unity gives null for a shader it
			// cannot find.
			if (!found.TryGetValue(name, out Shader s)) found[name] = s = new Shader { name = name };
			return s;
		}
		public static int PropertyToID(string name)
		{
			lock (ids)
			{
				// Ids run 1, 2, 3 in order of first request, unlike Unity's.
				if (!ids.TryGetValue(name, out int id)) ids[name] = id = ids.Count + 1;
				return id;
			}
		}
		public static void SetGlobalFloat(string name, float value) => globals.Set(PropertyToID(name), value);
		public static void SetGlobalFloat(int nameID, float value) => globals.Set(nameID, value);
		public static void SetGlobalVector(string name, Vector4 value) => globals.Set(PropertyToID(name), value);
		public static void SetGlobalMatrix(string name, Matrix4x4 value) => globals.Set(PropertyToID(name), value);
		public static void SetGlobalTexture(string name, Texture value) => globals.Set(PropertyToID(name), value);
	}

	public class Material : Object
	{
		readonly ShaderProperties props = new ShaderProperties();
		readonly HashSet<string> keywords = new HashSet<string>();
		readonly Dictionary<string, string> tags = new Dictionary<string, string>();
		int queue = -1;
		public Shader shader { get; set; }
		public bool enableInstancing { get; set; }

		public Material(Shader shader) { this.shader = shader; }
		public Material(Material source)
		{
			shader = source.shader;
			CopyPropertiesFromMaterial(source);
			name = source.name;
		}
		void CopyPropertiesFromMaterial(Material mat)
		{
			foreach (var kv in mat.props.values) props.values[kv.Key] = kv.Value;
			keywords.Clear(); keywords.UnionWith(mat.keywords);
			foreach (var kv in mat.tags) tags[kv.Key] = kv.Value;
			queue = mat.queue; enableInstancing = mat.enableInstancing;
		}

		/// <summary>
		/// Unset, this gives 2000, where Unity gives the shader's queue.
		/// </summary>
		public int renderQueue { get => queue >= 0 ? queue : 2000; set => queue = value; }
		public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
		public Texture mainTexture { get => props.Get<Texture>(Shader.PropertyToID("_MainTex")); set => SetTexture("_MainTex", value); }
		/// <summary>
		/// Kept apart from _MainTex_ST, so SetVector on _MainTex_ST leaves this offset unchanged,
		/// unlike Unity.
		/// </summary>
		public Vector2 mainTextureOffset { get => props.Get<Vector2>(Shader.PropertyToID("_MainTex_ST.offset")); set => props.Set(Shader.PropertyToID("_MainTex_ST.offset"), value); }

		public void SetFloat(string name, float value) => props.Set(Shader.PropertyToID(name), value);
		public void SetFloat(int nameID, float value) => props.Set(nameID, value);
		public void SetInt(string name, int value) => props.Set(Shader.PropertyToID(name), (float)value);
		public void SetInt(int nameID, int value) => props.Set(nameID, (float)value);
		public void SetColor(string name, Color value) => props.Set(Shader.PropertyToID(name), value);
		public void SetColor(int nameID, Color value) => props.Set(nameID, value);
		public void SetVector(string name, Vector4 value) => props.Set(Shader.PropertyToID(name), value);
		public void SetVector(int nameID, Vector4 value) => props.Set(nameID, value);
		public void SetTexture(string name, Texture value) => props.Set(Shader.PropertyToID(name), value);
		public void SetTexture(int nameID, Texture value) => props.Set(nameID, value);
		public Color GetColor(string name) => props.Get<Color>(Shader.PropertyToID(name));
		public Color GetColor(int nameID) => props.Get<Color>(nameID);

		public void EnableKeyword(string keyword) => keywords.Add(keyword);
		public void DisableKeyword(string keyword) => keywords.Remove(keyword);
		public void SetOverrideTag(string tag, string val) => tags[tag] = val;
		/// <summary>
		/// Always true, where Unity gives false for a pass the shader cannot use.
		/// </summary>
		public bool SetPass(int pass) => true;
	}

	public sealed class MaterialPropertyBlock
	{
		readonly ShaderProperties props = new ShaderProperties();
		public bool isEmpty => props.values.Count == 0;
		public void Clear() => props.values.Clear();
		public void SetFloat(string name, float value) => props.Set(Shader.PropertyToID(name), value);
		public void SetFloat(int nameID, float value) => props.Set(nameID, value);
		public void SetInt(string name, int value) => props.Set(Shader.PropertyToID(name), (float)value);
		public void SetColor(string name, Color value) => props.Set(Shader.PropertyToID(name), value);
		public void SetColor(int nameID, Color value) => props.Set(nameID, value);
		public void SetVector(string name, Vector4 value) => props.Set(Shader.PropertyToID(name), value);
		public void SetVector(int nameID, Vector4 value) => props.Set(nameID, value);
		public void SetTexture(string name, Texture value) => props.Set(Shader.PropertyToID(name), value);
		public void SetTexture(int nameID, Texture value) => props.Set(nameID, value);
		internal void CopyFrom(MaterialPropertyBlock other)
		{
			props.values.Clear();
			foreach (var kv in other.props.values) props.values[kv.Key] = kv.Value;
		}
	}

	public sealed class ComputeShader : Object
	{
		readonly List<string> kernels = new List<string>();
		readonly ShaderProperties props = new ShaderProperties();
		public int FindKernel(string name)
		{
			// Any name becomes a new kernel, where Unity treats a name the shader lacks as an
			// error.
			if (!kernels.Contains(name)) kernels.Add(name);
			return kernels.IndexOf(name);
		}
		public void SetTexture(int kernelIndex, string name, Texture texture) => props.Set(Shader.PropertyToID(kernelIndex + ":" + name), texture);
		public void SetTexture(int kernelIndex, int nameID, Texture texture) => props.Set(Shader.PropertyToID(kernelIndex + ":" + nameID), texture);
		public void SetFloat(string name, float val) => props.Set(Shader.PropertyToID(name), val);
		public void SetInt(string name, int val) => props.Set(Shader.PropertyToID(name), val);
		public void SetVector(string name, Vector4 val) => props.Set(Shader.PropertyToID(name), val);
		public void Dispatch(int kernelIndex, int threadGroupsX, int threadGroupsY, int threadGroupsZ) { }
	}
}
