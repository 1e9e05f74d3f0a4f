/*
 * Draws outlines for registered objects as an image effect. Each requester adds or replaces one
 * queue entry keyed by its GameObject, holding width, value, colour and a pooled list of mesh and
 * world-matrix pairs. Each entry owns its list, which goes back to ListPool whenever the entry is
 * replaced, stopped or cleared. In OnRenderImage the queued meshes are drawn into a screen-sized
 * offscreen texture. The blit material then combines that texture with the camera image, or DEPTH
 * debug mode shows it raw.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace ProjectAutomata
{
	public class HighlightsEffect : MonoBehaviour
	{
		private class HighlightData
		{
			public int width;
			public int value;
			public Color color;
			public List<KeyValuePair<Mesh, Matrix4x4>> matrixData;
		}
		
		public enum DebugMode
		{
			NONE,
			DEPTH
		}
		
		public static HighlightsEffect instance;
		private Material _highlightsMaterial;
		private Material _highlightsBlitMaterial;

		public RenderTexture highlightTexture;
		public RenderTargetSetup renderTargetSetup;
		public DebugMode debugMode;

		private static  Color clearColor = new Color(1,1,1,0);

		// render queue
		private Dictionary<GameObject, HighlightData> _renderQueue = new Dictionary<GameObject, HighlightData>();

		[Range(0,1)]
		public float distanceFadeMultiply = 1f;
		[Range(0, 1)]
		public float opacity = 1.0f;
		public float outlineSize = 1.0f;

		void Awake()
		{
			instance = this;
			// The main camera is asked to produce a depth texture as well, so shaders can sample
			// scene depth.
			Camera.main.depthTextureMode |= DepthTextureMode.Depth;
		}

		void Start()
		{
			_highlightsBlitMaterial = new Material(Shader.Find ("Hidden/HighlightsBlit"));
			_highlightsMaterial = new Material(Shader.Find ("Hidden/HighlightsObject"));
			_highlightsMaterial.enableInstancing = true;
		}

		public void RenderGameObjectHighlight(GameObject requester, List<MeshFilter> filters, int highlightWidth, int highlightValue, Color color)
		{
			// A repeat request from the same requester returns the old entry's list to the pool
			// before the entry is overwritten.
			if (_renderQueue.TryGetValue(requester, out var tempHLData))
				ListPool<KeyValuePair<Mesh, Matrix4x4>>.Return(tempHLData.matrixData);

			var hlData = new HighlightData()
			{
				value = highlightValue,
				width = highlightWidth,
				color = color,
				matrixData = ListPool<KeyValuePair<Mesh, Matrix4x4>>.Get()
			};
			
			foreach (var mf in filters)
			{
				// Destroyed filters compare equal to null in Unity and are skipped; activeSelf
				// checks only the filter's own object, not its parents.
				if (mf != null && mf.gameObject.activeSelf)
				{
					var tm = mf.transform;
					// World matrices are captured now, so an object that moves later keeps its old
					// outline until it registers again.
					hlData.matrixData.Add(new KeyValuePair<Mesh, Matrix4x4>(mf.sharedMesh, Matrix4x4.TRS(tm.position, tm.rotation, tm.lossyScale)));
				}
			}

			_renderQueue[requester] = hlData;
		}

		public void RenderMeshHighlight(GameObject requester, List<KeyValuePair<Mesh, Matrix4x4>> meshes, int highlightWidth, int highlightValue, Color color)
		{
			if (_renderQueue.TryGetValue(requester, out var tempHLData))
				ListPool<KeyValuePair<Mesh, Matrix4x4>>.Return(tempHLData.matrixData);
			
			var hlData = new HighlightData()
			{
				value = highlightValue,
				width = highlightWidth,
				color = color,
				matrixData = ListPool<KeyValuePair<Mesh, Matrix4x4>>.Get()
			};
			
			// Entries are copied, so the caller keeps ownership of the list it passed in.
			foreach (var matrix in meshes)
			{
				hlData.matrixData.Add(matrix);
			}

			_renderQueue[requester] = hlData;
		}
		
		/// <summary>
		/// Does nothing for a requester without an entry, which lets OnDisable and OnDestroy both
		/// call it.
		/// </summary>
		public void StopHighlightRendering(GameObject requester)
		{
			if (_renderQueue.TryGetValue(requester, out var hlData))
			{
				ListPool<KeyValuePair<Mesh, Matrix4x4>>.Return(hlData.matrixData);
				_renderQueue.Remove(requester);
			}
		}

		public void ClearRenderQueue()
		{
			foreach (var keyData in _renderQueue)
			{
				ListPool<KeyValuePair<Mesh, Matrix4x4>>.Return(keyData.Value.matrixData);
			}
			_renderQueue.Clear();
		}

		public void OnRenderImage (RenderTexture src, RenderTexture dst)
		{
			ValidateResources();

			Graphics.SetRenderTarget (highlightTexture);
			// Clears colour to white with zero alpha and also clears depth, so last frame's
			// outlines and depth do not carry over.
			GL.Clear (true, true, clearColor);
			Graphics.SetRenderTarget (renderTargetSetup);
			
			foreach (var collData in _renderQueue)
			{
				// Entries whose requester was destroyed without unregistering are skipped but stay
				// in the queue.
				if (collData.Key == null) continue;
				
				var hlData = collData.Value;
				
				foreach (var collMatrixData in hlData.matrixData)
				{
					if (collMatrixData.Key == null)
						continue;
					
					for (int i = 0; i < collMatrixData.Key.subMeshCount; i++)
					{
						_highlightsMaterial.SetInt("highlightValue", hlData.value);
						_highlightsMaterial.SetInt("highlightWidth", hlData.width);
						_highlightsMaterial.SetColor("highlightColor", hlData.color);
						// Properties are set before SetPass because SetPass applies the material's
						// current values to the draw that follows.
						_highlightsMaterial.SetPass(0);
						Graphics.DrawMeshNow(collMatrixData.Key, collMatrixData.Value);
					}
				}
			}
			
			Graphics.SetRenderTarget(null);

			switch (debugMode)
			{
				case DebugMode.DEPTH:
					// DEPTH debug mode copies the raw highlight texture to the output instead of
					// compositing.
					Graphics.Blit(highlightTexture, dst);
					break;

				default:
					// The composite writes the camera image plus outlines into dst, and the fade,
					// opacity and size fields reach the shader as _DepthFadeAmount,
					// _OutlineOpacity and _OutlineSize.
					_highlightsBlitMaterial.SetTexture ("_HighlightTex", highlightTexture);
					_highlightsBlitMaterial.SetTexture ("_MainTex", src);
					_highlightsBlitMaterial.SetFloat ("_DepthFadeAmount", distanceFadeMultiply);
					_highlightsBlitMaterial.SetFloat ("_OutlineOpacity", opacity);
					_highlightsBlitMaterial.SetFloat ("_OutlineSize", outlineSize);
					Graphics.Blit (src, dst, _highlightsBlitMaterial);
					break;
			}
			
		}
		
		void ValidateResources()
		{
			// The texture is rebuilt whenever the screen size changes. Going from 1920x1080 to
			// 1280x720 recreates it at the new size on the next frame, and the target setup is
			// rebuilt too because it points at the old buffers.
			if (highlightTexture == null || highlightTexture.width != Screen.width || highlightTexture.height != Screen.height)
			{
				if (highlightTexture != null)
					Destroy(highlightTexture);
				
				highlightTexture = new RenderTexture(Screen.width, Screen.height, 24, RenderTextureFormat.ARGBHalf);
				// Point filtering keeps samples from blending across texel edges.
				highlightTexture.filterMode = FilterMode.Point;
				highlightTexture.Create();
				renderTargetSetup = new RenderTargetSetup(highlightTexture.colorBuffer, highlightTexture.depthBuffer);
			}
		}
		
		protected virtual void OnDestroy ()
		{
			if (_highlightsBlitMaterial)
				Destroy (_highlightsBlitMaterial);

			if (_highlightsMaterial)
				Destroy(_highlightsMaterial);
		}
	}
}
