/*
 * Wraps a ComputeShader that steps a square, double-buffered simulation. Two random-write render
 * textures alternate as input and output, named CPU-side Texture2Ds and float parameters are bound
 * by name on every dispatch, and an optional post-process kernel turns each new frame into a
 * display texture. The constructor creates the frames and runs the init kernel on both. Callers
 * then register textures, write pixels or raw data, which marks them dirty, and call Dispatch,
 * which uploads dirty textures, runs the kernels, queues a GPU readback and swaps the buffers.
 * ImportFrame and ReadLastFrame move a whole frame into or out of the current front buffer.
 */
using System;
using System.Collections.Generic;
using Unity.Collections;
using UnityEngine;


namespace ProjectAutomata
{
    public class ComputeWrapper: IDisposable
    {
        /// <summary>
        /// The two simulation frames. The front one is the input of the next dispatch, and the back
        /// one receives its output.
        /// </summary>
        private readonly RenderTexture[] _frames = new RenderTexture[2];
        private RenderTexture _postprocessFrame;

        private readonly ComputeShader _computeShader;
        private readonly int _inputSize;
        private int _currentFrameIndex;

        /// <summary>
        /// Every dispatch uses the input size divided by these dimensions as its thread-group
        /// counts; for example, 1024 / 8 gives 128 groups per axis.
        /// </summary>
        private Vector3Int _blockSize = new(8, 8, 1);
        private readonly Dictionary<string, Texture2D> _textureData = new();
        private readonly Dictionary<string, float> _numberData = new();
        /// <summary>
        /// Names of textures written on the CPU since registration; Dispatch calls Apply on each of
        /// them so the GPU sees the changes.
        /// </summary>
        private readonly HashSet<string> _dirtyTextures = new();

        private TextureFormat _importFormat;

        /// <summary>
        /// Receives each dispatched output frame and exposes the most recent completed readback as
        /// resultData.
        /// </summary>
        private GPUReadback _requestQueue;

        /// <summary>
        /// With two frames this toggles between 0 and 1.
        /// </summary>
        private int
            _nextFrameIndex => (_currentFrameIndex + 1) % _frames.Length;

        private string
            _initKernelName = string.Empty,
            _mainKernelName = string.Empty,
            _postprocessKernelName = string.Empty,
            _importKernelName = string.Empty;

        /// <summary>
        /// A zeroed colour array of inputSize squared entries, used by InitTexture to clear each
        /// new texture.
        /// </summary>
        private Color[] _emptyArray;

        public RenderTexture frontBuffer => _frames[_currentFrameIndex];
        public RenderTexture backBuffer => _frames[_nextFrameIndex];
        public Texture resultTexture => _postprocessFrame;
        public NativeArray<Color32> resultData => _requestQueue.latestData;
        public Vector3Int blockSize
        {
            get => _blockSize;
            set => _blockSize = value;
        }

        /// <summary>
        /// Creates both frames and the post-process target from the first supported format in each
        /// list, stores the kernel names and the import format, sets up the readback queue, and
        /// finally runs the init kernel.
        /// </summary>
        public ComputeWrapper(
            ComputeShader shader, 
            int inputSize,
            string initKernel,
            string mainKernel, 
            RenderTextureFormat[] frameFormats,
            string postprocessKernel,
            RenderTextureFormat[] postProcessFormats,
            string importKernel,
            TextureFormat importFormat, 
            TextureFormat resultFormat
        ){
            // This array is used to empty all textures, which is saved to every texture format
            _emptyArray = new Color[inputSize * inputSize];
            for (var i = 0; i < inputSize * inputSize; ++i)
            {
                _emptyArray[i] = new Color(0f, 0f, 0f, 0f);
            }

            _computeShader = shader;
            _inputSize = inputSize;
            Debug.Log("Creating Frames");
            _frames[0] = InitRenderTexture(_inputSize, frameFormats);
            _frames[1] = InitRenderTexture(_inputSize, frameFormats);
            Debug.Log("Creating Post processing");
            _postprocessFrame = InitRenderTexture(_inputSize, postProcessFormats);

            if (_frames[0] == null || _frames[1] == null || (!_frames[0].IsCreated() || !_frames[0].IsCreated()))
                Debug.LogError("ComputeWrapper Error: Could not create RenderTextures for frames");

            if (_postprocessFrame == null || !_postprocessFrame.IsCreated())
                Debug.LogError("ComputeWrapper Error: Could not create RenderTextures for postprocessing");

            _mainKernelName = mainKernel;
            _postprocessKernelName = postprocessKernel;
            _initKernelName = initKernel;
            _importKernelName = importKernel;

            _importFormat = importFormat;

            // Readback always uses ARGB32 and runs asynchronously only when the platform supports
            // async GPU readback.
            _requestQueue = new GPUReadback(_inputSize, TextureFormat.ARGB32, SystemInfo.supportsAsyncGPUReadback);

            // Must come last, because Init writes into both frames created above.
            Init();
        }


        /// <summary>
        /// A texture whose formats are all unsupported is still stored, as null. Later reads then
        /// fall back to black, and Dispatch skips it through the null-conditional Apply.
        /// </summary>
        public void RegisterTexture(string name, TextureFormat[] formats)
        {
            Debug.Log("Registering texture: " + name);
            var texture = InitTexture(_inputSize, formats);
            if(texture == null)
            {
                Debug.LogError($"ComputeWrapper Error: failed to register texture with name {name}");
            }
            _textureData[name] = texture;
        }

        /// <summary>
        /// Only stores the value; it reaches the shader at the next Dispatch, and it keeps being
        /// sent until overwritten.
        /// </summary>
        public void SetNumber(string name, float value)
        {
            _numberData[name] = value;
        }

        /// <summary>
        /// Reads the CPU copy, so it returns pending writes. A missing texture yields black after
        /// GetTexture logs an error.
        /// </summary>
        public Color ReadPixel(string name, Vector2Int coords) => GetTexture(name)?.GetPixel(coords.x, coords.y) ?? Color.black;

        public void WritePixel(string name, Vector2Int coords, Color color)
        {
            GetTexture(name)?.SetPixel(coords.x, coords.y, color);
            _dirtyTextures.Add(name);
        }

        public void WritePixels(string name, Color[] pixels)
        {
            GetTexture(name)?.SetPixels(pixels);
            _dirtyTextures.Add(name);
        }

        /// <summary>
        /// Copies raw bytes, so the element type and array length must match the texture's chosen
        /// format and size.
        /// </summary>
        public void SetTextureData<T>(string name, NativeArray<T> textureData) where T : struct
        {
            GetTexture(name).LoadRawTextureData(textureData);
            _dirtyTextures.Add(name);
        }

        /// <summary>
        /// Runs the init kernel into the back buffer and then the front buffer, so both frames
        /// start from the kernel's initial state.
        /// </summary>
        private void Init()
        {
            var kernel = _computeShader.FindKernel(_initKernelName);
            Debug.Log($"Dispatching init kernel with id: {kernel}");
            _computeShader.SetTexture(kernel, "Output", backBuffer);
            _computeShader.Dispatch(kernel, _inputSize / _blockSize.x, _inputSize / _blockSize.y, 1);
            _computeShader.SetTexture(kernel, "Output", frontBuffer);
            _computeShader.Dispatch(kernel,  _inputSize / _blockSize.x, _inputSize / _blockSize.y, 1);
        }

        /// <summary>
        /// Sequence: upload dirty CPU textures, run the main kernel from the front buffer into the
        /// back buffer, optionally post-process the back buffer, queue a readback, then swap so the
        /// new frame becomes the front.
        /// </summary>
        public void Dispatch()
        {
            foreach (var name in _dirtyTextures)
            {
                _textureData[name]?.Apply();
            }
           
            // Main kernel
            {
                var kernel = _computeShader.FindKernel(_mainKernelName);

                // Output and Input are fixed names that the main kernel must declare.
                _computeShader.SetTexture(kernel, "Output", backBuffer);
                _computeShader.SetTexture(kernel, "Input", frontBuffer);
                foreach (var (name, texture) in _textureData)
                {
                    _computeShader.SetTexture(kernel, name, texture);
                }
                foreach (var (name, value) in _numberData)
                {
                    // SetFloat binds by name on the shader as a whole, not per kernel, so the
                    // post-process kernel sees these values too.
                    _computeShader.SetFloat(name, value);
                }
                _computeShader.Dispatch(kernel, _inputSize / _blockSize.x, _inputSize / _blockSize.y, 1);
                   

                // Postprocessing kernel
                if (_postprocessKernelName.Length > 0)
                {
                    var ppKernel = _computeShader.FindKernel(_postprocessKernelName);
                    foreach (var (name, texture) in _textureData)
                    {
                        _computeShader.SetTexture(ppKernel, name, texture);
                    }
                    _computeShader.SetTexture(ppKernel, "PostProcessOutput", _postprocessFrame);
                    // Post-processing reads the frame the main kernel has just written, before the
                    // buffers are swapped.
                    _computeShader.SetTexture(ppKernel, "PostProcessInput", backBuffer);
                    _computeShader.Dispatch(
                        ppKernel, 
                        _inputSize  / _blockSize.x, 
                        _inputSize  / _blockSize.y, 
                        1
                    );
                }

                // The readback takes the display frame when there is a post-process kernel, and
                // otherwise the raw simulation frame.
                _requestQueue.Enqueue(_postprocessKernelName.Length > 0 ? _postprocessFrame : backBuffer);
                // After the swap, frontBuffer is the frame just computed; ReadLastFrame and the
                // next Dispatch both depend on this.
                SwapBuffers();
            }
        }

        /// <summary>
        /// Copies the front buffer into a new RGBAHalf texture that the caller owns and must
        /// destroy.
        /// </summary>
        public Texture2D ReadLastFrame()
        {
            var texture = InitTexture(_inputSize, new[] { TextureFormat.RGBAHalf });
            ReadFromGPU(frontBuffer, texture);
            return texture;
        }

        /// <summary>
        /// Uploads the pixels through a temporary texture and lets the import kernel write them
        /// into the front buffer, so the next Dispatch continues from the imported state.
        /// </summary>
        public void ImportFrame(Color[] pixels)
        {
            if(!string.IsNullOrEmpty(_importKernelName)) 
            {
                var importTexture = InitTexture(_inputSize, new[] { _importFormat });
                importTexture.SetPixels(pixels);
                importTexture.Apply();

                var importKernel = _computeShader.FindKernel(_importKernelName);
                _computeShader.SetTexture(importKernel, "ImportInput", importTexture);
                _computeShader.SetTexture(importKernel, "ImportOutput", frontBuffer);
                _computeShader.Dispatch(importKernel, _inputSize / _blockSize.x, _inputSize / _blockSize.y, 1);
                // The temporary texture is needed only for this dispatch and is destroyed right
                // after it.
                UnityEngine.Object.Destroy(importTexture);
            }
            else
            {
                Debug.LogError("Import kernel is not present, cannot import data");
            }
        }

        /// <summary>
        /// ReadPixels copies from whichever render texture is active, so gpuTex is made active for
        /// the copy and the active target is reset to null afterwards.
        /// </summary>
        public void ReadFromGPU(RenderTexture gpuTex, Texture2D texture)
        {
            RenderTexture.active = gpuTex;
            texture.ReadPixels(new Rect(0, 0, texture.width, texture.height), 0, 0);
            texture.Apply();
            RenderTexture.active = null;
        }

        private void SwapBuffers()
        {
            _currentFrameIndex = (_currentFrameIndex + 1) % _frames.Length;
        }

        /// <summary>
        /// Returns a point-filtered texture without mipmaps in the first supported format, cleared
        /// to zeros, or null if no format is supported.
        /// </summary>
        private Texture2D InitTexture(int size, TextureFormat[] formats)
        {
            Texture2D texture = null;

            foreach (var format in formats)
            {
                if (SystemInfo.SupportsTextureFormat(format))
                {
                    texture = new Texture2D(size, size, format, false) { filterMode = FilterMode.Point };
                    texture.SetPixels(_emptyArray);
                    texture.Apply();
                    break;
                }

                Debug.Log($"Could not create texture with format {format}");
            }

            if (texture != null)
            {
                Debug.Log($"Successully created 2D texture with format {texture.format}");
            }

            return texture;
        }

        /// <summary>
        /// Random write is enabled so compute kernels can write to the texture. Each unsupported
        /// format is logged, and the next one is tried; the result is null if none is supported.
        /// </summary>
        private RenderTexture InitRenderTexture(int size, RenderTextureFormat[] formats)
        {
            RenderTexture result = null;
            foreach (var format in formats)
            {
                if (SystemInfo.SupportsRenderTextureFormat(format))
                {
                    var texture = new RenderTexture(
                        size, size, 0,
                        format
                    )
                    {
                        enableRandomWrite = true,
                        filterMode = FilterMode.Point,
                    };
                    result = texture;
                    result.Create();
                    break;
                }
                else
                {
                    Debug.LogError($"Unsupported RenderTexture format {format}, trying fallback format");
                }
            }
            if(result != null && result.IsCreated())
            {
                Debug.Log($"Succefully created RenderTexture with format {result.format}");
            }
            return result;
        }

        /// <summary>
        /// Logs an error and returns null for unregistered names, so callers that use ?. degrade to
        /// no-ops or black.
        /// </summary>
        private Texture2D GetTexture(string name)
        {
            Texture2D result = null;
            if(!_textureData.TryGetValue(name, out result))
            {
                Debug.LogError("Compute Handler: Trying to read from a non-exising texture");
            }
            return result;
        }

        /// <summary>
        /// Releases the GPU memory of both frames and of the post-process target when it exists,
        /// and disposes the readback queue.
        /// </summary>
        public void Dispose()
        {
            _requestQueue.Dispose();
            _frames[0].Release();
            _frames[1].Release();
            if(_postprocessFrame != null)
            {
                _postprocessFrame.Release();
            }
        }
    }
}
