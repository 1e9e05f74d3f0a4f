/*
 * Defines an after-stack post-processing effect together with its renderer. The renderer
 * downsamples the frame, then repeatedly blurs it with passes 0 and 1 of the Hidden/Sharpen
 * shader. Pass 2 then combines that blur with the untouched source, which is bound globally as
 * _OriginalTex, and writes the result to the destination. Each temporary texture is released as
 * soon as the next blit has consumed it.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.PostProcessing;

namespace ProjectAutomata {
    [Serializable]
    [PostProcess(typeof(SharpenRenderer), PostProcessEvent.AfterStack, "Rise Of Industry/Sharpen", true)]
    public class Sharpen : PostProcessEffectSettings {
        [Tooltip("Intensity fo the effect.")]
        [Range(0.0f, 2f)]
        public FloatParameter intensity = new FloatParameter { value = 1 };
        [Tooltip("Reduces the screen size when blurring.")]
        [Range(1, 8)]
        public IntParameter downsample = new IntParameter { value = 1 };
        [Tooltip("Blur iterations - larger number means more blur.")]
        [Range(0, 10)]
        public IntParameter iterations = new IntParameter { value = 1 };
        [Tooltip("Blur spread for each iteration")]
        [Range(0f, 1f)]
        public FloatParameter blurSpread = new FloatParameter { value = 0.6f };

        public override bool IsEnabledAndSupported(PostProcessRenderContext context) {
            // An intensity of zero skips the effect entirely, not only the blend.
            return enabled.value && intensity > 0f;
        }
    }

    public class SharpenRenderer : PostProcessEffectRenderer<Sharpen> {
        public static class Uniforms {
            public static int _OriginalTex = Shader.PropertyToID("_OriginalTex");
            public static int _BlurSpread = Shader.PropertyToID("_BlurSpread");
            public static int _Intensity = Shader.PropertyToID("_Intensity");
        }

        public override void Render(PostProcessRenderContext context) {
            var sheet = context.propertySheets.Get(Shader.Find("Hidden/Sharpen"));
            // The source is bound globally before any blit, because the final pass needs it while
            // its main input is the blurred buffer.
            context.command.SetGlobalTexture(Uniforms._OriginalTex, context.source);
            sheet.properties.SetFloat(Uniforms._BlurSpread, settings.blurSpread);
            sheet.properties.SetFloat(Uniforms._Intensity, settings.intensity);

            int rtW = context.width;
            int rtH = context.height;
            // This is integer division. For example, 1920x1080 with downsample 3 gives 640x360,
            // and with 8 gives 240x135.
            rtW /= settings.downsample;
            rtH /= settings.downsample;

            // blur pre pass
            int lastId = Shader.PropertyToID("SharpenBuffer0");
            context.command.GetTemporaryRT(lastId, rtW, rtH, 0, FilterMode.Bilinear, context.sourceFormat);
            // This pre pass is a plain copy with no sheet, so its only job is to scale the source
            // into the reduced buffer.
            RuntimeUtilities.BlitFullscreenTriangle(context.command, context.source, lastId, false);

            // blur
            for (int i = 0; i < settings.iterations; i++) {
                // The name is built by string concatenation, so i=0 gives "SharpenBufferVert01"
                // and i=1 gives "SharpenBufferVert11". Each iteration still gets its own ID.
                int blurredIDVert = Shader.PropertyToID("SharpenBufferVert" + i + 1);
                context.command.GetTemporaryRT(blurredIDVert, new RenderTextureDescriptor(rtW, rtH, context.sourceFormat, 0));

                RuntimeUtilities.BlitFullscreenTriangle(context.command, lastId, blurredIDVert, sheet, 0, false);
                // Each pass frees its input right after reading it, so no more than two
                // temporaries are alive at once.
                context.command.ReleaseTemporaryRT(lastId);

                lastId = blurredIDVert;

                int blurredIDHor = Shader.PropertyToID("SharpenBufferHor" + i + 1);
                context.command.GetTemporaryRT(blurredIDHor, new RenderTextureDescriptor(rtW, rtH, context.sourceFormat, 0));
                RuntimeUtilities.BlitFullscreenTriangle(context.command, lastId, blurredIDHor, sheet, 1, false);
                context.command.ReleaseTemporaryRT(lastId);
                lastId = blurredIDHor;
            }

            // blend final blur pass with the background color buffer
            RuntimeUtilities.BlitFullscreenTriangle(context.command, lastId, context.destination, sheet, 2);
            // Frees the last blurred buffer after the blend has read it.
            context.command.ReleaseTemporaryRT(lastId);
        }
    }
}
