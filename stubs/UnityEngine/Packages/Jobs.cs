// Stand-in for Unity.Jobs, UnityEngine.Jobs and Unity.Burst: jobs run their Execute at once on the calling thread; Burst compiles nothing.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Jobs;

namespace Unity.Burst
{
	[AttributeUsage(AttributeTargets.Struct | AttributeTargets.Class | AttributeTargets.Method | AttributeTargets.Assembly)]
	public class BurstCompileAttribute : Attribute { }
}

namespace Unity.Jobs
{
	public interface IJob { void Execute(); }
	public interface IJobParallelFor { void Execute(int index); }

	public struct JobHandle
	{
		/// <summary>
		/// Reports true and Complete does nothing, since every Schedule here has already run the
		/// job before returning its handle.
		/// </summary>
		public bool IsCompleted => true;
		public void Complete() { }
		public static void ScheduleBatchedJobs() { }
		public static JobHandle CombineDependencies(JobHandle a, JobHandle b) => default;
	}

	public static class IJobExtensions
	{
		public static JobHandle Schedule<T>(this T job, JobHandle dependsOn = default) where T : struct, IJob { job.Execute(); return default; }
		public static void Run<T>(this T job) where T : struct, IJob { job.Execute(); }
	}

	public static class IJobParallelForExtensions
	{
		/// <summary>
		/// innerloopBatchCount and dependsOn are ignored, and indices run one by one from 0 upward,
		/// whereas Unity may spread batches over worker threads in any order.
		/// </summary>
		public static JobHandle Schedule<T>(this T job, int arrayLength, int innerloopBatchCount, JobHandle dependsOn = default) where T : struct, IJobParallelFor
		{
			job.Run(arrayLength);
			return default;
		}
		public static void Run<T>(this T job, int arrayLength) where T : struct, IJobParallelFor
		{
			for (int i = 0; i < arrayLength; i++) job.Execute(i);
		}
	}
}

namespace UnityEngine.Jobs
{
	using Unity.Jobs;

	public interface IJobParallelForTransform { void Execute(int index, TransformAccess transform); }

	// A job's view of one transform; its values read and write the transform itself.
	public struct TransformAccess
	{
		readonly Transform t;
		internal TransformAccess(Transform t) { this.t = t; }

		public Vector3 position { get => t.position; set => t.position = value; }
		public Quaternion rotation { get => t.rotation; set => t.rotation = value; }
		public Vector3 localPosition { get => t.localPosition; set => t.localPosition = value; }
		public Quaternion localRotation { get => t.localRotation; set => t.localRotation = value; }
		public Vector3 localScale { get => t.localScale; set => t.localScale = value; }
	}

	public struct TransformAccessArray : IDisposable
	{
		List<Transform> m_Transforms;

		public TransformAccessArray(int capacity, int desiredJobCount = -1) { m_Transforms = new List<Transform>(capacity); }
		public TransformAccessArray(Transform[] transforms, int desiredJobCount = -1) { m_Transforms = new List<Transform>(transforms); }

		public bool isCreated => m_Transforms != null;
		public int length => m_Transforms.Count;
		public int capacity { get => m_Transforms.Capacity; set => m_Transforms.Capacity = value; }
		public Transform this[int index] { get => m_Transforms[index]; set => m_Transforms[index] = value; }

		public void Add(Transform transform) => m_Transforms.Add(transform);
		public void RemoveAtSwapBack(int index)
		{
			m_Transforms[index] = m_Transforms[m_Transforms.Count - 1];
			m_Transforms.RemoveAt(m_Transforms.Count - 1);
		}
		public void SetTransforms(Transform[] transforms) { m_Transforms = new List<Transform>(transforms); }
		public void Dispose() { m_Transforms = null; }
	}

	public static class IJobParallelForTransformExtensions
	{
		public static JobHandle Schedule<T>(this T job, TransformAccessArray transforms, JobHandle dependsOn = default) where T : struct, IJobParallelForTransform
		{
			job.RunReadOnly(transforms);
			return default;
		}
		public static void RunReadOnly<T>(this T job, TransformAccessArray transforms) where T : struct, IJobParallelForTransform
		{
			for (int i = 0; i < transforms.length; i++) job.Execute(i, new TransformAccess(transforms[i]));
		}
	}
}
