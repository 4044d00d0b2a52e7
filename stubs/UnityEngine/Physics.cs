// Stand-in for Unity's engine API (UnityEngine), written from the game's calls: colliders, rigidbodies, raycasts and trigger messages.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum ForceMode { Force, Acceleration, Impulse, VelocityChange }

	public class PhysicMaterial
	{
		public float bounciness = 0f;
		public float dynamicFriction = 0.6f;
	}

	public struct Ray
	{
		Vector3 m_Origin;
		Vector3 m_Direction;

		public Ray(Vector3 origin, Vector3 direction)
		{
			m_Origin = origin;
			m_Direction = direction.normalized;
		}

		public Vector3 origin { get { return m_Origin; } set { m_Origin = value; } }
		public Vector3 direction { get { return m_Direction; } set { m_Direction = value.normalized; } }
	}

	public struct RaycastHit
	{
		public Vector3 point;
		public Vector3 normal;
		public float distance;
		public Collider collider;

		public Transform transform { get { return collider != null ? collider.transform : null; } }
	}

	public struct LayerMask
	{
		static Dictionary<string, int> s_Layers = new Dictionary<string, int>
		{
			{ "Default", 0 }, { "TransparentFX", 1 }, { "Ignore Raycast", 2 }, { "Water", 4 }
		};

		public int value;

		public static implicit operator int(LayerMask mask) { return mask.value; }
		public static implicit operator LayerMask(int value) { LayerMask mask; mask.value = value; return mask; }

		// Host side: gives a layer its name, as the project's tag manager would.
		public static void SetLayerName(int layer, string name)
		{
			foreach (KeyValuePair<string, int> pair in new List<KeyValuePair<string, int>>(s_Layers))
			{
				if (pair.Value == layer) s_Layers.Remove(pair.Key);
			}
			s_Layers[name] = layer;
		}

		public static int NameToLayer(string layerName)
		{
			int layer;
			return s_Layers.TryGetValue(layerName, out layer) ? layer : -1;
		}
	}

	public class Collision
	{
		// Nested so that it does not clash with Box2DX's ContactPoint in files using both namespaces.
		public struct ContactPoint
		{
			public Vector3 point;
			public Vector3 normal;
		}

		public Collider collider;
		public ContactPoint[] contacts = new ContactPoint[0];
		public Vector3 relativeVelocity;

		public GameObject gameObject { get { return collider != null ? collider.gameObject : null; } }
	}

	public class Collider : Component
	{
		public bool enabled = true;
		public bool isTrigger;
		public PhysicMaterial material = new PhysicMaterial();

		public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }

		public Rigidbody attachedRigidbody
		{
			get
			{
				for (Transform t = transform; t != null; t = t.parent)
				{
					Rigidbody body = t.GetComponent<Rigidbody>();
					if (body != null) return body;
				}
				return null;
			}
		}

		public bool Raycast(Ray ray, out RaycastHit hitInfo, float distance)
		{
			hitInfo = new RaycastHit();
			float t;
			Vector3 normal;
			if (!IntersectRay(ray, out t, out normal) || t > distance) return false;
			hitInfo.point = ray.origin + ray.direction * t;
			hitInfo.normal = normal;
			hitInfo.distance = t;
			hitInfo.collider = this;
			return true;
		}

		// Entry distance of the ray into the world bounds (a ray starting inside hits nothing).
		internal virtual bool IntersectRay(Ray ray, out float distance, out Vector3 normal)
		{
			Bounds b = bounds;
			Vector3 min = b.min, max = b.max;
			float enter = float.NegativeInfinity, leave = float.PositiveInfinity;
			int enterAxis = -1;
			distance = 0f;
			normal = Vector3.zero;
			for (int axis = 0; axis < 3; ++axis)
			{
				float o = Axis(ray.origin, axis), d = Axis(ray.direction, axis);
				float low = Axis(min, axis), high = Axis(max, axis);
				if (Mathf.Abs(d) < 1e-8f)
				{
					if (o < low || o > high) return false;
					continue;
				}
				float t1 = (low - o) / d, t2 = (high - o) / d;
				if (t1 > t2) { float s = t1; t1 = t2; t2 = s; }
				if (t1 > enter) { enter = t1; enterAxis = axis; }
				if (t2 < leave) leave = t2;
				if (enter > leave) return false;
			}
			if (enterAxis < 0 || enter < 0f) return false;
			distance = enter;
			float sign = Axis(ray.direction, enterAxis) > 0f ? -1f : 1f;
			normal = new Vector3(enterAxis == 0 ? sign : 0f, enterAxis == 1 ? sign : 0f, enterAxis == 2 ? sign : 0f);
			return true;
		}

		static float Axis(Vector3 v, int axis) { return axis == 0 ? v.x : axis == 1 ? v.y : v.z; }

		internal virtual bool IntersectSphere(Vector3 position, float radius)
		{
			Bounds b = bounds;
			Vector3 min = b.min, max = b.max;
			// Boxes and capsules are tested here through their world axis-aligned bounds. A
			// rotated box, or the rounded ends of a capsule, therefore reaches further than in
			// Unity, which tests the real shape.
			Vector3 closest = new Vector3(Mathf.Clamp(position.x, min.x, max.x), Mathf.Clamp(position.y, min.y, max.y), Mathf.Clamp(position.z, min.z, max.z));
			return (closest - position).sqrMagnitude <= radius * radius;
		}

		internal bool Overlaps(Collider other)
		{
			SphereCollider sphere = other as SphereCollider;
			if (sphere != null) return IntersectSphere(sphere.worldCenter, sphere.worldRadius);
			sphere = this as SphereCollider;
			if (sphere != null) return other.IntersectSphere(sphere.worldCenter, sphere.worldRadius);
			return bounds.Intersects(other.bounds);
		}

		// World AABB of a local box placed by the transform (position, rotation, scale and parents).
		protected Bounds LocalBoxToWorld(Vector3 center, Vector3 extents)
		{
			Bounds result = new Bounds(transform.TransformPoint(center), Vector3.zero);
			for (int corner = 0; corner < 8; ++corner)
			{
				Vector3 local = new Vector3(
					center.x + ((corner & 1) != 0 ? extents.x : -extents.x),
					center.y + ((corner & 2) != 0 ? extents.y : -extents.y),
					center.z + ((corner & 4) != 0 ? extents.z : -extents.z));
				result.Encapsulate(transform.TransformPoint(local));
			}
			return result;
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 center = Vector3.zero;
		public Vector3 size = Vector3.one;

		public override Bounds bounds { get { return LocalBoxToWorld(center, size * 0.5f); } }
	}

	public class SphereCollider : Collider
	{
		public Vector3 center = Vector3.zero;
		public float radius = 0.5f;

		internal Vector3 worldCenter { get { return transform.TransformPoint(center); } }

		internal float worldRadius
		{
			get
			{
				Vector3 scale = transform.lossyScale;
				return radius * Mathf.Max(Mathf.Abs(scale.x), Mathf.Max(Mathf.Abs(scale.y), Mathf.Abs(scale.z)));
			}
		}

		public override Bounds bounds { get { return new Bounds(worldCenter, Vector3.one * (2f * worldRadius)); } }

		internal override bool IntersectRay(Ray ray, out float distance, out Vector3 normal)
		{
			distance = 0f;
			normal = Vector3.zero;
			Vector3 c = worldCenter;
			float r = worldRadius;
			Vector3 toOrigin = ray.origin - c;
			float b = Vector3.Dot(toOrigin, ray.direction);
			float q = toOrigin.sqrMagnitude - r * r;
			if (q < 0f) return false;
			float disc = b * b - q;
			if (disc < 0f) return false;
			float t = -b - Mathf.Sqrt(disc);
			if (t < 0f) return false;
			distance = t;
			normal = (ray.origin + ray.direction * t - c).normalized;
			return true;
		}

		internal override bool IntersectSphere(Vector3 position, float sphereRadius)
		{
			float r = worldRadius + sphereRadius;
			return (worldCenter - position).sqrMagnitude <= r * r;
		}
	}

	public class CapsuleCollider : Collider
	{
		public Vector3 center = Vector3.zero;
		public float radius = 0.5f;
		public float height = 2f;
		public int direction = 1;

		/// <summary>
		/// The capsule is treated as the box around it, with the long axis picked by direction (0
		/// is x, 1 is y, 2 is z). All ray and overlap tests here then use that box. For example,
		/// the default radius 0.5 and height 2 give world extents of 0.5, 1 and 0.5 before the
		/// transform is applied.
		/// </summary>
		public override Bounds bounds
		{
			get
			{
				float half = Mathf.Max(height * 0.5f, radius);
				Vector3 extents = new Vector3(direction == 0 ? half : radius, direction == 1 ? half : radius, direction == 2 ? half : radius);
				return LocalBoxToWorld(center, extents);
			}
		}
	}

	public class Rigidbody : Component
	{
		public float mass = 1f;
		public bool isKinematic;
		public Vector3 velocity;
		public Vector3 angularVelocity;

		public Vector3 position { get { return transform.position; } set { transform.position = value; } }

		public void MovePosition(Vector3 position) { transform.position = position; }
		public void MoveRotation(Quaternion rotation) { transform.rotation = rotation; }

		// No engine integration here (the game moves bodies with Box2DX): forces only change velocity.
		public void AddForce(Vector3 force, ForceMode mode)
		{
			if (isKinematic) return;
			switch (mode)
			{
				case ForceMode.Force: velocity += force * (Time.fixedDeltaTime / mass); break;
				case ForceMode.Acceleration: velocity += force * Time.fixedDeltaTime; break;
				case ForceMode.Impulse: velocity += force / mass; break;
				case ForceMode.VelocityChange: velocity += force; break;
			}
		}

		/// <summary>
		/// The position is ignored, so angularVelocity never changes here. In Unity, a force
		/// applied away from the centre of mass also adds torque.
		/// </summary>
		public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode)
		{
			AddForce(force, mode);
		}
	}

	public static class Physics
	{
		public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);

		static Physics() { Engine.Resetting += () => s_Touching.Clear(); }

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance, int layerMask)
		{
			hitInfo = new RaycastHit();
			bool found = false;
			foreach (RaycastHit hit in RaycastAll(ray, distance, layerMask))
			{
				if (!found || hit.distance < hitInfo.distance)
				{
					hitInfo = hit;
					found = true;
				}
			}
			return found;
		}

		public static RaycastHit[] RaycastAll(Ray ray, float distance, int layerMask)
		{
			List<RaycastHit> hits = new List<RaycastHit>();
			foreach (Collider collider in ActiveColliders(layerMask))
			{
				RaycastHit hit;
				if (collider.Raycast(ray, out hit, distance)) hits.Add(hit);
			}
			return hits.ToArray();
		}

		public static bool CheckSphere(Vector3 position, float radius, int layerMask)
		{
			return OverlapSphere(position, radius, layerMask).Length > 0;
		}

		public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask)
		{
			List<Collider> found = new List<Collider>();
			foreach (Collider collider in ActiveColliders(layerMask))
			{
				if (collider.IntersectSphere(position, radius)) found.Add(collider);
			}
			return found.ToArray();
		}

		static List<Collider> ActiveColliders(int layerMask)
		{
			List<Collider> result = new List<Collider>();
			foreach (Object found in Object.FindObjectsOfType(typeof(Collider)))
			{
				Collider collider = found as Collider;
				if (collider == null || !collider.enabled || !collider.gameObject.active) continue;
				if ((layerMask & (1 << collider.gameObject.layer)) == 0) continue;
				result.Add(collider);
			}
			return result;
		}

		// Trigger pairs touching after the last fixed step, in the order they began.
		static List<KeyValuePair<Collider, Collider>> s_Touching = new List<KeyValuePair<Collider, Collider>>();

		static bool Touching(Collider a, Collider b)
		{
			// A pair with no trigger on either side ends here and gets no message from this step.
			// Unity sends such pairs OnCollisionEnter, OnCollisionStay and OnCollisionExit.
			if (!a.isTrigger && !b.isTrigger) return false;
			Rigidbody bodyA = a.attachedRigidbody, bodyB = b.attachedRigidbody;
			if (bodyA == null && bodyB == null) return false;
			if ((object)bodyA == (object)bodyB) return false;
			return a.Overlaps(b);
		}

		static void Send(Collider to, string message, Collider other)
		{
			if (to != null && other != null) to.gameObject.SendMessage(message, other, SendMessageOptions.DontRequireReceiver);
		}

		// Called by the engine after each fixed step: OnTriggerEnter / OnTriggerStay / OnTriggerExit to both objects.
		internal static void AfterFixedStep()
		{
			// Every pair of layers is tested here. Unity skips pairs whose layers are set to
			// ignore each other in its collision matrix.
			List<Collider> colliders = ActiveColliders(~0);
			List<KeyValuePair<Collider, Collider>> now = new List<KeyValuePair<Collider, Collider>>();
			for (int i = 0; i < colliders.Count; ++i)
			{
				for (int j = i + 1; j < colliders.Count; ++j)
				{
					if (Touching(colliders[i], colliders[j])) now.Add(new KeyValuePair<Collider, Collider>(colliders[i], colliders[j]));
				}
			}

			List<KeyValuePair<Collider, Collider>> previous = s_Touching;
			List<KeyValuePair<Collider, Collider>> touching = new List<KeyValuePair<Collider, Collider>>();
			foreach (KeyValuePair<Collider, Collider> pair in previous)
			{
				if (IndexOf(now, pair) >= 0) touching.Add(pair);
			}
			foreach (KeyValuePair<Collider, Collider> pair in now)
			{
				if (IndexOf(previous, pair) < 0) touching.Add(pair);
			}
			s_Touching = touching;

			foreach (KeyValuePair<Collider, Collider> pair in previous)
			{
				if (IndexOf(now, pair) >= 0) continue;
				// A destroyed collider ends its pairs without a message.
				if (pair.Key == null || pair.Value == null) continue;
				Send(pair.Key, "OnTriggerExit", pair.Value);
				Send(pair.Value, "OnTriggerExit", pair.Key);
			}
			foreach (KeyValuePair<Collider, Collider> pair in touching)
			{
				string message = IndexOf(previous, pair) >= 0 ? "OnTriggerStay" : "OnTriggerEnter";
				Send(pair.Key, message, pair.Value);
				Send(pair.Value, message, pair.Key);
			}
		}

		static int IndexOf(List<KeyValuePair<Collider, Collider>> pairs, KeyValuePair<Collider, Collider> pair)
		{
			for (int i = 0; i < pairs.Count; ++i)
			{
				object a = pairs[i].Key, b = pairs[i].Value;
				if ((a == (object)pair.Key && b == (object)pair.Value) || (a == (object)pair.Value && b == (object)pair.Key)) return i;
			}
			return -1;
		}
	}
}
