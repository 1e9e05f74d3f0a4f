// Stand-in for Unity.Collections: NativeArray over a managed array, allocator/option enums and the job-safety attributes.
using System;
using System.Collections;
using System.Collections.Generic;
using Unity.Jobs;

namespace Unity.Collections
{
	public enum Allocator { Invalid, None, Temp, TempJob, Persistent }
	public enum NativeArrayOptions { UninitializedMemory, ClearMemory }

	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Parameter)]
	public sealed class ReadOnlyAttribute : Attribute { }
	/// <summary>
	/// These attributes only mark code in this stub; Unity's safety system enforces them, and for
	/// example throws when a job writes to a [ReadOnly] array, but nothing here checks them.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Parameter)]
	public sealed class WriteOnlyAttribute : Attribute { }
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class NativeDisableParallelForRestrictionAttribute : Attribute { }
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class DeallocateOnJobCompletionAttribute : Attribute { }

	public struct NativeArray<T> : IDisposable, IEnumerable<T>, IEquatable<NativeArray<T>> where T : struct
	{
		T[] m_Array;

		/// <summary>
		/// The allocator and options are ignored, so the array is always zero-filled even with
		/// UninitializedMemory, and no allocator value is rejected.
		/// </summary>
		public NativeArray(int length, Allocator allocator, NativeArrayOptions options = NativeArrayOptions.ClearMemory)
		{
			if (length < 0) throw new ArgumentOutOfRangeException(nameof(length), "Length must be >= 0");
			m_Array = new T[length];
		}
		public NativeArray(T[] array, Allocator allocator)
		{
			if (array == null) throw new ArgumentNullException(nameof(array));
			m_Array = (T[])array.Clone();
		}
		public NativeArray(NativeArray<T> array, Allocator allocator) : this(array.ToArray(), allocator) { }

		// For other stand-ins (textures, read-backs) that hand out their own array without copying.
		internal static NativeArray<T> Over(T[] array) => new NativeArray<T> { m_Array = array };

		public bool IsCreated => m_Array != null;
		public int Length => Array.Length;
		T[] Array => m_Array ?? throw new ObjectDisposedException("The NativeArray has been deallocated, it is not allowed to access it");

		public T this[int index]
		{
			get => Array[index];
			set => Array[index] = value;
		}

		/// <summary>
		/// Only this copy of the struct loses its array; other copies keep reading and writing it,
		/// unlike Unity, where disposing invalidates every copy.
		/// </summary>
		public void Dispose() { m_Array = null; }
		public JobHandle Dispose(JobHandle inputDeps) { m_Array = null; return inputDeps; }

		public void CopyFrom(T[] array) => Copy(array, this);
		public void CopyFrom(NativeArray<T> array) => Copy(array, this);
		public void CopyTo(T[] array) => Copy(this, array);
		public void CopyTo(NativeArray<T> array) => Copy(this, array);
		public T[] ToArray() => (T[])Array.Clone();

		static void Check(int a, int b)
		{
			if (a != b) throw new ArgumentException("source and destination length must be the same");
		}
		public static void Copy(T[] src, NativeArray<T> dst) { Check(src.Length, dst.Length); System.Array.Copy(src, dst.Array, src.Length); }
		public static void Copy(NativeArray<T> src, T[] dst) { Check(src.Length, dst.Length); System.Array.Copy(src.Array, dst, dst.Length); }
		public static void Copy(NativeArray<T> src, NativeArray<T> dst) { Check(src.Length, dst.Length); System.Array.Copy(src.Array, dst.Array, dst.Length); }

		public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)Array).GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

		public bool Equals(NativeArray<T> o) => m_Array == o.m_Array;
		public override bool Equals(object o) => o is NativeArray<T> n && Equals(n);
		public override int GetHashCode() => m_Array?.GetHashCode() ?? 0;
		public static bool operator ==(NativeArray<T> a, NativeArray<T> b) => a.Equals(b);
		public static bool operator !=(NativeArray<T> a, NativeArray<T> b) => !a.Equals(b);
	}
}
