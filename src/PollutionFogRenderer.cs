/*
 * Renders pollution fog as a post-processing stack effect driven by the PollutionFog settings,
 * recording every step into the context's command buffer. Init finds the hidden fog shader and
 * creates a persistent half-float blur texture, and Release destroys it. On each Render where fog
 * is not Off and a pollution texture exists, it runs the stack's gaussianDownsample kernel from
 * the pollution texture into the blur texture and publishes both globally. It then draws the fog
 * into a half-resolution temporary with pass 0 and composites the scene with pass 1, which reads
 * that temporary as _OtherTex. In every other case the source is copied straight to the
 * destination.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.PostProcessing;

namespace ProjectAutomata
{
    public class PollutionFogRenderer : PostProcessEffectRenderer<PollutionFog>
    {
        /// <summary>
        /// Property IDs are hashed once per type, so the per-frame Set calls avoid string lookups.
        /// </summary>
        private static readonly int fogColor = Shader.PropertyToID("_FogColor");
        private static readonly int pollutionColor = Shader.PropertyToID("_PollutionColor");
        private static readonly int lockedHeight = Shader.PropertyToID("_LockedHeight");
        private static readonly int lockedCameraDensity = Shader.PropertyToID("_LockedCameraDensity");
        private static readonly int freeHeight = Shader.PropertyToID("_FreeHeight");
        private static readonly int freeCameraDensity = Shader.PropertyToID("_FreeCameraDensity");
        
        /// <summary>
        /// ID of the half-resolution temporary that holds the fog before compositing. It is
        /// allocated and released within a single Render.
        /// </summary>
        private static readonly int tmp = Shader.PropertyToID("_Tmp");
        private static readonly int source = Shader.PropertyToID("_Source");
        private static readonly int result = Shader.PropertyToID("_Result");
        private static readonly int pollutionTexture = Shader.PropertyToID("_PollutionTexture");
        private static readonly int pollutionTextureBlur = Shader.PropertyToID("_PollutionTextureBlur");
        private static readonly int size = Shader.PropertyToID("_Size");
        private static readonly int other = Shader.PropertyToID("_OtherTex");
        
        private Shader _pollutionFogShader;

        private RenderTexture _pollutionBlur;
        
        public override void Init()
        {
            base.Init();
            _pollutionFogShader = Shader.Find("Hidden/PollutionFog");
            // The blur texture survives repeated Init calls, and only the first call that finds it
            // missing creates it.
            if (_pollutionBlur) return;
            
            // Clamped so the texture never has a zero size: World.Size 0 yields a 1x1 texture.
            var texSize = Mathf.Max(World.Size, 1);
            _pollutionBlur = new RenderTexture(texSize, texSize, 0, RenderTextureFormat.RHalf)
            {
                enableRandomWrite = true
            };
            _pollutionBlur.Create();
        }
        
        public override void Release()
        {
            base.Release();
            // After destruction the field converts to false, so a later Init creates a fresh
            // texture.
            if (_pollutionBlur) UnityEngine.Object.DestroyImmediate(_pollutionBlur);
        }

        public override void Render(PostProcessRenderContext context)
        {
            var quality = GameOptions.fogQuality;
            if (quality != FogQuality.Off)
            {
                var pollution = PollutionManager.instance.AsTexture();
                if (!pollution)
                {
                    // Without pollution data the frame passes through unchanged.
                    context.command.CopyTexture(context.source, context.destination);
                    return;
                }

                var sheet = context.propertySheets.Get(_pollutionFogShader);

                // Zoom comes only from the locked camera mode, and any other mode uses 0, the
                // start of the gradient.
                float normalizedZoom = (CameraManager.instance.activeMode as LockedCameraMode)?.normalizedZoom ?? 0;
                
                // Both the gradient colour and the fog colour are converted to linear space before
                // they go to the shader.
                sheet.properties.SetColor(pollutionColor, settings.fogZoomColorGradient.value.Evaluate(normalizedZoom).linear);
                sheet.properties.SetColor(fogColor, settings.fogColor.value.linear);
                sheet.properties.SetFloat(lockedHeight, settings.lockedHeight);
                sheet.properties.SetFloat(lockedCameraDensity, settings.lockedCameraDensity);
                sheet.properties.SetFloat(freeHeight, settings.freeHeight);
                sheet.properties.SetFloat(freeCameraDensity, settings.freeCameraDensity);
                
                context.command.GetTemporaryRT(tmp, context.width / 2, context.height / 2, 0);

                // The source, the result and _Size must all be bound on kernel 0 before the
                // dispatch is recorded.
                context.command.SetComputeTextureParam(context.resources.computeShaders.gaussianDownsample,0, source, pollution);
                context.command.SetComputeTextureParam(context.resources.computeShaders.gaussianDownsample,0, result, _pollutionBlur);
                
                Vector2 vec = new Vector2(pollution.width, pollution.height);
                // _Size packs the dimensions and their reciprocals, so 512x256 gives (512, 256,
                // 1/512, 1/256).
                context.command.SetComputeVectorParam(context.resources.computeShaders.gaussianDownsample, size, new Vector4(vec.x, vec.y, 1f / vec.x, 1f / vec.y));
                // Group counts are the texture size divided by 8 and rounded up, so 100 wide gives
                // 13 groups.
                context.command.DispatchCompute(context.resources.computeShaders.gaussianDownsample, 0, Mathf.CeilToInt(pollution.width / 8f), Mathf.CeilToInt(pollution.height / 8f), 1);
            
                context.command.SetGlobalTexture(pollutionTexture, pollution);
                context.command.SetGlobalTexture(pollutionTextureBlur, _pollutionBlur);

                // The value is 1 for the locked camera or Low quality and 0 for the free camera at
                // any higher quality.
                context.command.SetGlobalFloat("_FogType", CameraManager.instance.activeMode is LockedCameraMode || quality == FogQuality.Low ? 1 : 0);
                context.command.BlitFullscreenTriangle(BuiltinRenderTextureType.CameraTarget, tmp, sheet, 0);
                // Pass 1 reads the half-resolution fog through the global _OtherTex, so this must
                // follow the pass 0 blit into tmp.
                context.command.SetGlobalTexture(other, tmp);
                context.command.BlitFullscreenTriangle(context.source, context.destination, sheet, 1);
                
                // The release is recorded after the commands that use tmp, and the buffer executes
                // them in that order.
                context.command.ReleaseTemporaryRT(tmp);
            }
            else
            {
                context.command.CopyTexture(context.source, context.destination);
            }
        }
    }
}
