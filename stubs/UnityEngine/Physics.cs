// Stand-in for Unity's Physics, Collider, BoxCollider, MeshCollider and RaycastHit (UnityEngine): rays
// are tested against the world-space bounding boxes of the enabled colliders of active objects; of the
// simulation only falling bodies and trigger entry.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public struct RaycastHit
	{
		internal Collider m_Collider;
		internal Vector3 m_Point;
		internal float m_Distance;

		public Collider collider { get { return m_Collider; } }
		public Vector3 point { get { return m_Point; } }
		public float distance { get { return m_Distance; } }
	}

	public class Collider : Component
	{
		public bool enabled = true;
		public bool isTrigger;

		internal virtual Bounds LocalBounds { get { return new Bounds(Vector3.zero, Vector3.one); } }

		public Bounds bounds
		{
			get
			{
				Bounds local = LocalBounds;
				Vector3 min = local.min, max = local.max;
				Bounds world = new Bounds(transform.TransformPoint(min), Vector3.zero);
				for (int i = 1; i < 8; i++)
					world.Encapsulate(transform.TransformPoint(new Vector3((i & 1) != 0 ? max.x : min.x, (i & 2) != 0 ? max.y : min.y, (i & 4) != 0 ? max.z : min.z)));
				return world;
			}
		}

		public bool Raycast(Ray ray, out RaycastHit hitInfo, float distance)
		{
			hitInfo = new RaycastHit();
			float t;
			if (!Physics.Intersect(bounds, ray, out t) || t > distance)
				return false;
			hitInfo.m_Collider = this;
			hitInfo.m_Distance = t;
			hitInfo.m_Point = ray.origin + ray.direction * t;
			return true;
		}
	}

	public class BoxCollider : Collider
	{
		Vector3 centerValue = Vector3.zero;
		Vector3 sizeValue = Vector3.one;
		bool fitted;

		public Vector3 center
		{
			get { Fit(); return centerValue; }
			set { Fit(); centerValue = value; }
		}

		public Vector3 size
		{
			get { Fit(); return sizeValue; }
			set { Fit(); sizeValue = value; }
		}

		// As Unity does when the collider is added: the box fits the object's mesh, if it has one by then.
		void Fit()
		{
			if (fitted || gameObject == null)
				return;
			fitted = true;
			MeshFilter filter = GetComponent<MeshFilter>();
			if (filter != null && filter.sharedMesh != null && filter.sharedMesh.bounds.size != Vector3.zero)
			{
				Bounds b = filter.sharedMesh.bounds;
				centerValue = b.center;
				sizeValue = b.size;
			}
		}

		internal override Bounds LocalBounds { get { return new Bounds(center, size); } }
	}

	public class MeshCollider : Collider
	{
		Mesh mesh;

		public Mesh sharedMesh
		{
			get
			{
				if (mesh == null && gameObject != null)
				{
					MeshFilter filter = GetComponent<MeshFilter>();
					if (filter != null)
						return filter.sharedMesh;
				}
				return mesh;
			}
			set { mesh = value; }
		}

		internal override Bounds LocalBounds
		{
			get { return sharedMesh != null ? sharedMesh.bounds : new Bounds(Vector3.zero, Vector3.one); }
		}
	}

	public static class Physics
	{
		const int IgnoreRaycastLayer = 2;

		public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);
		static List<KeyValuePair<Collider, Collider>> touching = new List<KeyValuePair<Collider, Collider>>();

		// The part of the simulation the app needs, run each frame before Update: a Rigidbody falls by its
		// velocity under gravity, and a trigger collider whose world box starts to overlap another collider
		// (a Rigidbody on one of the two) sends OnTriggerEnter to both objects, once.
		internal static void Simulate(float dt)
		{
			Rigidbody[] bodies = Object.FindObjectsOfType<Rigidbody>();
			foreach (Rigidbody body in bodies)
			{
				body.velocity += gravity * dt;
				body.position += body.velocity * dt;
			}
			List<KeyValuePair<Collider, Collider>> now = new List<KeyValuePair<Collider, Collider>>();
			Collider[] all = bodies.Length > 0 ? Object.FindObjectsOfType<Collider>() : new Collider[0];
			foreach (Collider a in all)
			{
				foreach (Collider b in all)
				{
					if (!a.isTrigger || a == b || !a.enabled || !b.enabled || a.rigidbody == null && b.rigidbody == null || !Overlap(a.bounds, b.bounds))
						continue;
					if (Has(now, a, b))
						continue;
					now.Add(new KeyValuePair<Collider, Collider>(a, b));
					if (!Has(touching, a, b))
					{
						a.gameObject.SendMessage("OnTriggerEnter", b, SendMessageOptions.DontRequireReceiver);
						b.gameObject.SendMessage("OnTriggerEnter", a, SendMessageOptions.DontRequireReceiver);
					}
				}
			}
			touching = now;
		}

		static bool Has(List<KeyValuePair<Collider, Collider>> pairs, Collider a, Collider b)
		{
			foreach (KeyValuePair<Collider, Collider> p in pairs)
			{
				if (p.Key == a && p.Value == b || p.Key == b && p.Value == a)
					return true;
			}
			return false;
		}

		static bool Overlap(Bounds a, Bounds b)
		{
			return a.min.x <= b.max.x && b.min.x <= a.max.x && a.min.y <= b.max.y && b.min.y <= a.max.y && a.min.z <= b.max.z && b.min.z <= a.max.z;
		}

		public static bool Raycast(Ray ray)
		{
			return RaycastAll(ray, Mathf.Infinity).Length > 0;
		}

		// The nearest hit.
		public static bool Raycast(Ray ray, out RaycastHit hitInfo)
		{
			RaycastHit[] hits = RaycastAll(ray, Mathf.Infinity);
			hitInfo = new RaycastHit();
			foreach (RaycastHit h in hits)
			{
				if (hitInfo.collider == null || h.distance < hitInfo.distance)
					hitInfo = h;
			}
			return hits.Length > 0;
		}

		// Every enabled collider of an active object, except those on the Ignore Raycast layer.
		public static RaycastHit[] RaycastAll(Ray ray, float distance)
		{
			List<RaycastHit> hits = new List<RaycastHit>();
			foreach (Collider c in Object.FindObjectsOfType<Collider>())
			{
				RaycastHit hit;
				if (c.enabled && c.gameObject.layer != IgnoreRaycastLayer && c.Raycast(ray, out hit, distance))
					hits.Add(hit);
			}
			return hits.ToArray();
		}

		// Slab test of a ray against a box; t is the distance to the entry point (0 inside the box).
		internal static bool Intersect(Bounds b, Ray ray, out float t)
		{
			Vector3 min = b.min, max = b.max, o = ray.origin, d = ray.direction;
			float near = 0f, far = float.PositiveInfinity;
			t = 0f;
			for (int axis = 0; axis < 3; axis++)
			{
				float oa = axis == 0 ? o.x : axis == 1 ? o.y : o.z;
				float da = axis == 0 ? d.x : axis == 1 ? d.y : d.z;
				float lo = axis == 0 ? min.x : axis == 1 ? min.y : min.z;
				float hi = axis == 0 ? max.x : axis == 1 ? max.y : max.z;
				if (Math.Abs(da) < 1e-9f)
				{
					if (oa < lo || oa > hi)
						return false;
					continue;
				}
				float t1 = (lo - oa) / da, t2 = (hi - oa) / da;
				if (t1 > t2)
				{
					float s = t1;
					t1 = t2;
					t2 = s;
				}
				near = Math.Max(near, t1);
				far = Math.Min(far, t2);
				if (near > far)
					return false;
			}
			t = near;
			return true;
		}
	}
}
