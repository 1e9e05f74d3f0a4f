using System;
using System.Collections.Generic;

namespace UnityEngine.PostProcessing
{
    /// <summary>
    /// Simple <see cref="Material"/> cache pool to avoid unnecessary resource allocations.
    /// </summary>
    public sealed class MaterialFactory : IDisposable
    {
        /// <summary>
        /// Keyed by the full shader name passed to Get, so each shader has at most one material.
        /// </summary>
        Dictionary<string, Material> m_Materials;

        /// <summary>
        /// Creates a new <see cref="MaterialFactory"/> instance.
        /// </summary>
        public MaterialFactory()
        {
            m_Materials = new Dictionary<string, Material>();
        }

        /// <summary>
        /// Retrieves a material from a shader path. If the material doesn't exist
        /// it will be created.
        /// </summary>
        /// <param name="shaderName">The short path to the shader to look up</param>
        /// <returns>A new <see cref="Material"/> instance</returns>
        public Material Get(string shaderName)
        {
            Material material;

            // A name fails the lookup and throws on every call until Shader.Find succeeds, since
            // nothing is cached on failure.
            if (!m_Materials.TryGetValue(shaderName, out material))
            {
                var shader = Shader.Find(shaderName);

                if (shader == null)
                {
                    throw new ArgumentException(string.Format("Shader not found ({0})", shaderName));
                }
                else
                {
                    // The name keeps only the text after the last "/", e.g. "Hidden/Post FX/Bloom"
                    // becomes "PostFX - Bloom"; DontSave keeps it out of saved scenes.
                    material = new Material(shader)
                    {
                        name = string.Format("PostFX - {0}", shaderName.Substring(shaderName.LastIndexOf("/") + 1)),
                        hideFlags = HideFlags.DontSave
                    };

                    m_Materials.Add(shaderName, material);
                }
            }

            return material;
        }

        /// <summary>
        /// Release all the allocated resources in the pool.
        /// </summary>
        public void Dispose()
        {
            foreach (var mat in m_Materials.Values)
            {
                GraphicsUtils.Destroy(mat);
            }

            // Clearing after destroying lets the factory be used again, rebuilding materials on
            // demand.
            m_Materials.Clear();
        }
    }
}
