// Stand-in for UnityEngine's GeometryUtility: a camera's six frustum planes and the plane-box test, computed for real.
namespace UnityEngine
{
	public static class GeometryUtility
	{
		// Planes in the engine's order (left, right, bottom, top, near, far), normals pointing into the frustum.
		public static void CalculateFrustumPlanes(Camera camera, Plane[] planes)
		{
			Vector3 P(float x, float y, float z) => camera.ViewportToWorldPoint(new Vector3(x, y, z));
			float n = camera.nearClipPlane, f = camera.farClipPlane;
			Vector3 inside = (P(0.5f, 0.5f, n) + P(0.5f, 0.5f, f)) * 0.5f;
			Plane Make(Vector3 a, Vector3 b, Vector3 c)
			{
				Plane p = new Plane(a, b, c);
				return p.GetDistanceToPoint(inside) < 0f ? p.flipped : p;
			}
			planes[0] = Make(P(0f, 0f, n), P(0f, 1f, n), P(0f, 0f, f));
			planes[1] = Make(P(1f, 0f, n), P(1f, 1f, n), P(1f, 0f, f));
			planes[2] = Make(P(0f, 0f, n), P(1f, 0f, n), P(0f, 0f, f));
			planes[3] = Make(P(0f, 1f, n), P(1f, 1f, n), P(0f, 1f, f));
			planes[4] = Make(P(0f, 0f, n), P(1f, 0f, n), P(0f, 1f, n));
			planes[5] = Make(P(0f, 0f, f), P(1f, 0f, f), P(0f, 1f, f));
		}

		public static bool TestPlanesAABB(Plane[] planes, Bounds bounds)
		{
			Vector3 min = bounds.min, max = bounds.max;
			foreach (Plane p in planes)
			{
				Vector3 n = p.normal;
				Vector3 far = new Vector3(n.x >= 0f ? max.x : min.x, n.y >= 0f ? max.y : min.y, n.z >= 0f ? max.z : min.z);
				if (p.GetDistanceToPoint(far) < 0f) return false;
			}
			return true;
		}
	}
}
