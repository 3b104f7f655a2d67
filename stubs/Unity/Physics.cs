// Stand-in for Unity's physics queries (UnityEngine): colliders and Physics.Raycast against box colliders.
namespace UnityEngine
{
	public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

	public class Collider : Component
	{
		public bool enabled { get; set; } = true;
		public bool isTrigger { get; set; }
	}

	public sealed class BoxCollider : Collider
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;
	}

	public sealed class SphereCollider : Collider { }
	public sealed class CapsuleCollider : Collider { }

	public sealed class MeshCollider : Collider
	{
		public Mesh sharedMesh { get; set; }
	}

	public struct RaycastHit
	{
		public Vector3 point { get; set; }
		public Vector3 normal { get; set; }
		public float distance { get; set; }
		public Collider collider { get; set; }
		public Transform transform => collider?.transform;
	}

	public static class Physics
	{
		/// <summary>The nearest box collider of an active object along the ray; layer 2 (Ignore Raycast) and masked layers are skipped.</summary>
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance = float.PositiveInfinity, int layerMask = ~0, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
		{
			// Only BoxColliders are tested, so sphere, capsule and mesh colliders never block or
			// return a hit here, unlike Unity, which queries every collider type.
			hit = default;
			direction = direction.normalized;
			float best = maxDistance;
			bool found = false;
			foreach (var box in Object.FindAll<BoxCollider>())
			{
				var go = box.gameObject;
				if (!box.enabled || !go.activeInHierarchy || (layerMask & (1 << go.layer)) == 0) continue;
				if (box.isTrigger && q == QueryTriggerInteraction.Ignore) continue;
				var toLocal = box.transform.worldToLocalMatrix;
				Vector3 o = toLocal.MultiplyPoint3x4(origin) - box.center, d = toLocal.MultiplyVector(direction);
				Vector3 h = box.size * 0.5f;
				float tMin = float.NegativeInfinity, tMax = float.PositiveInfinity;
				int axis = 0;
				bool miss = false;
				for (int a = 0; a < 3 && !miss; a++)
				{
					float oa = a == 0 ? o.x : a == 1 ? o.y : o.z, da = a == 0 ? d.x : a == 1 ? d.y : d.z, ha = a == 0 ? h.x : a == 1 ? h.y : h.z;
					if (Mathf.Abs(da) < 1e-9f) { miss = oa < -ha || oa > ha; continue; }
					float t1 = (-ha - oa) / da, t2 = (ha - oa) / da;
					if (t1 > t2) (t1, t2) = (t2, t1);
					if (t1 > tMin) { tMin = t1; axis = a; }
					tMax = Mathf.Min(tMax, t2);
					miss = tMin > tMax;
				}
				// Starting inside a box does not hit it.
				if (miss || tMax < 0f || tMin < 0f) continue;
				Vector3 localHit = o + d * tMin;
				Vector3 world = box.transform.TransformPoint(localHit + box.center);
				float dist = (world - origin).magnitude;
				if (dist > best) continue;
				float side = (axis == 0 ? d.x : axis == 1 ? d.y : d.z) > 0f ? -1f : 1f;
				Vector3 n = axis == 0 ? new Vector3(side, 0f, 0f) : axis == 1 ? new Vector3(0f, side, 0f) : new Vector3(0f, 0f, side);
				best = dist;
				found = true;
				hit = new RaycastHit { point = world, distance = dist, collider = box, normal = box.transform.TransformDirection(n).normalized };
			}
			return found;
		}
	}
}
