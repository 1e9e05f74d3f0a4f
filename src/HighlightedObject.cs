/*
 * Registers its object's outline with the HighlightsEffect singleton while enabled and withdraws
 * it on disable or destroy. Meshes come from the MeshFilters under the object, or from an
 * ISpecialHighlightedObject's own mesh list when that component asks for mesh-based rendering.
 * Width and value are multiplied by highlightStrenght. All settings are copied into the effect's
 * queue at registration, so later field changes show only after re-enabling or ForceUpdate.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
	public class HighlightedObject : MonoBehaviour
	{
		public string ignoreLayer = "IgnoreHighlight";
		public List<MeshFilter> filters = new List<MeshFilter>();
		public int highlightWidth = 1;
		public int highlightValue = 1;
		public Color highlightColor = Color.white;
		
		[HideInInspector]
		public int highlightStrenght = 1;

		private Color _defaultHighlightColor;
		private LazyComponentRef<ISpecialHighlightedObject> _specialHighlightedObject;
		public ISpecialHighlightedObject specialHighlightedObject => _specialHighlightedObject.Get(this);
		
		public static int MAX_HIGHLIGHT_VALUE = 100;

		void Awake()
		{
			_defaultHighlightColor = highlightColor;
		}

		void OnEnable()
		{
			// A non-empty filters list, whether set in the inspector or loaded earlier, is reused
			// as is.
			if (filters.Count == 0)
				LoadFilters();

			if (Utils.IsNull(specialHighlightedObject) || !specialHighlightedObject.useMeshBasedHighlightRendering)
			{
				// @FakeNull : for some reason specialHighlightedObject can turn null while still getting here
				HighlightsEffect.instance.RenderGameObjectHighlight(gameObject, filters, highlightWidth * highlightStrenght, highlightValue * highlightStrenght, highlightColor);
			}
			else
			{
				// The pooled list can go back right away because RenderMeshHighlight copies its
				// entries into a list of its own.
				var matrixData = ListPool<KeyValuePair<Mesh, Matrix4x4>>.Get();
				specialHighlightedObject.GetMeshInfo(matrixData);
				HighlightsEffect.instance.RenderMeshHighlight(gameObject, matrixData, highlightWidth * highlightStrenght, highlightValue * highlightStrenght, highlightColor);
				ListPool<KeyValuePair<Mesh, Matrix4x4>>.Return(matrixData);
			}
		}

		/// <summary>
		/// Re-registers with freshly loaded filters and the current settings; unlike OnEnable, it
		/// always takes the MeshFilter path.
		/// </summary>
		public void ForceUpdate()
		{
			HighlightsEffect.instance.StopHighlightRendering(gameObject);
			LoadFilters();
			HighlightsEffect.instance.RenderGameObjectHighlight(gameObject, filters, highlightWidth * highlightStrenght, highlightValue * highlightStrenght, highlightColor);
		}

		void OnDisable()
		{
			HighlightsEffect.instance.StopHighlightRendering(gameObject);
		}

		void OnDestroy()
		{
			HighlightsEffect.instance.StopHighlightRendering(gameObject);
		}

		void LoadFilters()
		{
			GetComponentsInChildren(filters);

			// Filters on child objects in the ignore layer are dropped, but a filter on this
			// object itself stays even if it is on that layer.
			filters.RemoveAll(
				mf => mf.gameObject != this.gameObject && mf.gameObject.layer == LayerMask.NameToLayer(ignoreLayer)
			);
		}

		/// <summary>
		/// Restores the colour saved in Awake but does not re-register, so the change shows only
		/// after the next OnEnable or ForceUpdate.
		/// </summary>
		public void SetHighlightColorToDefault()
		{
			highlightColor = _defaultHighlightColor;
		}
	}
}
