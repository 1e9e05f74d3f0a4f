// Stand-in for UnityEngine's RaycastHit: a plain value holding what a physics query hit (filled by the Physics stand-in).
namespace UnityEngine
{
	public struct RaycastHit
	{
		public Vector3 point { get; set; }
		public Vector3 normal { get; set; }
		public float distance { get; set; }
		public Collider collider { get; set; }
		public Transform transform => collider != null ? collider.transform : null;
	}
}
