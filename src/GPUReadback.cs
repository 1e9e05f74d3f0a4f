/*
 * Picks one of two readback strategies at construction and forwards latestData, Enqueue and
 * Dispose to it. allowAsync selects asynchronous GPU requests; otherwise pixels are copied
 * immediately through a texture of the given format.
 */
using System;
using Unity.Collections;
using UnityEngine;

namespace ProjectAutomata
{
    public class GPUReadback : IGPUReadbackQueue, IDisposable
    {
        private GPUReadbackStrategy gpuReadbackStrategy;

        /// <summary>
        /// format is used only by the on-demand path.
        /// </summary>
        public GPUReadback(int dataSize, TextureFormat format, bool allowAsync)
        {
            if (allowAsync)
            {
                gpuReadbackStrategy = new AsyncGPUReadbackStrategy(dataSize);
            }
            else
            {
                gpuReadbackStrategy = new OnDemandGPUReadbackStrategy(dataSize, format);
            }
        }
        public NativeArray<Color32> latestData => gpuReadbackStrategy.latestData;
        public void Enqueue(Texture texture)
        {
            gpuReadbackStrategy.Enqueue(texture);
        }

        public void Dispose()
        {
            gpuReadbackStrategy.Dispose();
        }
    }
}
