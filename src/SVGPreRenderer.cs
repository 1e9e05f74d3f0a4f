/*
 * Renders SVG asset meshes into readable textures of a requested pixel size and caches them per
 * asset and per width, height and aspect setting. GetPrerendered returns a cached texture when one
 * matches; otherwise it draws the mesh into a temporary render texture, copies the pixels out,
 * stores the result and returns it. The instance is registered in Awake and the cache is created
 * lazily on first request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SVGImporter;
using UnityEngine;

namespace ProjectAutomata
{
    public class SVGPreRenderer : MonoBehaviour
    {
        private static SVGPreRenderer _instance;

        public static SVGPreRenderer instance
        {
            get
            {
                return _instance;
            }
        }

        public Material preRenderingMaterial;
        public Material renderingMaterial;
        private Dictionary<SVGAsset, List<Tuple<PreRenderParameters, Texture2D>>> prerenders;

        public void Awake()
        {
            _instance = this;
        }

        private void Initialize()
        {
            if (prerenders == null)
            {
                prerenders = new Dictionary<SVGAsset, List<Tuple<PreRenderParameters, Texture2D>>>();
            }
        }

        /// <summary>
        /// Value key for a prerender; two instances are equal only when both are exactly this type
        /// with the same size and aspect flag. For 128, 128, false the hash is 20433; with true it
        /// is 20432.
        /// </summary>
        public class PreRenderParameters
        {
            public int x;
            public int y;
            public bool preserveAspect;

            public PreRenderParameters(int x, int y, bool preserveAspect)
            {
                this.x = x;
                this.y = y;
                this.preserveAspect = preserveAspect;
            }

            public override bool Equals(System.Object obj)
            {
                if (obj == null || obj.GetType() != typeof(PreRenderParameters))
                {
                    return false;
                }

                PreRenderParameters other = (PreRenderParameters)obj;
                return other.x == x && other.y == y && other.preserveAspect == preserveAspect;
            }

            public override int GetHashCode()
            {
                int hash = 17;
                hash = hash * 31 + x.GetHashCode();
                hash = hash * 31 + y.GetHashCode();
                return hash ^ preserveAspect.GetHashCode();
            }
        }

        public Texture2D GetPrerendered(SVGAsset asset, int sizeX, int sizeY, bool preserveAspect = false)
        {
            Initialize();
            Vector4 drawingDimensions = GetDrawingDimensions(asset, preserveAspect);
            List<Tuple<PreRenderParameters, Texture2D>> assetPrerenders;
            if (!prerenders.TryGetValue(asset, out assetPrerenders))
            {
                assetPrerenders = new List<Tuple<PreRenderParameters, Texture2D>>();
                prerenders.Add(asset, assetPrerenders);
            }
            // Linear scan over the renders already made for this asset, comparing the fields
            // directly.
            var texture = assetPrerenders.Where(e => e.obj1.x == sizeX && e.obj1.y == sizeY && e.obj1.preserveAspect == preserveAspect).Select(e => e.obj2).FirstOrDefault();
            if (texture == null)
            {
                // Temporary target with 8x anti-aliasing, returned to the pool at the end of this
                // branch.
                var renderTexture = RenderTexture.GetTemporary(sizeX, sizeY, 0, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Default, 8);
                // Must be active before the clear, the draw and ReadPixels, all of which work on
                // the active target.
                RenderTexture.active = renderTexture;
                GL.Clear(true, true, new Color(1, 1, 1, 0.0f));
                var scale = asset.sharedMesh.bounds.extents;
                // Only the width and height of the drawing area set the shader scale; a 4 by 4/3
                // area gives 0.25 and 0.75.
                scale.x = 1.0f / drawingDimensions.z;
                scale.y = 1.0f / drawingDimensions.w;
                scale.z = 1.0f;
                preRenderingMaterial.SetVector("_Scale", scale);
                preRenderingMaterial.SetPass(0);
                Graphics.DrawMeshNow(asset.sharedMesh, Matrix4x4.identity);
                         
                var result = new Texture2D(sizeX, sizeY, TextureFormat.ARGB32, false);
                result.ReadPixels(new Rect(0, 0, sizeX, sizeY), 0, 0);
                result.Apply();
                assetPrerenders.Add(new Tuple<PreRenderParameters, Texture2D>(new PreRenderParameters(sizeX, sizeY, preserveAspect), result));
                RenderTexture.active = null;
                RenderTexture.ReleaseTemporary(renderTexture);
                return result;
            }

            return texture;
        }

        /// <summary>
        /// Gives the area the SVG is drawn into as x, y, width, height, starting from its bounds.
        /// With preserveAspect and a nonzero mesh size, the side that is too long for the mesh
        /// aspect ratio is shrunk and the area recentred: bounds 4 by 2 with a mesh 3 by 1 gives
        /// height 4/3 and y 1/3.
        /// </summary>
        private Vector4 GetDrawingDimensions(SVGAsset svg, bool shouldPreserveAspect)
        {
            var mesh = svg.mesh;
            var meshVecSize = mesh == null ? Vector2.zero : (Vector2)mesh.bounds.size;
            var ret = new Rect(Vector2.zero, (Vector2)svg.bounds.extents * 2);
            var meshVecSizeX = meshVecSize;

            if (shouldPreserveAspect && meshVecSizeX.sqrMagnitude > 0f)
            {
                var vecRatio = meshVecSizeX.x / meshVecSizeX.y;
                var boundsRatio = ret.width / ret.height;
                if (vecRatio > boundsRatio)
                {
                    var oldHeight = ret.height;
                    ret.height = ret.width * (1 / vecRatio);
                    ret.y += (oldHeight - ret.height) * 0.5f;
                }
                else
                {
                    var oldWidth = ret.width;
                    ret.width = ret.height * vecRatio;
                    ret.x += (oldWidth - ret.width) * 0.5f;
                }
            }

            return new Vector4(ret.x, ret.y, ret.width, ret.height);
        }
    }
}
