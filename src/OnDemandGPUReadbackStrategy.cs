/*
 * Copies texture pixels into a persistent buffer synchronously inside Enqueue, so latestData is
 * current as soon as the call returns.
 */
using Unity.Collections;
using UnityEngine;

namespace ProjectAutomata
{
    public class OnDemandGPUReadbackStrategy : GPUReadbackStrategy
    {
        Texture2D _readbackTexture;
        protected NativeArray<Color32> _data;

        public OnDemandGPUReadbackStrategy(int dataSize, TextureFormat format) : base(dataSize)
        {
            _data = new NativeArray<Color32>(dataSize * dataSize, Allocator.Persistent);
            _readbackTexture = new Texture2D(dataSize, dataSize, format, false);
            _readbackTexture.filterMode = FilterMode.Point;
        }
        public override NativeArray<Color32> latestData => _data;

        public override void Dispose()
        {
            _data.Dispose();
        }

        public override void Enqueue(Texture texture)
        {
            if (texture is RenderTexture)
            {
                // ReadPixels reads from the active render target, so the render texture is made
                // active first and cleared afterwards. Only the lower-left dataSize square is
                // copied.
                RenderTexture.active = texture as RenderTexture;
                _readbackTexture.ReadPixels(new Rect(0, 0, _dataSize, _dataSize), 0, 0);
                _readbackTexture.Apply();
                _data.CopyFrom(_readbackTexture.GetPixels32());
                RenderTexture.active = null;
            }
            else if (texture is Texture2D)
            {
                var t2d = texture as Texture2D;
                t2d.Apply();
                // The raw data is reinterpreted as Color32, so it matches _data only for a
                // 4-byte-per-pixel texture with dataSize squared pixels. Other texture types leave
                // _data unchanged.
                t2d.GetRawTextureData<Color32>().CopyTo(_data);
            }
        }
    }

}
