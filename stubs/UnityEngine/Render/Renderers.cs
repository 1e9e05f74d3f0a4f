// Stand-in for UnityEngine's renderers and mesh filters: keep materials, meshes, positions and colours; bounds are computed from the mesh and transform; nothing is drawn.
using System;

namespace UnityEngine
{
	public class Renderer : Component
	{
		bool isEnabled = true;
		Material[] shared = new Material[0];
		bool instanced;
		MaterialPropertyBlock block;
		public bool enabled { get => isEnabled; set => isEnabled = value; }
		/// <summary>
		/// True for any enabled renderer on an active object; Unity's isVisible is true only while
		/// some camera renders it.
		/// </summary>
		public bool isVisible => isEnabled && gameObject != null && gameObject.activeInHierarchy;

		public Material sharedMaterial
		{
			get => shared.Length > 0 ? shared[0] : null;
			set { var s = shared.Length == 0 ? new Material[1] : (Material[])shared.Clone(); s[0] = value; shared = s; instanced = false; }
		}
		public Material[] sharedMaterials { get => (Material[])shared.Clone(); set { shared = (Material[])value.Clone(); instanced = false; } }
		// Reading material(s) gives this renderer its own copies, as the engine does.
		public Material[] materials
		{
			get
			{
				if (!instanced)
				{
					var own = new Material[shared.Length];
					for (int i = 0; i < own.Length; i++) own[i] = shared[i] != null ? new Material(shared[i]) { name = shared[i].name + " (Instance)" } : null;
					shared = own;
					instanced = true;
				}
				return (Material[])shared.Clone();
			}
			set => sharedMaterials = value;
		}
		public Material material
		{
			get => shared.Length > 0 ? materials[0] : null;
			set => sharedMaterial = value;
		}

		public void SetPropertyBlock(MaterialPropertyBlock properties)
		{
			if (properties == null) block = null;
			else (block ??= new MaterialPropertyBlock()).CopyFrom(properties);
		}

		public Bounds bounds
		{
			get
			{
				Mesh mesh = GetComponent<MeshFilter>()?.sharedMesh;
				if (mesh == null) return new Bounds(transform.position, Vector3.zero);
				Bounds local = mesh.bounds;
				Matrix4x4 m = transform.localToWorldMatrix;
				var world = new Bounds(m.MultiplyPoint3x4(local.min), Vector3.zero);
				for (int i = 1; i < 8; i++)
					world.Encapsulate(m.MultiplyPoint3x4(new Vector3((i & 1) != 0 ? local.max.x : local.min.x, (i & 2) != 0 ? local.max.y : local.min.y, (i & 4) != 0 ? local.max.z : local.min.z)));
				return world;
			}
		}
	}

	public class MeshRenderer : Renderer { }

	public sealed class MeshFilter : Component
	{
		Mesh shared;
		bool instanced;
		public Mesh sharedMesh { get => shared; set { shared = value; instanced = false; } }
		public Mesh mesh
		{
			get
			{
				if (!instanced && shared != null) { shared = Instantiate(shared); instanced = true; }
				return shared;
			}
			set => sharedMesh = value;
		}
	}

	public class LineRenderer : Renderer
	{
		Vector3[] positions = new Vector3[0];
		public int positionCount { get => positions.Length; set => Array.Resize(ref positions, value); }
		public Color startColor { get; set; } = Color.white;
		public Color endColor { get; set; } = Color.white;
		public float widthMultiplier { get; set; } = 1f;
		public int numCornerVertices { get; set; }
		public bool loop { get; set; }

		public void SetPosition(int index, Vector3 position) => positions[index] = position;
		public Vector3 GetPosition(int index) => positions[index];
		public void SetPositions(Vector3[] positions)
		{
			for (int i = 0; i < positions.Length && i < this.positions.Length; i++) this.positions[i] = positions[i];
		}
		public int GetPositions(Vector3[] positions)
		{
			int n = Math.Min(positions.Length, this.positions.Length);
			Array.Copy(this.positions, positions, n);
			return n;
		}
		public void SetVertexCount(int count) => positionCount = count;
		/// <summary>
		/// Both widths are ignored, where Unity's SetWidth sets startWidth and endWidth.
		/// </summary>
		public void SetWidth(float start, float end) { }
	}

	public sealed class SpriteRenderer : Renderer
	{
		public Sprite sprite { get; set; }
		public Color color { get; set; } = Color.white;
	}
}
