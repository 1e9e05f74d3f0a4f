/*
 * Copies a Unity mesh's vertex positions, normals, first UV channel and submesh-0 indices into
 * persistent NativeArrays that job code can read. The instance owns these arrays, and Dispose must
 * be called to free them. Temporary managed lists are borrowed from ListPool and returned once the
 * copy is done.
 */
using Unity.Collections;
using Unity.Mathematics;

using UnityEngine;
using System;
using Unity.Burst;
using Unity.Jobs;
using ProjectAutomata.Jobs;


namespace ProjectAutomata {
    public class MeshInfo : IDisposable {
        public NativeArray<float3> vertices;
        public NativeArray<float3> normals;
        public NativeArray<float2> uvs;
        public NativeArray<int> indices;

        public MeshInfo(Mesh mesh) {
            var verts = ListPool<Vector3>.Get();
            var normals = ListPool<Vector3>.Get();
            var uvs = ListPool<Vector2>.Get();

            mesh.GetVertices(verts);
            mesh.GetNormals(normals);
            mesh.GetUVs(0, uvs);

            this.vertices = new NativeArray<float3>(verts.Count, Allocator.Persistent);
            this.normals = new NativeArray<float3>(normals.Count, Allocator.Persistent);
            // The UV array is sized by vertex count. The loop below indexes normals and UVs by
            // vertex index, so the mesh must have one normal and one UV per vertex.
            this.uvs = new NativeArray<float2>(verts.Count, Allocator.Persistent);
            // Only submesh 0's indices are copied, and any further submeshes are left out.
            this.indices = new NativeArray<int>(mesh.GetIndices(0), Allocator.Persistent);

            // Vector3 and Vector2 values become float3 and float2 through Unity.Mathematics'
            // implicit conversions.
            for (int i = 0; i < verts.Count; i++) {
                this.vertices[i] = verts[i];
                this.normals[i] = normals[i];
                this.uvs[i] = uvs[i];
            }

            ListPool<Vector3>.Return(verts);
            ListPool<Vector3>.Return(normals);
            ListPool<Vector2>.Return(uvs);
        }

        public void Dispose() {
            vertices.Dispose();
            normals.Dispose();
            uvs.Dispose();
            indices.Dispose();
        }
    }
}
