/*
 * Sets a Standard-shader material to one of four rendering modes in one pass, writing the mode
 * value, RenderType tag, blend and depth-write properties, alpha keywords and render queue.
 */
using UnityEngine;

namespace ProjectAutomata
{
    /// <summary>
    /// Switches a Standard-shader material between its rendering modes, setting the same blend
    /// factors, keywords and render queue as the shader's inspector does.
    /// </summary>
    public static class StandardShaderUtils
    {
        public enum BlendMode
        {
            Opaque,
            Cutout,
            Fade,
            Transparent
        }

        public static void ChangeRenderMode(Material material, BlendMode blendMode)
        {
            // Blend factors: 0 Zero, 1 One, 5 SrcAlpha, 10 OneMinusSrcAlpha.
            bool blended = blendMode == BlendMode.Fade || blendMode == BlendMode.Transparent;
            material.SetFloat("_Mode", (float)blendMode);
            material.SetOverrideTag("RenderType", blended ? "Transparent" : blendMode == BlendMode.Cutout ? "TransparentCutout" : "");
            // Fade gives SrcAlpha/OneMinusSrcAlpha; Transparent gives One/OneMinusSrcAlpha, for
            // colour already multiplied by alpha.
            material.SetInt("_SrcBlend", blendMode == BlendMode.Fade ? 5 : 1);
            material.SetInt("_DstBlend", blended ? 10 : 0);
            material.SetInt("_ZWrite", blended ? 0 : 1);
            // At most one keyword ends up enabled, so switching modes also clears the previous
            // mode's keyword.
            SetKeyword(material, "_ALPHATEST_ON", blendMode == BlendMode.Cutout);
            SetKeyword(material, "_ALPHABLEND_ON", blendMode == BlendMode.Fade);
            SetKeyword(material, "_ALPHAPREMULTIPLY_ON", blendMode == BlendMode.Transparent);
            // -1 returns to the shader's own queue; 3000 and 2450 are Unity's Transparent and
            // AlphaTest queues.
            material.renderQueue = blended ? 3000 : blendMode == BlendMode.Cutout ? 2450 : -1;
        }

        private static void SetKeyword(Material material, string keyword, bool on)
        {
            if (on)
                material.EnableKeyword(keyword);
            else
                material.DisableKeyword(keyword);
        }
    }
}
