// A stand-in for the Unity engine's physics: box and sphere colliders for sphere casts and trigger
// enters. It leaves out simulation: rigidbodies keep the velocities that forces give them and move
// only through MovePosition and MoveRotation.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum ForceMode
	{
		Force,
		Acceleration,
		Impulse,
		VelocityChange
	}

	public struct RaycastHit
	{
		public Collider collider { get; set; }
		public float distance { get; set; }
		public Vector3 point { get; set; }
	}

	public abstract class Collider : Component
	{
		public bool enabled = true;
		public bool isTrigger;

		public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();

		internal bool isLive => enabled && !m_destroyed && gameObject.activeInHierarchy;

		internal float scale
		{
			get
			{
				Vector3 s = transform.lossyScale;
				return Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)));
			}
		}

		/// <summary>
		/// Distance along the unit direction at which a sphere of that radius first touches this
		/// collider; 0 when it touches at the start.
		/// </summary>
		internal abstract bool SphereCast(Vector3 origin, float radius, Vector3 direction, out float distance);

		internal abstract Vector3 ClosestPoint(Vector3 point);
	}

	public sealed class BoxCollider : Collider
	{
		public Vector3 center;
		public Vector3 size = Vector3.one;

		Vector3 halfExtents => Vector3.Scale(size, transform.lossyScale) / 2f;

		internal override bool SphereCast(Vector3 origin, float radius, Vector3 direction, out float distance)
		{
			Quaternion inverse = Quaternion.Inverse(transform.rotation);
			Vector3 o = inverse * (origin - transform.TransformPoint(center));
			Vector3 d = inverse * direction;
			Vector3 half = halfExtents;
			float enter = float.NegativeInfinity;
			float exit = float.PositiveInfinity;
			distance = 0f;
			for (int axis = 0; axis < 3; axis++)
			{
				float extent = Mathf.Abs(half[axis]) + radius;
				if (Mathf.Abs(d[axis]) < 1e-8f)
				{
					if (Mathf.Abs(o[axis]) > extent)
					{
						return false;
					}
					continue;
				}
				float t1 = (-extent - o[axis]) / d[axis];
				float t2 = (extent - o[axis]) / d[axis];
				enter = Mathf.Max(enter, Mathf.Min(t1, t2));
				exit = Mathf.Min(exit, Mathf.Max(t1, t2));
			}
			if (enter > exit || exit < 0f)
			{
				return false;
			}
			distance = Mathf.Max(enter, 0f);
			return true;
		}

		internal override Vector3 ClosestPoint(Vector3 point)
		{
			Vector3 local = Quaternion.Inverse(transform.rotation) * (point - transform.TransformPoint(center));
			Vector3 half = halfExtents;
			Vector3 clamped = new Vector3(
				Mathf.Clamp(local.x, -Mathf.Abs(half.x), Mathf.Abs(half.x)),
				Mathf.Clamp(local.y, -Mathf.Abs(half.y), Mathf.Abs(half.y)),
				Mathf.Clamp(local.z, -Mathf.Abs(half.z), Mathf.Abs(half.z)));
			return transform.TransformPoint(center) + transform.rotation * clamped;
		}
	}

	public sealed class SphereCollider : Collider
	{
		public Vector3 center;
		public float radius = 0.5f;

		internal float worldRadius => radius * scale;
		internal Vector3 worldCenter => transform.TransformPoint(center);

		internal override bool SphereCast(Vector3 origin, float radius, Vector3 direction, out float distance)
		{
			float r = worldRadius + radius;
			Vector3 oc = origin - worldCenter;
			float b = Vector3.Dot(oc, direction);
			float c = oc.sqrMagnitude - r * r;
			distance = 0f;
			if (c <= 0f)
			{
				return true;
			}
			float discriminant = b * b - c;
			if (b > 0f || discriminant < 0f)
			{
				return false;
			}
			distance = -b - System.MathF.Sqrt(discriminant);
			return true;
		}

		internal override Vector3 ClosestPoint(Vector3 point)
		{
			Vector3 offset = point - worldCenter;
			return offset.magnitude <= worldRadius ? point : worldCenter + offset.normalized * worldRadius;
		}
	}

	public sealed class Rigidbody : Component
	{
		public Vector3 velocity;
		public Vector3 angularVelocity;
		public float drag;
		public float angularDrag = 0.05f;
		public bool useGravity = true;
		public bool isKinematic;

		public void MovePosition(Vector3 position)
		{
			transform.position = position;
		}

		public void MoveRotation(Quaternion rotation)
		{
			transform.rotation = rotation;
		}

		public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode)
		{
			// Position, mode and mass are ignored, and the force goes straight into velocity;
			// Unity scales it by mode and mass and adds torque from the offset.
			velocity += force;
		}

		/// <summary>
		/// Pushes away from the position, fading to nothing at the radius.
		/// </summary>
		public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius)
		{
			Vector3 away = transform.position - explosionPosition;
			float falloff = explosionRadius > 0f ? 1f - away.magnitude / explosionRadius : 1f;
			if (falloff > 0f)
			{
				velocity += away.normalized * explosionForce * falloff;
			}
		}

		public void AddTorque(Vector3 torque)
		{
			angularVelocity += torque;
		}
	}

	public static class Physics
	{
		internal static HashSet<(Collider, Collider)> s_contacts = new HashSet<(Collider, Collider)>();

		/// <summary>
		/// The nearest live collider on the layers of the mask that a sphere moving from origin
		/// along direction meets within maxDistance.
		/// </summary>
		public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
		{
			hitInfo = default;
			bool found = false;
			Vector3 unit = direction.normalized;
			foreach (Collider collider in Engine.s_colliders)
			{
				// A collider the sphere already overlaps at the start is hit at distance 0 here,
				// where Unity's SphereCast does not report it.
				if (collider.isLive && (layerMask & (1 << collider.gameObject.layer)) != 0
					&& collider.SphereCast(origin, radius, unit, out float distance)
					&& distance <= maxDistance && (!found || distance < hitInfo.distance))
				{
					hitInfo = new RaycastHit { collider = collider, distance = distance, point = origin + unit * distance };
					found = true;
				}
			}
			return found;
		}

		/// <summary>
		/// Sends OnTriggerEnter to a trigger's game object when a collider with an attached
		/// rigidbody starts to overlap it.
		/// </summary>
		internal static void CheckTriggers()
		{
			HashSet<(Collider, Collider)> contacts = new HashSet<(Collider, Collider)>();
			Collider[] colliders = Engine.s_colliders.ToArray();
			foreach (Collider trigger in colliders)
			{
				if (!trigger.isTrigger || !trigger.isLive)
				{
					continue;
				}
				foreach (Collider other in colliders)
				{
					if (other == trigger || !other.isLive || !trigger.isLive || other.attachedRigidbody == null || !Overlap(trigger, other))
					{
						continue;
					}
					contacts.Add((trigger, other));
					if (!s_contacts.Contains((trigger, other)))
					{
						foreach (Component component in trigger.gameObject.m_components.ToArray())
						{
							if (component is MonoBehaviour)
							{
								Engine.Send(component, "OnTriggerEnter", other);
							}
						}
					}
				}
			}
			s_contacts = contacts;
		}

		static bool Overlap(Collider a, Collider b)
		{
			if (b is SphereCollider sphere)
			{
				return (a.ClosestPoint(sphere.worldCenter) - sphere.worldCenter).magnitude <= sphere.worldRadius;
			}
			if (a is SphereCollider)
			{
				return Overlap(b, a);
			}
			Vector3 point = b.ClosestPoint(a.transform.position);
			return (a.ClosestPoint(point) - point).magnitude <= 1e-4f;
		}
	}
}
