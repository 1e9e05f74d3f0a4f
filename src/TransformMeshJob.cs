using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;
using UnityEngine;

namespace ProjectAutomata.Jobs
{
	/// <summary>
	/// Moves a copy of a mesh's vertices and normals by a transform matrix.
	/// </summary>
	public struct TransformMeshJob : IJob
	{
		public NativeArray<float3> vertices;
		public NativeArray<float3> normals;
		public Matrix4x4 TRS;
		public NativeArray<float3> outVertices;
		public NativeArray<float3> outNormals;

		public void Execute()
		{
			for (int i = 0; i < vertices.Length; i++)
			{
				outVertices[i] = TRS.MultiplyPoint3x4(vertices[i]);
				outNormals[i] = TRS.MultiplyVector(normals[i]).normalized;
			}
		}
	}
}
