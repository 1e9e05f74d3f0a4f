/*
 * Fills a persistent square pixel buffer from asynchronous GPU readback requests, one per texture
 * passed to Enqueue, and returns that buffer through latestData.
 */
using System.Collections.Generic;
using Unity.Collections;
using UnityEngine;
using UnityEngine.Rendering;

namespace ProjectAutomata
{
    public class AsyncGPUReadbackStrategy : GPUReadbackStrategy
    {
        NativeArray<Color32> _result;
        Queue<AsyncGPUReadbackRequest> _requestQueue = new Queue<AsyncGPUReadbackRequest>();

        public AsyncGPUReadbackStrategy(int dataSize) : base(dataSize)
        {
            // The buffer is sized for a square texture, so a dataSize of 512 gives 262,144 pixels;
            // CopyFrom requires each finished readback to have that same length.
            _result = new NativeArray<Color32>(dataSize * dataSize, Allocator.Persistent);
        }

        public override NativeArray<Color32> latestData
        {
            get
            {
                if (_requestQueue.Count > 0)
                {

                    var request = _requestQueue.Peek();
                    // Only the oldest request is checked, so each read of latestData retires at
                    // most one request. A failed request is dropped and the previous result is
                    // returned unchanged.
                    if (request.hasError || request.done)
                    {
                        _requestQueue.Dequeue();
                        if (request.done && !request.hasError)
                        {
                            _result.CopyFrom(request.GetData<Color32>());
                        }
                    }
                }

                return _result;
            }
        }

        public override void Enqueue(Texture texture)
        {
            _requestQueue.Enqueue(AsyncGPUReadback.Request(texture));
        }

        public override void Dispose()
        {
            _result.Dispose();
            _requestQueue.Clear();
        }
    }
}
