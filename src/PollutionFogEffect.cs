/*
 * Applies pollution fog as a camera image effect. On each frame where fog quality is not Off and a
 * pollution texture exists, it blurs that texture with a compute shader into a persistent
 * half-float texture and publishes both textures as global shader textures. It then renders the
 * fog at half resolution with one material and composites the result over the camera image with a
 * second. UpdateMaterial pushes the inspector values each frame, and the fog colour follows the
 * locked camera's zoom. Awake creates both materials, so OnRenderImage relies on Awake having run
 * first.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.PostProcessing;

namespace ProjectAutomata
{
    public class PollutionFogEffect : MonoBehaviour
    {
        public ComputeShader blurShader;
        public Shader shader;
        public Shader blitShader;
        /// <summary>
        /// Sampled at the locked camera's normalized zoom to pick the fog colour.
        /// </summary>
        public Gradient fogZoomColorGradient;
        
        public float lockedHeight = 0;
        public float lockedCameraDensity = 0;
        public float freeHeight = 0;
        public float freeCameraDensity = 0;

        private Material materialInstance;
        private Material blitMat;
        
        private RenderTexture pollutionBlur;

        private void Awake()
        {
            materialInstance = new Material(shader);
            blitMat = new Material(blitShader);
        }

        private void UpdateMaterial()
        {
            // The "as" cast yields null for any mode other than LockedCameraMode, so "?." and "??"
            // fall back to zoom 0, the start of the gradient.
            float normalizedZoom = (CameraManager.instance.activeMode as LockedCameraMode)?.normalizedZoom ?? 0;
            // .linear converts the gradient colour from gamma to linear space before it reaches
            // the shader.
            materialInstance.SetColor("_PollutionColor", fogZoomColorGradient.Evaluate(normalizedZoom).linear);
            materialInstance.SetFloat("_LockedHeight", lockedHeight);
            materialInstance.SetFloat("_LockedCameraDensity", lockedCameraDensity);
            materialInstance.SetFloat("_FreeHeight", freeHeight);
            materialInstance.SetFloat("_FreeCameraDensity", freeCameraDensity);
        }

        private void InitializeTexture()
        {
            // The texture is built once and kept, and later frames reuse it as it is.
            if (pollutionBlur) return;
            
            // Single-channel half float with random write enabled, because the compute shader
            // binds it as _Result.
            pollutionBlur = new RenderTexture(World.Size, World.Size, 0, RenderTextureFormat.RHalf)
            {
                enableRandomWrite = true
            };
            pollutionBlur.Create();
        }

        void OnDestroy()
        {
            if (materialInstance) Destroy(materialInstance);
            if (pollutionBlur) Destroy(pollutionBlur);
        }
 
        void OnRenderImage(RenderTexture src, RenderTexture dest)
        {
            var quality = GameOptions.fogQuality;
            if (quality != FogQuality.Off)
            {
                var pollution = PollutionManager.instance.AsTexture();
                if (!pollution)
                {
                    Graphics.Blit(src, dest);
                    return;
                }

                UpdateMaterial();
                InitializeTexture();
                // The fog pass renders at half the screen size, so 1920x1080 gives 960x540. The
                // texture is released at the end of this call.
                RenderTexture tmp = RenderTexture.GetTemporary(src.width / 2, src.height / 2, 0);
                blurShader.SetTexture(0, "_Source", pollution);
                blurShader.SetTexture(0, "_Result", pollutionBlur);
                Vector2 vec = new Vector2(pollution.width, pollution.height);
                blurShader.SetVector("_Size", new Vector4(vec.x, vec.y, 1f / vec.x, 1f / vec.y));
                // Group counts are the pollution size divided by 8 and rounded up, so a 1000-wide
                // texture gives 125 groups and 1001 gives 126.
                blurShader.Dispatch(0, Mathf.CeilToInt(pollution.width / 8f), Mathf.CeilToInt(pollution.height / 8f), 1);
                // Both textures are set globally, so the fog and composite materials can sample
                // them without per-material binding.
                Shader.SetGlobalTexture("_PollutionTexture", pollution);
                Shader.SetGlobalTexture("_PollutionTextureBlur", pollutionBlur);
                
                Shader.SetGlobalFloat("_FogType", CameraManager.instance.activeMode is LockedCameraMode || quality == FogQuality.Low ? 1 : 0);
                Graphics.Blit(null, tmp , materialInstance, 0);
                
                // The half-resolution fog is handed to blitMat as the global _OtherTex, which must
                // be set before the composite blit over src.
                Shader.SetGlobalTexture("_OtherTex", tmp);
                Graphics.Blit(src, dest, blitMat);
                RenderTexture.ReleaseTemporary(tmp);
            }
            else
            {
                Graphics.Blit(src, dest);
            }
        }
    }
}
