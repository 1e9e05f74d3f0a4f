/*
 * Keeps a command buffer attached after the camera's image effects. It copies the current screen
 * into mip 0 of a mipmapped texture, writes six progressively halved compute-shader passes into
 * mips 1 to 6, and publishes the texture globally as _ScreenBlurTexture. Awake must run first,
 * because it creates the camera reference and the buffer that OnEnable and OnDisable attach and
 * detach. Update rebuilds the texture and buffer only when needed, and OnDestroy frees both.
 */
using UnityEngine;
using UnityEngine.Rendering;


namespace ProjectAutomata {
    [RequireComponent(typeof(Camera))]
    public class ScreenUIBlur : MonoBehaviour
    {
        private const int MIP_COUNT = 6;

        [SerializeField] private ComputeShader blurShader;
        private CommandBuffer commandBuffer;
        private RenderTexture screenBlurTex;
        private new Camera camera;

        /// <summary>
        /// OnValidate sets this flag, so an inspector change such as a new compute shader forces a
        /// rebuild on the next Update.
        /// </summary>
        private bool needsRebuildFlag;

        private void Awake()
        {
            camera = GetComponent<Camera>();
            commandBuffer = new CommandBuffer() { name = "Screen UI Blur" };
        }

        private void OnValidate()
        {
            needsRebuildFlag = true;
        }

        private void OnEnable()
        {
            camera.AddCommandBuffer(CameraEvent.AfterImageEffects, commandBuffer);
        }

        private void OnDisable()
        {
            camera.RemoveCommandBuffer(CameraEvent.AfterImageEffects, commandBuffer);
        }

        private void OnDestroy()
        {
            if (screenBlurTex)
            {
                Destroy(screenBlurTex);
            }
            commandBuffer?.Dispose();
        }

        private void Update ()
        {
            Vector2Int currentScreenSize = new Vector2Int(camera.pixelWidth, camera.pixelHeight);

            // screenBlurTex starts null, so the first Update always builds. After that, a rebuild
            // happens only on a flagged edit or a change in the camera's pixel size.
            if (needsRebuildFlag || screenBlurTex == null || currentScreenSize.x != screenBlurTex.width || currentScreenSize.y != screenBlurTex.height)
            {
                if (screenBlurTex)
                {
                    Destroy(screenBlurTex);
                }

                screenBlurTex = new RenderTexture(currentScreenSize.x, currentScreenSize.y, 0, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Linear) {
                    enableRandomWrite = true,
                    useMipMap = true,
                    autoGenerateMips = false,
                };
                screenBlurTex.Create();

                BuildCommandBuffer();
                needsRebuildFlag = false;
            }
        }

        private void BuildCommandBuffer()
        {
            // The buffer is cleared first, so a rebuild replaces the old commands instead of
            // adding a second copy of them.
            commandBuffer.Clear();

            commandBuffer.BeginSample("Screen UI Blur");

            commandBuffer.Blit(BuiltinRenderTextureType.CurrentActive, screenBlurTex);

            int previousId = 0;

            for (int i = 1; i <= MIP_COUNT; i++)
            {
                // Each step halves the size with a right shift. For example, 1920x1080 gives
                // 960x540 at i=1 and 30x16 at i=6, because 1080>>6 truncates 16.875 to 16.
                Vector2Int mipSize = new Vector2Int(camera.pixelWidth >> i, camera.pixelHeight >> i);

                int tempTextureId = Shader.PropertyToID("_TmpBlurTex" + i);
                commandBuffer.GetTemporaryRT(tempTextureId, new RenderTextureDescriptor(mipSize.x, mipSize.y, RenderTextureFormat.ARGB32, 0) { sRGB = false, enableRandomWrite = true });
                // The first pass reads the screen directly. Each later pass reads the previous
                // pass's smaller temporary texture, so the blur compounds down the chain.
                commandBuffer.SetComputeTextureParam(blurShader, 0, "_Source", i <= 1 ? (RenderTargetIdentifier) BuiltinRenderTextureType.CurrentActive : (RenderTargetIdentifier) previousId);
                commandBuffer.SetComputeTextureParam(blurShader, 0, "_Result", tempTextureId);
                commandBuffer.SetComputeVectorParam(blurShader, "_Size", new Vector4(mipSize.x, mipSize.y, 1f / mipSize.x, 1f / mipSize.y));
                // Groups are rounded up per axis in steps of 8, so a 30x16 level dispatches 4x2
                // groups.
                commandBuffer.DispatchCompute(blurShader, 0, Mathf.CeilToInt(mipSize.x / 8f), Mathf.CeilToInt(mipSize.y / 8f), 1);
                commandBuffer.CopyTexture(tempTextureId, 0, 0, screenBlurTex, 0, i);

                // The previous temporary is released only after this pass has read it. On the
                // first pass the source was the screen, so there is nothing to release.
                if (i > 1)
                {
                    commandBuffer.ReleaseTemporaryRT(previousId);
                }

                previousId = tempTextureId;
            }

            // Releases the smallest level's temporary, which the loop never released.
            commandBuffer.ReleaseTemporaryRT(previousId);
            commandBuffer.SetGlobalTexture("_ScreenBlurTexture", screenBlurTex);
            commandBuffer.EndSample("Screen UI Blur");
        }
    }
}
