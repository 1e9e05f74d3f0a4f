// Stand-in for UnityEngine.Rendering: command buffers that record nothing, render target handles, GPU readback that answers at once, rendering enums.
using System;
using Unity.Collections;

namespace UnityEngine.Rendering
{
	public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
	public enum OpaqueSortMode { Default, FrontToBack, NoDistanceSort }
	public enum CameraEvent { BeforeDepthTexture, AfterDepthTexture, BeforeDepthNormalsTexture, AfterDepthNormalsTexture, BeforeGBuffer, AfterGBuffer, BeforeLighting, AfterLighting, BeforeFinalPass, AfterFinalPass, BeforeForwardOpaque, AfterForwardOpaque, BeforeImageEffectsOpaque, AfterImageEffectsOpaque, BeforeSkybox, AfterSkybox, BeforeForwardAlpha, AfterForwardAlpha, BeforeImageEffects, AfterImageEffects, AfterEverything }
	public enum BuiltinRenderTextureType { None = 0, CurrentActive = 1, CameraTarget = 2, Depth = 3, DepthNormals = 4 }

	public struct RenderTargetIdentifier
	{
		public readonly int nameID;
		public readonly BuiltinRenderTextureType type;
		public readonly Texture texture;
		public RenderTargetIdentifier(int nameID) { this.nameID = nameID; type = BuiltinRenderTextureType.None; texture = null; }
		public RenderTargetIdentifier(BuiltinRenderTextureType type) { nameID = 0; this.type = type; texture = null; }
		public RenderTargetIdentifier(Texture texture) { nameID = 0; type = BuiltinRenderTextureType.None; this.texture = texture; }
		public static implicit operator RenderTargetIdentifier(int nameID) => new RenderTargetIdentifier(nameID);
		public static implicit operator RenderTargetIdentifier(BuiltinRenderTextureType type) => new RenderTargetIdentifier(type);
		public static implicit operator RenderTargetIdentifier(Texture texture) => new RenderTargetIdentifier(texture);
	}

	/// <summary>
	/// Every method here is empty and records nothing, unlike Unity, whose CommandBuffer queues
	/// each call as a command to run when the buffer is executed; so no blit, dispatch, copy or
	/// global setting ever takes effect.
	/// </summary>
	public class CommandBuffer : IDisposable
	{
		public string name { get; set; }
		public void Dispose() { }
		public void Clear() { }
		public void BeginSample(string name) { }
		public void EndSample(string name) { }
		public void Blit(RenderTargetIdentifier source, RenderTargetIdentifier dest) { }
		public void Blit(RenderTargetIdentifier source, RenderTargetIdentifier dest, Material mat, int pass = -1) { }
		public void GetTemporaryRT(int nameID, RenderTextureDescriptor desc) { }
		public void GetTemporaryRT(int nameID, int width, int height, int depthBuffer = 0, FilterMode filter = FilterMode.Point, RenderTextureFormat format = RenderTextureFormat.Default, RenderTextureReadWrite readWrite = RenderTextureReadWrite.Default, int antiAliasing = 1, bool enableRandomWrite = false) { }
		public void ReleaseTemporaryRT(int nameID) { }
		public void SetComputeTextureParam(ComputeShader computeShader, int kernelIndex, string name, RenderTargetIdentifier rt) { }
		public void SetComputeTextureParam(ComputeShader computeShader, int kernelIndex, int nameID, RenderTargetIdentifier rt) { }
		public void SetComputeVectorParam(ComputeShader computeShader, string name, Vector4 val) { }
		public void SetComputeVectorParam(ComputeShader computeShader, int nameID, Vector4 val) { }
		public void DispatchCompute(ComputeShader computeShader, int kernelIndex, int threadGroupsX, int threadGroupsY, int threadGroupsZ) { }
		public void CopyTexture(RenderTargetIdentifier src, RenderTargetIdentifier dst) { }
		public void CopyTexture(RenderTargetIdentifier src, int srcElement, int srcMip, RenderTargetIdentifier dst, int dstElement, int dstMip) { }
		public void SetGlobalTexture(string name, RenderTargetIdentifier value) { }
		public void SetGlobalTexture(int nameID, RenderTargetIdentifier value) { }
		public void SetGlobalFloat(string name, float value) { }
		public void SetGlobalFloat(int nameID, float value) { }
	}

	// The stand-in reads back at once: a request is done when made and holds the texture's pixels (render textures hold none: zeros).
	public struct AsyncGPUReadbackRequest
	{
		internal Color32[] data;
		public bool done => true;
		public bool hasError => data == null;
		public NativeArray<T> GetData<T>(int layer = 0) where T : struct => new NativeArray<T>(System.Runtime.InteropServices.MemoryMarshal.Cast<Color32, T>(data).ToArray(), Allocator.None);
	}

	public static class AsyncGPUReadback
	{
		/// <summary>
		/// A Texture2D is read from its CPU-side pixel array, so changes made since the last Apply
		/// show up here, while Unity reads the GPU copy.
		/// </summary>
		public static AsyncGPUReadbackRequest Request(Texture src) =>
			new AsyncGPUReadbackRequest { data = src is Texture2D t ? t.GetPixels32() : new Color32[src.width * src.height] };
	}
}
