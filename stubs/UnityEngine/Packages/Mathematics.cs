// Stand-in for Unity.Mathematics: the float2/float3 vector types and math functions that the game uses, computed for real.
using System;

namespace Unity.Mathematics
{
	[Serializable]
	public struct float2 : IEquatable<float2>
	{
		public float x, y;

		public float2(float x, float y) { this.x = x; this.y = y; }

		public static implicit operator float2(UnityEngine.Vector2 v) => new float2(v.x, v.y);
		public static implicit operator UnityEngine.Vector2(float2 v) => new UnityEngine.Vector2(v.x, v.y);

		public bool Equals(float2 o) => x == o.x && y == o.y;
		public override bool Equals(object o) => o is float2 v && Equals(v);
		/// <summary>
		/// Hash values come from HashCode.Combine, which is seeded afresh in each process, so they
		/// differ from Unity.Mathematics, whose GetHashCode uses math.hash; equality does not
		/// depend on them.
		/// </summary>
		public override int GetHashCode() => HashCode.Combine(x, y);
		public override string ToString() => FormattableString.Invariant($"float2({x}f, {y}f)");
	}

	[Serializable]
	public struct float3 : IEquatable<float3>
	{
		public float x, y, z;

		public float3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

		public static implicit operator float3(float v) => new float3(v, v, v);
		public static implicit operator float3(UnityEngine.Vector3 v) => new float3(v.x, v.y, v.z);
		public static implicit operator UnityEngine.Vector3(float3 v) => new UnityEngine.Vector3(v.x, v.y, v.z);
		public static float3 operator +(float3 a, float3 b) => new float3(a.x + b.x, a.y + b.y, a.z + b.z);
		public static float3 operator -(float3 a, float3 b) => new float3(a.x - b.x, a.y - b.y, a.z - b.z);
		public static float3 operator *(float3 a, float3 b) => new float3(a.x * b.x, a.y * b.y, a.z * b.z);
		public static float3 operator /(float3 a, float3 b) => new float3(a.x / b.x, a.y / b.y, a.z / b.z);

		public bool Equals(float3 o) => x == o.x && y == o.y && z == o.z;
		public override bool Equals(object o) => o is float3 v && Equals(v);
		public override int GetHashCode() => HashCode.Combine(x, y, z);
		public override string ToString() => FormattableString.Invariant($"float3({x}f, {y}f, {z}f)");
	}

	public static class math
	{
		public static float dot(float3 a, float3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
		public static float3 cross(float3 a, float3 b) => new float3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
		public static float length(float3 v) => (float)Math.Sqrt(dot(v, v));
		public static float3 normalize(float3 v) => v / length(v);
		public static float3 lerp(float3 a, float3 b, float t) => a + (b - a) * t;
		public static float min(float a, float b) => Math.Min(a, b);
		public static float max(float a, float b) => Math.Max(a, b);
		public static float clamp(float v, float a, float b) => Math.Max(a, Math.Min(b, v));
	}
}
