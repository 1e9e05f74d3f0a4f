/*
 * Queues textures for reading back from the GPU and exposes the latest result as a NativeArray of
 * Color32 values.
 */
using Unity.Collections;
using UnityEngine;

namespace ProjectAutomata
{
	public interface IGPUReadbackQueue
	{
		NativeArray<Color32> latestData { get; }

		void Enqueue(Texture texture);
	}
}
