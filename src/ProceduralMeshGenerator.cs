/*
 * Gathers mesh data in public lists that callers fill directly, then builds a single-submesh Mesh
 * from them, reading the indices with the topology fixed at construction.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
	/// <summary>
	/// Collects vertices, normals, uvs and indices, and makes a one-submesh mesh of them.
	/// </summary>
	public class ProceduralMeshGenerator
	{
		public readonly List<Vector3> vertices = new List<Vector3>();
		public readonly List<Vector3> normals = new List<Vector3>();
		public readonly List<Vector2> uvs = new List<Vector2>();
		public readonly List<int> indices = new List<int>();
		private readonly MeshTopology topology;

		public ProceduralMeshGenerator(MeshTopology topology)
		{
			this.topology = topology;
		}

		/// <summary>
		/// The lists are not cleared here, so a second call builds a new mesh that also holds
		/// everything added before.
		/// </summary>
		public Mesh CreateMesh()
		{
			Mesh mesh = new Mesh();
			mesh.SetVertices(vertices);
			mesh.SetNormals(normals);
			mesh.SetUVs(0, uvs);
			mesh.SetIndices(indices.ToArray(), topology, 0);
			return mesh;
		}
	}
}
