/*
 * Defines the Pollution Heatmap post-processing effect, made of its settings and a renderer that
 * overlays a coloured pollution map after the rest of the stack. The effect renders only while its
 * visible flag is on. Each Render blurs the pollution render texture with the stack's
 * gaussianDownsample kernel into one temporary and copies the raw data into a second. It then
 * bakes the two colour gradients into 256x1 textures and draws the overlay with the hidden heatmap
 * shader. Init creates the gradient textures and Release destroys them, so Render depends on Init
 * having run.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.PostProcessing;

namespace ProjectAutomata
{
    /// <summary>
    /// Registered to run after all the stack's built-in effects, under the menu path shown. The
    /// final true allows it in the scene view.
    /// </summary>
    [Serializable]
    [PostProcess(typeof(PollutionHeatmapRenderer), PostProcessEvent.AfterStack, "Rise Of Industry/Pollution Heatmap", true)]
    public class PollutionHeatmap : PostProcessEffectSettings
    {
        /// <summary>
        /// A BoolParameter starts as false, and IsEnabledAndSupported requires it, so the heatmap
        /// stays hidden until this is turned on.
        /// </summary>
        public BoolParameter visible = new BoolParameter(); 
        public TextureParameter testPollutionTexture = new TextureParameter {defaultState = TextureParameterDefault.Black};
        
        public GradientParameter pollutionHeatmapColors = new GradientParameter();
        public GradientParameter cleanupHeatmapColors = new GradientParameter();

        public FloatParameter pollutionScale = new FloatParameter { value = 1 };
        public FloatParameter pollutionRateScale = new FloatParameter { value = 1 };
        public FloatParameter cleanningScale = new FloatParameter { value = 1 };
        public FloatParameter cleanupContrast = new FloatParameter { value = 1 };
        public BoolParameter pointFiltering = new BoolParameter();

        /// <summary>
        /// Range limits the inspector value to 0 through 2. The defaults are 0.5 for brightness and
        /// 0.8 for opacity.
        /// </summary>
        [Range(0, 2)]
        public FloatParameter backgroundBrightness = new FloatParameter { value = 0.5f };
        
        [Range(0, 2)]
        public FloatParameter opacity = new FloatParameter { value = 0.8f };
        
        public override bool IsEnabledAndSupported(PostProcessRenderContext context)
        {
            // BoolParameter converts implicitly to its value, so visible is checked on top of the
            // usual enable and support checks.
            return base.IsEnabledAndSupported(context) && visible;
        }
    }
    
    public class PollutionHeatmapRenderer : PostProcessEffectRenderer<PollutionHeatmap>
    {
        /// <summary>
        /// 256x1 lookup strips that are refilled from the settings' gradients on every Render and
        /// created in Init.
        /// </summary>
        private Texture2D pollutionGradientTex;
        private Texture2D cleanupGradientTex;
        
        public override void Render(PostProcessRenderContext context)
        {
            // The "as" cast gives null when the texture is not a RenderTexture, and that case
            // takes the pass-through path below.
            RenderTexture pollution = PollutionManager.instance.AsTexture() as RenderTexture;
            if (!pollution)
            {
                context.command.BlitFullscreenTriangle(context.source, context.destination);
                return;
            }

            ComputeShader blurCompute = context.resources.computeShaders.gaussianDownsample;
            
            // The kernel index is looked up by name on each frame.
            int kernel = blurCompute.FindKernel("KMain");
            int width = pollution.width;
            int height = pollution.height;
            
            int pollutionBlurID = Shader.PropertyToID("_PollutionBlur");
            int pollutionID = Shader.PropertyToID("_Pollution");
            
            // pointFiltering off gives bilinear sampling, and both temporaries share that mode.
            FilterMode filterMode = !settings.pointFiltering.value ? FilterMode.Bilinear : FilterMode.Point;
            // Both temporaries match the pollution texture's size and enable random write (the
            // final true), which the compute kernel needs to write its _Result.
            context.command.GetTemporaryRT(pollutionID, width, height, 0, filterMode, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Default, 1, true);
            context.command.GetTemporaryRT(pollutionBlurID, width, height, 0, filterMode, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Default, 1, true);
            
            context.command.SetComputeTextureParam(blurCompute, kernel, "_Source", pollution);
            context.command.SetComputeTextureParam(blurCompute, kernel, "_Result", pollutionBlurID);
            context.command.SetComputeVectorParam(blurCompute, "_Size", new Vector4(width, height, 1f / width, 1f / height));
            // Group counts are the size divided by 8, so a 512x512 texture gives 64x64 groups.
            context.command.DispatchCompute(blurCompute, kernel, width / 8, height / 8, 1);
            // The raw data goes into a temporary that carries the chosen filter mode, next to the
            // blurred copy.
            context.command.CopyTexture(pollution, pollutionID);
            
            // The gradients are baked into the textures on the CPU, and Apply uploads them. This
            // needs the textures that Init creates.
            RenderUtils.ToTexture(settings.pollutionHeatmapColors.value, pollutionGradientTex);
            RenderUtils.ToTexture(settings.cleanupHeatmapColors.value, cleanupGradientTex);
            pollutionGradientTex.Apply();
            cleanupGradientTex.Apply();
            
            var sheet = context.propertySheets.Get(Shader.Find("Hidden/PollutionHeatmap"));
            sheet.properties.SetTexture("_PollutionGradient", pollutionGradientTex);
            sheet.properties.SetTexture("_CleanupGradient", cleanupGradientTex);
            sheet.properties.SetFloat("_PollutionScale", settings.pollutionScale);
            sheet.properties.SetFloat("_PollutionRateScale", settings.pollutionRateScale);
            sheet.properties.SetFloat("_CleanScale", settings.cleanningScale);
            sheet.properties.SetFloat("_CleanupContrast", settings.cleanupContrast);
            sheet.properties.SetFloat("_BackgroundBrightness", settings.backgroundBrightness);
            sheet.properties.SetFloat("_HeatmapOpacity", settings.opacity);
            
            // Each temporary is exposed as a global texture under its own ID, so the heatmap pass
            // can read _Pollution and _PollutionBlur.
            context.command.SetGlobalTexture(pollutionBlurID, pollutionBlurID);
            context.command.SetGlobalTexture(pollutionID, pollutionID);
            context.command.BlitFullscreenTriangle(context.source, context.destination, sheet, 0);
            // Both temporaries are released only after the draw that reads them has been recorded.
            context.command.ReleaseTemporaryRT(pollutionBlurID);
            context.command.ReleaseTemporaryRT(pollutionID);
        }

        public override void Init()
        {
            base.Init();

            // Clamp keeps lookups at either end of the strip from wrapping round to the opposite
            // colour.
            pollutionGradientTex = new Texture2D(256, 1) { wrapMode = TextureWrapMode.Clamp };
            cleanupGradientTex = new Texture2D(256, 1) { wrapMode = TextureWrapMode.Clamp };
        }

        public override void Release()
        {
            base.Release();
            
            // Destroys the two textures created in Init, so Render must not run again until Init
            // recreates them.
            UnityEngine.Object.DestroyImmediate(pollutionGradientTex);
            UnityEngine.Object.DestroyImmediate(cleanupGradientTex);
        }
    }
}
