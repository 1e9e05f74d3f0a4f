// Stand-in for UnityEngine.Rendering.PostProcessing (post-processing stack v2) and v1's GraphicsUtils: profiles, volumes, effect settings and parameters keep their values; nothing is rendered.
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering.PostProcessing
{
	public enum PostProcessEvent { BeforeTransparent, BeforeStack, AfterStack }
	public enum TextureParameterDefault { None, Black, White, Transparent, Lut2D }

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class PostProcessAttribute : Attribute
	{
		/// <summary>
		/// The arguments are dropped, unlike Unity, whose attribute keeps the renderer type, event
		/// and menu item.
		/// </summary>
		public PostProcessAttribute(Type renderer, PostProcessEvent eventType, string menuItem, bool allowInSceneView = true) { }
	}

	public abstract class ParameterOverride
	{
		public bool overrideState;
		internal abstract object Boxed { get; }
		public T GetValue<T>() => (T)Boxed;
	}

	[Serializable]
	public class ParameterOverride<T> : ParameterOverride
	{
		public T value;
		internal override object Boxed => value;
		public void Override(T x) { overrideState = true; value = x; }
		public static implicit operator T(ParameterOverride<T> prop) => prop.value;
	}

	[Serializable] public sealed class FloatParameter : ParameterOverride<float> { }
	[Serializable] public sealed class IntParameter : ParameterOverride<int> { }
	[Serializable] public sealed class BoolParameter : ParameterOverride<bool> { }
	[Serializable] public sealed class ColorParameter : ParameterOverride<Color> { }
	[Serializable] public sealed class TextureParameter : ParameterOverride<Texture> { public TextureParameterDefault defaultState = TextureParameterDefault.Black; }

	[Serializable]
	public class PostProcessEffectSettings : ScriptableObject
	{
		public BoolParameter enabled = new BoolParameter { value = true };
		public virtual bool IsEnabledAndSupported(PostProcessRenderContext context) => enabled.value;
	}

	[Serializable] public sealed class Bloom : PostProcessEffectSettings { }
	[Serializable] public sealed class Vignette : PostProcessEffectSettings { }
	[Serializable] public sealed class ColorGrading : PostProcessEffectSettings { public FloatParameter temperature = new FloatParameter(); }
	[Serializable]
	public sealed class DepthOfField : PostProcessEffectSettings
	{
		public FloatParameter focusDistance = new FloatParameter { value = 10f };
		public FloatParameter aperture = new FloatParameter { value = 5.6f };
	}

	public sealed class PostProcessProfile : ScriptableObject
	{
		public List<PostProcessEffectSettings> settings = new List<PostProcessEffectSettings>();
		public T GetSetting<T>() where T : PostProcessEffectSettings
		{
			foreach (PostProcessEffectSettings s in settings) if (s is T t) return t;
			return null;
		}
	}

	public sealed class PostProcessVolume : MonoBehaviour
	{
		public PostProcessProfile sharedProfile;
		PostProcessProfile instance;
		public PostProcessProfile profile
		{
			get { if (instance == null && sharedProfile != null) instance = Instantiate(sharedProfile); return instance; }
			set => instance = value;
		}
	}

	public sealed class PostProcessLayer : MonoBehaviour
	{
		public enum Antialiasing { None, FastApproximateAntialiasing, SubpixelMorphologicalAntialiasing, TemporalAntialiasing }
		public Antialiasing antialiasingMode = Antialiasing.None;
	}

	public sealed class PostProcessResources : ScriptableObject
	{
		public sealed class ComputeShaders { public ComputeShader gaussianDownsample; }
		public ComputeShaders computeShaders = new ComputeShaders();
	}

	public sealed class PropertySheet
	{
		public MaterialPropertyBlock properties { get; } = new MaterialPropertyBlock();
	}

	public sealed class PropertySheetFactory
	{
		readonly Dictionary<Shader, PropertySheet> sheets = new Dictionary<Shader, PropertySheet>();
		public PropertySheet Get(Shader shader)
		{
			if (!sheets.TryGetValue(shader, out PropertySheet s)) sheets[shader] = s = new PropertySheet();
			return s;
		}
	}

	public sealed class PostProcessRenderContext
	{
		public CommandBuffer command { get; set; }
		public RenderTargetIdentifier source { get; set; }
		public RenderTargetIdentifier destination { get; set; }
		public RenderTextureFormat sourceFormat { get; set; }
		public int width { get; set; }
		public int height { get; set; }
		public PropertySheetFactory propertySheets { get; set; } = new PropertySheetFactory();
		public PostProcessResources resources { get; set; }
	}

	public abstract class PostProcessEffectRenderer
	{
		public virtual void Init() { }
		public virtual void Release() { }
		public abstract void Render(PostProcessRenderContext context);
	}

	public abstract class PostProcessEffectRenderer<T> : PostProcessEffectRenderer where T : PostProcessEffectSettings
	{
		public T settings { get; internal set; }
	}

	public static class RuntimeUtilities
	{
		/// <summary>
		/// Both overloads are empty, whereas the post-processing stack draws a full-screen triangle
		/// from source to destination into the buffer.
		/// </summary>
		public static void BlitFullscreenTriangle(this CommandBuffer cmd, RenderTargetIdentifier source, RenderTargetIdentifier destination, bool clear = false) { }
		public static void BlitFullscreenTriangle(this CommandBuffer cmd, RenderTargetIdentifier source, RenderTargetIdentifier destination, PropertySheet propertySheet, int pass, bool clear = false) { }
	}
}

namespace UnityEngine.PostProcessing
{
	public static class GraphicsUtils
	{
		/// <summary>
		/// Always calls Object.Destroy, while the post-processing v1 helper uses DestroyImmediate
		/// in the editor outside play mode.
		/// </summary>
		public static void Destroy(Object obj) { if (obj != null) Object.Destroy(obj); }
	}
}
