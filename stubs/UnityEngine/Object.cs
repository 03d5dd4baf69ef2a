// A stand-in for the Unity engine: objects, game objects, components, transforms and assets, with
// Unity's null for destroyed objects and Instantiate cloning a hierarchy. It leaves out scenes on
// disk, asset loading, the editor and everything the game does not call.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Object
	{
		[NonSerialized]
		internal bool m_destroyed;

		string m_name = "";

		public virtual string name { get => m_name; set => m_name = value; }

		/// <summary>
		/// A destroyed object equals null, as in Unity.
		/// </summary>
		public static bool operator ==(Object a, Object b)
		{
			bool aNull = a is null || a.m_destroyed;
			bool bNull = b is null || b.m_destroyed;
			if (aNull || bNull)
			{
				return aNull && bNull;
			}
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b)
		{
			return !(a == b);
		}

		public static implicit operator bool(Object o)
		{
			return o != null;
		}

		public override bool Equals(object other)
		{
			// Equals compares references only, so a destroyed object does not Equals null here,
			// though Unity's Equals treats it as null just as == does.
			return base.Equals(other);
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		public override string ToString()
		{
			// Unity's ToString adds the type in parentheses after the name; this gives the name
			// alone.
			return name;
		}

		public static T Instantiate<T>(T original) where T : Object
		{
			return Engine.Clone(original, null, true, null, null);
		}

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
		{
			return Engine.Clone(original, null, true, position, rotation);
		}

		public static T Instantiate<T>(T original, Transform parent) where T : Object
		{
			return Engine.Clone(original, parent, false, null, null);
		}

		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
		{
			return Engine.Clone(original, parent, worldPositionStays, null, null);
		}

		/// <summary>
		/// Destroys the object at the end of the frame, or once t seconds of game time have passed.
		/// </summary>
		public static void Destroy(Object obj, float t = 0f)
		{
			Engine.Destroy(obj, t);
		}

		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets = false)
		{
			Engine.DestroyNow(obj);
		}

		/// <summary>
		/// Every active component of that type, in the order they were made.
		/// </summary>
		public static T[] FindObjectsOfType<T>() where T : Component
		{
			return Engine.FindObjectsOfType<T>();
		}
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> m_components = new List<Component>();
		internal bool m_activeSelf = true;

		/// <summary>
		/// Any tag is accepted, whereas Unity throws for a tag that is not defined in the project.
		/// </summary>
		public string tag { get; set; } = "Untagged";
		public int layer { get; set; }
		public Transform transform { get; }
		public GameObject gameObject => this;

		public GameObject() : this("New Game Object")
		{
		}

		/// <summary>
		/// A RectTransform among the types takes the place of the Transform, as for UI objects.
		/// </summary>
		public GameObject(string name, params Type[] components)
		{
			this.name = name;
			transform = Array.IndexOf(components, typeof(RectTransform)) >= 0 ? new RectTransform() : new Transform();
			Engine.Attach(this, transform);
			Engine.Register(this);
			foreach (Type type in components)
			{
				if (!typeof(Transform).IsAssignableFrom(type))
				{
					AddComponent(type);
				}
			}
		}

		public bool activeSelf => m_activeSelf;

		public bool activeInHierarchy => m_activeSelf && (transform.m_parent is null || transform.m_parent.gameObject.activeInHierarchy);

		/// <summary>
		/// Sends OnEnable or OnDisable to the behaviours whose state changes, and Awake to those
		/// that become active for the first time. Deactivating stops their coroutines.
		/// </summary>
		public void SetActive(bool value)
		{
			if (m_activeSelf != value)
			{
				m_activeSelf = value;
				Engine.Refresh(this);
			}
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type type)
		{
			// RequireComponent is not applied: the components a type requires are not added with
			// it, as Unity adds them.
			Component component = (Component)Activator.CreateInstance(type);
			Engine.Attach(this, component);
			if (component is Behaviour behaviour)
			{
				Engine.Refresh(behaviour);
			}
			return component;
		}

		public T GetComponent<T>()
		{
			foreach (Component component in m_components)
			{
				if (component is T found && !component.m_destroyed)
				{
					return found;
				}
			}
			return default;
		}

		public T GetComponentInParent<T>()
		{
			// Inactive objects are searched too, whereas Unity's GetComponentInParent without
			// includeInactive returns only components on active objects.
			for (Transform t = transform; t is not null; t = t.m_parent)
			{
				T found = t.gameObject.GetComponent<T>();
				if (found != null)
				{
					return found;
				}
			}
			return default;
		}

		public T GetComponentInChildren<T>(bool includeInactive = false)
		{
			T[] found = GetComponentsInChildren<T>(includeInactive);
			return found.Length > 0 ? found[0] : default;
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive = false)
		{
			List<T> found = new List<T>();
			Collect(this, found, includeInactive);
			return found.ToArray();
		}

		static void Collect<T>(GameObject go, List<T> found, bool includeInactive)
		{
			if (!includeInactive && !go.activeInHierarchy)
			{
				return;
			}
			foreach (Component component in go.m_components)
			{
				if (component is T match && !component.m_destroyed)
				{
					found.Add(match);
				}
			}
			foreach (Transform child in go.transform.m_children)
			{
				Collect(child.gameObject, found, includeInactive);
			}
		}
	}

	public class Component : Object
	{
		[NonSerialized]
		internal GameObject m_gameObject;

		public GameObject gameObject => m_gameObject;
		public Transform transform => m_gameObject.transform;
		public string tag { get => m_gameObject.tag; set => m_gameObject.tag = value; }

		public override string name { get => m_gameObject.name; set => m_gameObject.name = value; }

		public T GetComponent<T>()
		{
			return m_gameObject.GetComponent<T>();
		}

		public T GetComponentInParent<T>()
		{
			return m_gameObject.GetComponentInParent<T>();
		}

		public T GetComponentInChildren<T>(bool includeInactive = false)
		{
			return m_gameObject.GetComponentInChildren<T>(includeInactive);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive = false)
		{
			return m_gameObject.GetComponentsInChildren<T>(includeInactive);
		}
	}

	public class Behaviour : Component
	{
		[NonSerialized]
		internal bool m_enabled = true;
		[NonSerialized]
		internal bool m_awoken;
		[NonSerialized]
		internal bool m_started;
		[NonSerialized]
		internal bool m_onEnableSent;

		public bool enabled
		{
			get => m_enabled;
			set
			{
				m_enabled = value;
				Engine.Refresh(this);
			}
		}

		public bool isActiveAndEnabled => m_onEnableSent;
	}

	public class MonoBehaviour : Behaviour
	{
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			return Engine.StartCoroutine(this, routine);
		}
	}

	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject
		{
			// Neither Awake nor OnEnable is sent, though Unity's CreateInstance sends both.
			T asset = Activator.CreateInstance<T>();
			asset.name = typeof(T).Name;
			Engine.Register(asset);
			return asset;
		}
	}

	public class Transform : Component, IEnumerable
	{
		[NonSerialized]
		internal Transform m_parent;
		[NonSerialized]
		internal readonly List<Transform> m_children = new List<Transform>();

		public Vector3 localPosition { get; set; }
		public Quaternion localRotation { get; set; } = Quaternion.identity;
		public Vector3 localScale { get; set; } = Vector3.one;

		public Transform parent
		{
			get => m_parent;
			set => SetParent(value, true);
		}

		public void SetParent(Transform parent, bool worldPositionStays = true)
		{
			Vector3 worldPosition = position;
			Quaternion worldRotation = rotation;
			m_parent?.m_children.Remove(this);
			m_parent = parent;
			parent?.m_children.Add(this);
			// Only position and rotation are kept; Unity also changes localScale so the world
			// scale stays the same.
			if (worldPositionStays)
			{
				position = worldPosition;
				rotation = worldRotation;
			}
			Engine.Refresh(gameObject);
		}

		public Vector3 position
		{
			get => m_parent is null ? localPosition : m_parent.TransformPoint(localPosition);
			set => localPosition = m_parent is null ? value : m_parent.InverseTransformPoint(value);
		}

		public Quaternion rotation
		{
			get => m_parent is null ? localRotation : m_parent.rotation * localRotation;
			set => localRotation = m_parent is null ? value : Quaternion.Inverse(m_parent.rotation) * value;
		}

		public Vector3 lossyScale => m_parent is null ? localScale : Vector3.Scale(m_parent.lossyScale, localScale);

		public Vector3 forward => rotation * Vector3.forward;
		public Vector3 up => rotation * Vector3.up;
		public Vector3 right => rotation * Vector3.right;

		public Vector3 TransformPoint(Vector3 point)
		{
			Vector3 local = localPosition + localRotation * Vector3.Scale(localScale, point);
			return m_parent is null ? local : m_parent.TransformPoint(local);
		}

		public Vector3 InverseTransformPoint(Vector3 point)
		{
			if (m_parent is not null)
			{
				point = m_parent.InverseTransformPoint(point);
			}
			Vector3 v = Quaternion.Inverse(localRotation) * (point - localPosition);
			return new Vector3(v.x / localScale.x, v.y / localScale.y, v.z / localScale.z);
		}

		/// <summary>
		/// Turns by Euler angles in local space.
		/// </summary>
		public void Rotate(float xAngle, float yAngle, float zAngle)
		{
			localRotation = localRotation * Quaternion.Euler(xAngle, yAngle, zAngle);
		}

		public void RotateAround(Vector3 point, Vector3 axis, float angle)
		{
			Quaternion turn = Quaternion.AngleAxis(angle, axis);
			position = point + turn * (position - point);
			rotation = turn * rotation;
		}

		/// <summary>
		/// Enumerates the children, as Unity's foreach over a transform does.
		/// </summary>
		public IEnumerator GetEnumerator()
		{
			return m_children.ToArray().GetEnumerator();
		}
	}

	public sealed class RectTransform : Transform
	{
		public Vector2 anchoredPosition { get; set; }
		public Vector2 sizeDelta { get; set; }

		/// <summary>
		/// sizeDelta is taken as the whole size around a centred pivot; in Unity the size also
		/// includes the anchor spread and the corner follows the pivot.
		/// </summary>
		public Rect rect => new Rect(-sizeDelta.x / 2f, -sizeDelta.y / 2f, sizeDelta.x, sizeDelta.y);
	}

	#region Attributes

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute
	{
	}

	public sealed class CreateAssetMenuAttribute : Attribute
	{
		public string fileName { get; set; }
		public string menuName { get; set; }
		public int order { get; set; }
	}

	public sealed class MinAttribute : Attribute
	{
		public MinAttribute(float min)
		{
		}
	}

	public sealed class RangeAttribute : Attribute
	{
		public RangeAttribute(float min, float max)
		{
		}
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		public RequireComponent(Type type)
		{
		}

		public RequireComponent(Type type, Type type2)
		{
		}
	}

	public sealed class DisallowMultipleComponent : Attribute
	{
	}

	public sealed class ExecuteInEditMode : Attribute
	{
	}

	public sealed class DefaultExecutionOrder : Attribute
	{
		public DefaultExecutionOrder(int order)
		{
		}
	}

	#endregion
}
