/*
 * Common base for readback strategies. It stores the side length of the square texture; each
 * subclass here sizes its buffer to dataSize squared, so 256 means 65,536 pixels.
 */
using System;
using Unity.Collections;
using UnityEngine;

namespace ProjectAutomata
{

    public abstract class GPUReadbackStrategy : IGPUReadbackQueue, IDisposable
    {
        protected readonly int _dataSize;
        public abstract NativeArray<Color32> latestData { get; }
        public abstract void Enqueue(Texture texture);
        public abstract void Dispose();
        public GPUReadbackStrategy(int dataSize)
        {
            _dataSize = dataSize;
        }
    }
}
