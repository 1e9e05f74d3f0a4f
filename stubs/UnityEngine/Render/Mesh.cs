// Stand-in for UnityEngine.Mesh: keeps vertices, normals, uvs, colours and sub-mesh indices; bounds and normals are computed for real, tangents are not kept.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum MeshTopology { Triangles = 0, Quads = 2, Lines = 3, LineStrip = 4, Points = 5 }

	public sealed class Mesh : Object
	{
		Vector3[] verts = new Vector3[0];
		Vector3[] norms = new Vector3[0];
		Vector2[] uv0 = new Vector2[0];
		Color[] cols = new Color[0];
		// Replaced, never changed in place, so that a field copy (Instantiate) shares nothing that changes.
		int[][] subMeshes = { new int[0] };
		public Bounds bounds { get; set; }

		public Vector3[] vertices { get => (Vector3[])verts.Clone(); set { verts = (Vector3[])value.Clone(); RecalculateBounds(); } }
		public Vector3[] normals { get => (Vector3[])norms.Clone(); set => norms = (Vector3[])value.Clone(); }
		public Vector2[] uv { get => (Vector2[])uv0.Clone(); set => uv0 = (Vector2[])value.Clone(); }
		public Color[] colors { get => (Color[])cols.Clone(); set => cols = (Color[])value.Clone(); }
		public int[] triangles { get => subMeshes.SelectMany(s => s).ToArray(); set => subMeshes = new[] { (int[])value.Clone() }; }
		public int vertexCount => verts.Length;
		public int subMeshCount
		{
			get => subMeshes.Length;
			set
			{
				int[][] s = new int[Math.Max(value, 1)][];
				for (int i = 0; i < s.Length; i++) s[i] = i < subMeshes.Length ? subMeshes[i] : new int[0];
				subMeshes = s;
			}
		}

		public void Clear() => Clear(true);
		public void Clear(bool keepVertexLayout)
		{
			verts = new Vector3[0]; norms = new Vector3[0]; uv0 = new Vector2[0]; cols = new Color[0];
			subMeshes = new[] { new int[0] };
			bounds = default;
		}
		public void MarkDynamic() { }
		public void UploadMeshData(bool markNoLongerReadable) { }

		public void SetVertices(List<Vector3> inVertices) { verts = inVertices.ToArray(); RecalculateBounds(); }
		public void SetVertices(Vector3[] inVertices) => vertices = inVertices;
		public void SetNormals(List<Vector3> inNormals) => norms = inNormals.ToArray();
		/// <summary>
		/// Channels other than 0 are dropped, where Unity keeps several uv channels.
		/// </summary>
		public void SetUVs(int channel, List<Vector2> uvs) { if (channel == 0) uv0 = uvs.ToArray(); }
		public void SetColors(List<Color> inColors) => cols = inColors.ToArray();
		public void SetTriangles(List<int> triangles, int submesh) => SetTriangles(triangles.ToArray(), submesh);
		public void SetTriangles(int[] triangles, int submesh)
		{
			int[][] s = (int[][])subMeshes.Clone();
			// Grows the sub-mesh list for a larger index, where Unity refuses a submesh beyond
			// subMeshCount.
			if (submesh >= s.Length) Array.Resize(ref s, submesh + 1);
			s[submesh] = (int[])triangles.Clone();
			for (int i = 0; i < s.Length; i++) s[i] ??= new int[0];
			subMeshes = s;
		}
		/// <summary>
		/// The topology is dropped and indices are kept as triangles, so RecalculateNormals and
		/// triangles treat lines or points as triangles, unlike Unity.
		/// </summary>
		public void SetIndices(int[] indices, MeshTopology topology, int submesh) => SetTriangles(indices, submesh);
		public void GetVertices(List<Vector3> result) { result.Clear(); result.AddRange(verts); }
		public void GetNormals(List<Vector3> result) { result.Clear(); result.AddRange(norms); }
		public void GetUVs(int channel, List<Vector2> result) { result.Clear(); if (channel == 0) result.AddRange(uv0); }
		public int[] GetIndices(int submesh) => (int[])subMeshes[submesh].Clone();
		public int[] GetTriangles(int submesh) => GetIndices(submesh);

		public void RecalculateBounds()
		{
			if (verts.Length == 0) { bounds = default; return; }
			Vector3 min = verts[0], max = verts[0];
			foreach (Vector3 v in verts) { min = Vector3.Min(min, v); max = Vector3.Max(max, v); }
			bounds = new Bounds((min + max) * 0.5f, max - min);
		}
		// The stand-in keeps no tangents.
		public void RecalculateTangents() { }
		public void RecalculateNormals()
		{
			var n = new Vector3[verts.Length];
			foreach (int[] tris in subMeshes)
				for (int i = 0; i + 2 < tris.Length; i += 3)
				{
					Vector3 face = Vector3.Cross(verts[tris[i + 1]] - verts[tris[i]], verts[tris[i + 2]] - verts[tris[i]]);
					n[tris[i]] += face; n[tris[i + 1]] += face; n[tris[i + 2]] += face;
				}
			for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
			norms = n;
		}
	}
}
