/*
 * Declares the settings for a pollution fog effect in the post-processing stack.
 * PollutionFogRenderer renders it before the stack's own effects, and it is listed under the given
 * menu path; the last attribute argument lets it run in the Scene view.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

namespace ProjectAutomata
{
    [System.Serializable]
    [PostProcess(typeof(PollutionFogRenderer), PostProcessEvent.BeforeStack, "Rise Of Industry/Pollution Fog",
        true)]
    public class PollutionFog : PostProcessEffectSettings
    { 
        public ColorParameter fogColor = new ColorParameter();

        public GradientParameter fogZoomColorGradient = new GradientParameter();

        public FloatParameter lockedHeight = new FloatParameter();

        public FloatParameter lockedCameraDensity = new FloatParameter();

        public FloatParameter freeHeight = new FloatParameter();

        public FloatParameter freeCameraDensity = new FloatParameter();
    }

    /// <summary>
    /// Wraps Gradient as an overridable volume parameter, and [Serializable] lets profiles store
    /// it.
    /// </summary>
    [Serializable]
    public class GradientParameter : ParameterOverride<Gradient> {}
}
