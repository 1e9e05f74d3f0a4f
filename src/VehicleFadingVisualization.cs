/*
 * Fades a vehicle, and any product it carries, in or out over fadeTime seconds by swapping in
 * fadeMaterial and scaling colour alpha. StartFadeIn or StartFadeOut arms the counter,
 * MainThreadUpdate counts it down each frame, and ApplyVisualizations applies the fade while the
 * counter is positive. When the counter reaches zero, any stored callback runs and, if a reset was
 * requested, the visuals-change event is raised.
 */
using System;
using UnityEngine;

namespace ProjectAutomata;

public class VehicleFadingVisualization : VehicleFadingOverrideVisualsBase, IVehicleMainThreadUpdate
{
    public float fadeTime = 0.75f;

    private float _fadeCounter;
    private bool _resetOnFade;
    private bool _fadingIn;
    private Action<Vehicle> _onVehicleFadedAction;

    public bool isAnimating => _fadeCounter > 0;

    public override void ApplyVisualizations(ref VehicleVisualizationManager.VehicleVisualizationContext context)
    {
        // Fraction of the fade still remaining, from 1 at the start to 0 at the end; with fadeTime
        // 0.75 and 0.3 seconds left, animation is 0.4.
        float animation = Mathf.Clamp01(Mathf.Max(0, _fadeCounter) / this.fadeTime);
        if (isAnimating)
        {
            // The base colour comes from the current override material if one is set, otherwise
            // from the default, and it is read before the material is replaced with fadeMaterial.
            Color originalColor = (context.vehicleMaterial) ? context.vehicleMaterial.GetColor(Uniforms.color) : context.defaultVehicleMaterial.GetColor(Uniforms.color);
            context.vehicleMaterial = fadeMaterial;
            this.UpdateBlock(context.vehiclePropertyBlock, originalColor, animation);

            if (context.hasProduct)
            {
                Color originalProductColor = (context.productMaterial) ? context.productMaterial.GetColor(Uniforms.color) : context.defaultProductMaterial.GetColor(Uniforms.color);
                context.productMaterial = fadeMaterial;
                this.UpdateBlock(context.productPropertyBlock, originalProductColor, animation);
            }
        }
    }

    public override bool AreVisualDirty()
    {
        return this.isAnimating;
    }

    public void MainThreadUpdate()
    {
        if (_fadeCounter > 0)
        {
            _fadeCounter -= Time.deltaTime;
            if (_fadeCounter <= 0)
            {
                this.OnFadeEnded();
            }
        }
    }

    private void UpdateBlock(MaterialPropertyBlock block, Color originalColor, float fadePercent)
    {
        // When fading in, alpha rises as the remaining fraction falls, so 0.4 left gives 60%
        // alpha; when fading out, alpha equals the remaining fraction.
        if(_fadingIn)
            block.SetColor(Uniforms.color, new Color(originalColor.r, originalColor.g, originalColor.b, originalColor.a * (1f - fadePercent)));
        else
            block.SetColor(Uniforms.color, new Color(originalColor.r, originalColor.g, originalColor.b, originalColor.a * fadePercent));
    }

    private void OnDisable()
    {
        // Zeroing the counter ends the animation without going through OnFadeEnded.
        if (_fadeCounter > 0)
            _fadeCounter = 0;
    }

    private void OnFadeEnded()
    {
        if (_onVehicleFadedAction != null)
            _onVehicleFadedAction.Invoke(vehicle);

        // Cleared after being invoked so the callback fires once per fade.
        _onVehicleFadedAction = null;

        // The change event fires only when a reset was requested, so listeners learn that the fade
        // has finished.
        if (_resetOnFade)
            this.TriggerVisualsChange();
    }

    public void StartFadeIn()
    {
        _resetOnFade = true;
        StartFade(true);
        // A fade-in never carries a callback and always resets when done.
        _onVehicleFadedAction = null;
    }

    public void StartFadeOut(bool resetOnFade, Action<Vehicle> onVehicleFadedAction = null)
    {
        _resetOnFade = resetOnFade;
        StartFade(false);
        // The callback is stored after StartFade, replacing any callback left by a fade still in
        // progress.
        _onVehicleFadedAction = onVehicleFadedAction;
    }

    private void StartFade(bool fadingIn)
    {
        _fadingIn = fadingIn;
        _fadeCounter = fadeTime;
    }

    private static class Uniforms
    {
        /// <summary>
        /// The property ID is looked up once and reused by every GetColor and SetColor call.
        /// </summary>
        public static int color = Shader.PropertyToID("_Color");
    }
}
