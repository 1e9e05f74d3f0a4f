// Stand-in for UnityEngine.UI's layout and canvas parts (LayoutGroup, GridLayoutGroup, AspectRatioFitter, LayoutUtility, CanvasScaler, GraphicRaycaster): values kept, no layout is done.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform))]
	public abstract class LayoutGroup : UIBehaviour
	{
		protected DrivenRectTransformTracker m_Tracker;
		readonly List<RectTransform> children = new List<RectTransform>();
		public RectOffset padding { get; set; } = new RectOffset();
		protected List<RectTransform> rectChildren => children;

		public virtual void CalculateLayoutInputHorizontal()
		{
			children.Clear();
			foreach (Transform t in transform)
				if (t is RectTransform r && t.gameObject.activeInHierarchy) children.Add(r);
		}
		public abstract void CalculateLayoutInputVertical();
		public abstract void SetLayoutHorizontal();
		public abstract void SetLayoutVertical();

		protected void SetLayoutInputForAxis(float totalMin, float totalPreferred, float totalFlexible, int axis) { }
		/// <summary>
		/// Empty, so children are neither moved nor sized, whereas Unity sets each child's position
		/// and size on the axis.
		/// </summary>
		protected void SetChildAlongAxis(RectTransform rect, int axis, float pos, float size) { }
		protected float GetStartOffset(int axis, float requiredSpaceWithoutPadding) => axis == 0 ? padding.left : padding.top;
		protected void SetProperty<T>(ref T currentValue, T newValue) => currentValue = newValue;
		protected void SetDirty() { }
	}

	public class GridLayoutGroup : LayoutGroup
	{
		public Vector2 cellSize { get; set; } = new Vector2(100f, 100f);
		public override void CalculateLayoutInputVertical() { }
		public override void SetLayoutHorizontal() { }
		public override void SetLayoutVertical() { }
	}

	[RequireComponent(typeof(RectTransform))]
	public class AspectRatioFitter : UIBehaviour
	{
		public float aspectRatio { get; set; } = 1f;
	}

	public static class LayoutUtility
	{
		public static float GetPreferredSize(RectTransform rect, int axis) => rect.rect.size[axis];
	}

	public class CanvasScaler : UIBehaviour
	{
		public float scaleFactor { get; set; } = 1f;
	}

	[RequireComponent(typeof(Canvas))]
	public class GraphicRaycaster : BaseRaycaster
	{
		/// <summary>
		/// Finds nothing, unlike Unity, which appends the graphics under the pointer.
		/// </summary>
		public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList) { }
	}
}
