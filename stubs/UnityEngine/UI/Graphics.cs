// Stand-in for UnityEngine.UI's graphics (Graphic, Image, RawImage, Text, VertexHelper) and UnityEngine.Font: they keep their values and draw nothing.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine
{
	public class Font : Object
	{
	}
}

namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform))]
	public abstract class Graphic : UIBehaviour
	{
		public virtual Color color { get; set; } = Color.white;
		public virtual Material material { get; set; }
		public virtual Material defaultMaterial => null;
		public virtual Texture mainTexture => null;
		public RectTransform rectTransform => transform as RectTransform;
		/// <summary>
		/// Empty, unlike Unity, which marks the graphic's layout, vertices and material for
		/// rebuild.
		/// </summary>
		public virtual void SetAllDirty() { }
		protected virtual void OnPopulateMesh(VertexHelper vh) => vh.Clear();
	}

	public abstract class MaskableGraphic : Graphic
	{
	}

	public class Image : MaskableGraphic
	{
		public Sprite sprite { get; set; }
		public float fillAmount { get; set; } = 1f;
		public bool preserveAspect { get; set; }
	}

	public class RawImage : MaskableGraphic
	{
		public Texture texture { get; set; }
		public override Texture mainTexture => texture;
	}

	public class Text : MaskableGraphic
	{
		public virtual string text { get; set; } = "";
		public Font font { get; set; }
		public int fontSize { get; set; } = 14;
	}

	public class VertexHelper
	{
		readonly List<Vector3> positions = new List<Vector3>();
		public int currentVertCount => positions.Count;
		public void Clear() => positions.Clear();
		/// <summary>
		/// Colour and uv are dropped; Unity keeps them.
		/// </summary>
		public void AddVert(Vector3 position, Color32 color, Vector2 uv0) => positions.Add(position);
		public void AddTriangle(int idx0, int idx1, int idx2) { }
	}
}
