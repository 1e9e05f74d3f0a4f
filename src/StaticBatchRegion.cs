/*
 * Keeps the mesh instances of each owning GameObject and turns them into one combined mesh per
 * material. Edits only mark the region dirty. StartJob schedules one TransformMeshJob per instance
 * under a single combined handle. CleanUpJob then waits for that handle, copies the job outputs
 * into new meshes that replace the old ones, and frees the job buffers. StartJob should run only
 * when NeedsUpdate is true, and CleanUpJob needs a started pass to read.
 */
using System.Collections.Generic;
using System.Linq;
using ProjectAutomata.Jobs;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;
using UnityEngine;

namespace ProjectAutomata
{
	/// <summary>
	/// Merges the static mesh instances inside one square of the world into one mesh per
	/// material. Changes mark the region dirty; StartJob transforms every instance, CleanUpJob
	/// builds the merged meshes, and CustomLateUpdate draws them.
	/// </summary>
	public class StaticBatchRegion : MonoBehaviour
	{
		private StaticBatching _batching;
		private int _x, _y, _size, _index;
		private readonly Dictionary<GameObject, List<MeshInstance>> _instances = new Dictionary<GameObject, List<MeshInstance>>();
		private readonly Dictionary<Material, Mesh> _batches = new Dictionary<Material, Mesh>();
		/// <summary>
		/// Non-null from StartJob until CleanUpJob. It pairs each instance with its job so that the
		/// instance's indices and material can be matched to the job's output.
		/// </summary>
		private List<KeyValuePair<MeshInstance, TransformMeshJob>> _jobs;
		private JobHandle _handle;
		private bool _dirty;

		/// <summary>
		/// False while a pass is running, so a new StartJob cannot replace the job list while its
		/// buffers are still undisposed.
		/// </summary>
		public bool NeedsUpdate => _dirty && _jobs == null;
		public bool JobComplete => _jobs != null && _handle.IsCompleted;

		public void Init(StaticBatching batching, int x, int y, int size, int index)
		{
			_batching = batching;
			_x = x;
			_y = y;
			_size = size;
			_index = index;
		}

		public void FullRebuild()
		{
			_dirty = true;
		}

		public void Insert(GameObject owner, MeshInstance instance)
		{
			InstancesOf(owner).Add(instance);
			_dirty = true;
		}

		public void RemoveFromOwner(GameObject owner)
		{
			// Marks the region dirty only if the owner had instances, and never clears an earlier
			// dirty flag.
			_dirty |= _instances.Remove(owner);
		}

		/// <summary>
		/// Replaces the owner's instance of the same mesh part, or adds it.
		/// </summary>
		public void UpdateInstance(GameObject owner, MeshInstance instance)
		{
			var list = InstancesOf(owner);
			int i = list.FindIndex(m => m.meshInfo == instance.meshInfo);
			if (i < 0)
				list.Add(instance);
			else
				list[i] = instance;
			_dirty = true;
		}

		private List<MeshInstance> InstancesOf(GameObject owner)
		{
			if (!_instances.TryGetValue(owner, out var list))
				_instances[owner] = list = new List<MeshInstance>();
			return list;
		}

		public void StartJob()
		{
			// Cleared before scheduling, so edits made while the jobs run set it again and cause
			// another pass.
			_dirty = false;
			_jobs = new List<KeyValuePair<MeshInstance, TransformMeshJob>>();
			foreach (var instance in _instances.Values.SelectMany(l => l))
			{
				var job = new TransformMeshJob
				{
					vertices = instance.meshInfo.vertices,
					normals = instance.meshInfo.normals,
					TRS = instance.TRS,
					outVertices = new NativeArray<float3>(instance.meshInfo.vertices.Length, Allocator.TempJob),
					outNormals = new NativeArray<float3>(instance.meshInfo.vertices.Length, Allocator.TempJob)
				};
				// Completing the combined handle waits for every job scheduled in this pass.
				_handle = JobHandle.CombineDependencies(_handle, job.Schedule());
				_jobs.Add(new KeyValuePair<MeshInstance, TransformMeshJob>(instance, job));
			}
		}

		public void ForceFinishJob()
		{
			_handle.Complete();
			CleanUpJob();
		}

		public void CleanUpJob()
		{
			_handle.Complete();
			// Old batches are destroyed first, so a material with no instances left stops being
			// drawn.
			foreach (var mesh in _batches.Values)
				Destroy(mesh);
			_batches.Clear();
			foreach (var group in _jobs.GroupBy(j => j.Key.material))
			{
				var vertices = new List<Vector3>();
				var normals = new List<Vector3>();
				var indices = new List<int>();
				foreach (var job in group)
				{
					// Indices are shifted by the number of vertices already added: if the first
					// instance brought 4 vertices, the second instance's index 0 becomes 4.
					int offset = vertices.Count;
					indices.AddRange(job.Key.meshInfo.indices.Select(i => i + offset));
					vertices.AddRange(job.Value.outVertices.Select(v => (Vector3)v));
					normals.AddRange(job.Value.outNormals.Select(v => (Vector3)v));
					job.Value.outVertices.Dispose();
					job.Value.outNormals.Dispose();
				}
				var mesh = new Mesh { name = "Static Batch " + _index };
				mesh.SetVertices(vertices);
				mesh.SetNormals(normals);
				mesh.SetTriangles(indices, 0);
				_batches[group.Key] = mesh;
			}
			// Ends the pass, so NeedsUpdate can become true again.
			_jobs = null;
		}

		public void CustomLateUpdate()
		{
			// Graphics.DrawMesh draws for a single frame, so this has to be called every frame.
			// The identity matrix uses the vertices as stored.
			foreach (var batch in _batches)
				Graphics.DrawMesh(batch.Value, Matrix4x4.identity, batch.Key, gameObject.layer);
		}
	}
}
