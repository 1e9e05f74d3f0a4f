/*
 * Queues asynchronous GPU readbacks of textures and returns the most recent successful result in
 * one persistent Color32 buffer. Each GetLatestData call checks only the oldest pending request
 * and removes it once it has finished or failed. Only a successful request's pixels are copied in,
 * so the same buffer is returned unchanged until then.
 */
using System;
using Unity.Collections;
using UnityEngine;
using UnityEngine.Rendering;

namespace ProjectAutomata
{
    public class AsyncReadbackQueue : IDisposable
    {
        private NativeArray<Color32> _result;
        private System.Collections.Generic.Queue<AsyncGPUReadbackRequest> _requestQueue = new System.Collections.Generic.Queue<AsyncGPUReadbackRequest>();
		
        public AsyncReadbackQueue(int size)
        {
            // The size must equal the pixel count of every texture that is read back, because
            // NativeArray.CopyFrom requires both arrays to have the same length.
            _result = new NativeArray<Color32>(size, Allocator.Persistent);
        }

        public NativeArray<Color32> GetLatestData()
        {
            if (_requestQueue.Count > 0)
            {
                var request = _requestQueue.Peek();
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

        public void Enqueue(Texture texture)
        {
            _requestQueue.Enqueue(AsyncGPUReadback.Request(texture));
        }

        public void Dispose()
        {
            _result.Dispose();
            _requestQueue.Clear();
        }
    }
}
