// Stand-in for UnityEngine's colliders, Rigidbody and Physics: colliders keep their shapes; a ray hits the box and mesh colliders of active objects for real; bodies keep values and do not move.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }

	public class Collider : Component
	{
		public bool enabled { get; set; } = true;
		public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);

		// World bounds of a local box, through the transform.
		internal Bounds WorldBounds(Bounds local)
		{
			Matrix4x4 m = transform.localToWorldMatrix;
			var world = new Bounds(m.MultiplyPoint3x4(local.min), Vector3.zero);
			for (int i = 1; i < 8; i++)
				world.Encapsulate(m.MultiplyPoint3x4(new Vector3((i & 1) != 0 ? local.max.x : local.min.x, (i & 2) != 0 ? local.max.y : local.min.y, (i & 4) != 0 ? local.max.z : local.min.z)));
			return world;
		}

		// Distance along the local-space ray to this collider's surface, or false.
		internal virtual bool LocalRaycast(Ray local, out float distance, out Vector3 normal) { distance = 0f; normal = Vector3.zero; return false; }
	}

	public class BoxCollider : Collider
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;
		public override Bounds bounds => WorldBounds(new Bounds(center, size));
		internal override bool LocalRaycast(Ray local, out float distance, out Vector3 normal)
		{
			normal = Vector3.zero;
			bool hit = new Bounds(center, size).IntersectRay(local, out distance);
			if (hit)
			{
				Vector3 d = (local.GetPoint(distance) - center);
				Vector3 e = size * 0.5f;
				float x = Mathf.Abs(d.x / e.x), y = Mathf.Abs(d.y / e.y), z = Mathf.Abs(d.z / e.z);
				normal = x >= y && x >= z ? new Vector3(Mathf.Sign(d.x), 0f, 0f) : y >= z ? new Vector3(0f, Mathf.Sign(d.y), 0f) : new Vector3(0f, 0f, Mathf.Sign(d.z));
			}
			return hit;
		}
	}

	public class MeshCollider : Collider
	{
		public Mesh sharedMesh { get; set; }
		public override Bounds bounds => sharedMesh != null ? WorldBounds(sharedMesh.bounds) : base.bounds;
		/// <summary>
		/// Back faces are hit too, whereas Unity raycasts miss them unless
		/// Physics.queriesHitBackfaces is set.
		/// </summary>
		internal override bool LocalRaycast(Ray local, out float distance, out Vector3 normal)
		{
			distance = float.PositiveInfinity; normal = Vector3.zero;
			if (sharedMesh == null || !sharedMesh.bounds.IntersectRay(local)) return false;
			Vector3[] v = sharedMesh.vertices;
			int[] t = sharedMesh.triangles;
			for (int i = 0; i + 2 < t.Length; i += 3)
			{
				// Möller–Trumbore, both faces.
				Vector3 a = v[t[i]], e1 = v[t[i + 1]] - a, e2 = v[t[i + 2]] - a;
				Vector3 p = Vector3.Cross(local.direction, e2);
				float det = Vector3.Dot(e1, p);
				if (Mathf.Abs(det) < 1e-8f) continue;
				Vector3 s = local.origin - a;
				float u = Vector3.Dot(s, p) / det;
				if (u < 0f || u > 1f) continue;
				Vector3 q = Vector3.Cross(s, e1);
				float w = Vector3.Dot(local.direction, q) / det;
				if (w < 0f || u + w > 1f) continue;
				float d = Vector3.Dot(e2, q) / det;
				if (d >= 0f && d < distance) { distance = d; normal = Vector3.Cross(e1, e2).normalized; }
			}
			return distance < float.PositiveInfinity;
		}
	}

	public class Rigidbody : Component
	{
		public Vector3 angularVelocity { get; set; }
		public float maxAngularVelocity { get; set; } = 7f;
		public void AddRelativeTorque(Vector3 torque, ForceMode mode = ForceMode.Force) { }
	}

	public static class Physics
	{
		public const int DefaultRaycastLayers = -5;
		public static bool Raycast(Ray ray, out RaycastHit hitInfo) => Raycast(ray, out hitInfo, float.PositiveInfinity, DefaultRaycastLayers);
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) => Raycast(ray, out hitInfo, maxDistance, DefaultRaycastLayers);
		// The nearest hit among the enabled colliders of active objects on the masked layers.
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
		{
			hitInfo = default;
			bool found = false;
			foreach (Collider c in Object.FindObjectsOfType<Collider>())
			{
				if (!c.enabled || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
				Transform t = c.transform;
				Vector3 origin = t.InverseTransformPoint(ray.origin);
				var local = new Ray(origin, t.InverseTransformPoint(ray.origin + ray.direction) - origin);
				if (!c.LocalRaycast(local, out float d, out Vector3 normal)) continue;
				Vector3 point = t.TransformPoint(local.GetPoint(d));
				float distance = Vector3.Distance(ray.origin, point);
				if (distance > maxDistance || (found && distance >= hitInfo.distance)) continue;
				hitInfo = new RaycastHit { point = point, normal = t.TransformDirection(normal), distance = distance, collider = c };
				found = true;
			}
			return found;
		}
	}
}
