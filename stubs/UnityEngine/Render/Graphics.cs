// Stand-in for UnityEngine's Graphics, GL and Gizmos (draw nothing), QualitySettings, RenderSettings and Light (keep their values), and the display enums.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum ShadowQuality { Disable, HardOnly, All }
	public enum ShadowResolution { Low, Medium, High, VeryHigh }
	public enum ShadowProjection { CloseFit, StableFit }
	public enum AnisotropicFiltering { Disable, Enable, ForceEnable }
	public enum FullScreenMode { ExclusiveFullScreen, FullScreenWindow, MaximizedWindow, Windowed }

	public struct Resolution
	{
		public int width { get; set; }
		public int height { get; set; }
		public int refreshRate { get; set; }
		public override string ToString() => width + " x " + height + " @ " + refreshRate + "Hz";
	}

	public static class Graphics
	{
		/// <summary>
		/// Neither Blit overload changes RenderTexture.active, unlike Unity, where dest is left as
		/// the active render target.
		/// </summary>
		public static void Blit(Texture source, RenderTexture dest) { }
		public static void Blit(Texture source, RenderTexture dest, Material mat, int pass = -1) { }
		public static void CopyTexture(Texture src, Texture dst) { }
		public static void DrawMesh(Mesh mesh, Vector3 position, Quaternion rotation, Material material, int layer) { }
		public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer) { }
		public static void DrawMeshNow(Mesh mesh, Matrix4x4 matrix) { }
		public static void DrawMeshInstanced(Mesh mesh, int submeshIndex, Material material, List<Matrix4x4> matrices, MaterialPropertyBlock properties) { }
		public static void SetRenderTarget(RenderTexture rt) => RenderTexture.active = rt;
		/// <summary>
		/// Ignores the setup and leaves RenderTexture.active as it was, unlike Unity, which binds
		/// the given buffers.
		/// </summary>
		public static void SetRenderTarget(RenderTargetSetup setup) { }
	}

	public struct RenderTargetSetup
	{
		public RenderBuffer[] color;
		public RenderBuffer depth;
		public RenderTargetSetup(RenderBuffer color, RenderBuffer depth) { this.color = new[] { color }; this.depth = depth; }
	}

	public static class GL
	{
		public const int TRIANGLES = 4;
		public static void Begin(int mode) { }
		public static void End() { }
		public static void Vertex(Vector3 v) { }
		public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor) { }
	}

	public static class Gizmos
	{
		public static Color color { get; set; } = Color.white;
		public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
		public static void DrawCube(Vector3 center, Vector3 size) { }
		public static void DrawWireCube(Vector3 center, Vector3 size) { }
		public static void DrawSphere(Vector3 center, float radius) { }
		public static void DrawLine(Vector3 from, Vector3 to) { }
		public static void DrawRay(Vector3 from, Vector3 direction) { }
	}

	public static class QualitySettings
	{
		public static ShadowQuality shadows { get; set; } = ShadowQuality.All;
		public static ShadowResolution shadowResolution { get; set; } = ShadowResolution.Medium;
		public static ShadowProjection shadowProjection { get; set; } = ShadowProjection.StableFit;
		public static int shadowCascades { get; set; } = 2;
		public static float shadowDistance { get; set; } = 150f;
		public static AnisotropicFiltering anisotropicFiltering { get; set; } = AnisotropicFiltering.Enable;
		public static int vSyncCount { get; set; } = 1;
	}

	public sealed class Light : Behaviour
	{
		public float intensity { get; set; } = 1f;
	}

	public static class RenderSettings
	{
		public static bool fog { get; set; }
		public static Color ambientEquatorColor { get; set; }
	}
}
