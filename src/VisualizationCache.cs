using UnityEngine;

namespace ProjectAutomata
{
	/// <summary>
	/// One mesh part of a visualization: its material, mesh data and world transform.
	/// </summary>
	public class VisualizationCache
	{
		public Material material;
		public MeshInfo meshInfo;
		public Vector3 pos;
		public Quaternion rotation;
		public Vector3 scale;
	}
}
