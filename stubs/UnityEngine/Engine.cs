// A stand-in for the Unity engine's player loop, which exists only here: it runs frames (fixed
// steps with the trigger check, Start, Update, coroutines, delayed destroys), sends the messages by
// reflection, clones hierarchies for Instantiate and clears a scene. Scripts run in the order they
// were made (DefaultExecutionOrder is ignored). No rendering, sound or animation happens in it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour m_owner;
		internal IEnumerator m_routine;
		internal object m_wait;
		internal float m_resumeTime;
		internal int m_startFrame;
		internal bool m_done;
	}

	public class YieldInstruction
	{
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float m_seconds;

		public WaitForSeconds(float seconds)
		{
			m_seconds = seconds;
		}
	}

	public sealed class WaitForFixedUpdate : YieldInstruction
	{
	}

	/// <summary>
	/// The host's handle on the engine: runs frames and clears the scene.
	/// </summary>
	public static class Engine
	{
		static readonly List<GameObject> s_gameObjects = new List<GameObject>();
		static readonly List<ScriptableObject> s_assets = new List<ScriptableObject>();
		static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
		static readonly List<MonoBehaviour> s_pendingStart = new List<MonoBehaviour>();
		static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
		static readonly List<(Object obj, float time)> s_delayedDestroys = new List<(Object, float)>();
		static readonly Dictionary<(Type, string), MethodInfo> s_methods = new Dictionary<(Type, string), MethodInfo>();
		internal static readonly List<Collider> s_colliders = new List<Collider>();
		static double s_fixedTime;

		#region Frames

		/// <summary>
		/// Runs one frame of 1 / targetFrameRate seconds (60 when unset), scaled by Time.timeScale.
		/// </summary>
		public static void Frame()
		{
			float unscaled = 1f / (Application.targetFrameRate > 0 ? Application.targetFrameRate : 60);
			float scaled = unscaled * Time.timeScale;
			Time.frameCount += 1;
			Time.unscaledDeltaTime = unscaled;
			Time.time += scaled;
			Time.timeSinceLevelLoad += scaled;

			RunStarts();
			s_fixedTime += scaled;
			while (Time.fixedDeltaTime > 0f && s_fixedTime >= Time.fixedDeltaTime - 1e-6)
			{
				s_fixedTime -= Time.fixedDeltaTime;
				Time.deltaTime = Time.fixedDeltaTime;
				Broadcast("FixedUpdate");
				Physics.CheckTriggers();
				ResumeCoroutines(true);
			}
			Time.deltaTime = scaled;

			RunStarts();
			// No LateUpdate is sent after Update, unlike Unity, which calls it every frame on
			// started, enabled behaviours.
			Broadcast("Update");
			ResumeCoroutines(false);

			Object[] due = s_delayedDestroys.Where(delayed => delayed.time <= Time.time).Select(delayed => delayed.obj).ToArray();
			s_delayedDestroys.RemoveAll(delayed => delayed.time <= Time.time);
			foreach (Object obj in due)
			{
				DestroyNow(obj);
			}
		}

		public static void Frames(int count)
		{
			for (int i = 0; i < count; i++)
			{
				Frame();
			}
		}

		/// <summary>
		/// Destroys every object, sending OnDisable and OnDestroy, and resets time, input and the
		/// remote settings, as a fresh start of the player would.
		/// </summary>
		public static void Clear()
		{
			foreach (GameObject go in s_gameObjects.ToArray())
			{
				if (go.transform.m_parent is null)
				{
					DestroyNow(go);
				}
			}
			foreach (ScriptableObject asset in s_assets.ToArray())
			{
				DestroyNow(asset);
			}
			s_gameObjects.Clear();
			s_assets.Clear();
			s_behaviours.Clear();
			s_pendingStart.Clear();
			s_coroutines.Clear();
			s_delayedDestroys.Clear();
			s_colliders.Clear();
			Physics.s_contacts.Clear();
			s_fixedTime = 0;
			Time.Reset();
			Input.s_axes.Clear();
			RemoteSettings.s_values = null;
			Application.isPlaying = true;
			Application.targetFrameRate = -1;
		}

		static void RunStarts()
		{
			while (s_pendingStart.Count > 0)
			{
				MonoBehaviour[] pending = s_pendingStart.ToArray();
				s_pendingStart.Clear();
				foreach (MonoBehaviour behaviour in pending)
				{
					if (!behaviour.m_started && behaviour.isActiveAndEnabled)
					{
						behaviour.m_started = true;
						Send(behaviour, "Start");
					}
				}
			}
		}

		static void Broadcast(string message)
		{
			foreach (MonoBehaviour behaviour in s_behaviours.ToArray())
			{
				if (behaviour.m_started && behaviour.isActiveAndEnabled)
				{
					Send(behaviour, message);
				}
			}
		}

		#endregion

		#region Messages

		/// <summary>
		/// Calls the named method, public or not, declared on the target's class or a base class.
		/// </summary>
		internal static void Send(object target, string message, params object[] args)
		{
			Type type = target.GetType();
			if (!s_methods.TryGetValue((type, message), out MethodInfo method))
			{
				for (Type t = type; method == null && t != null; t = t.BaseType)
				{
					method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
						.FirstOrDefault(m => m.Name == message && m.GetParameters().Length == args.Length);
				}
				s_methods[(type, message)] = method;
			}
			// An exception thrown by a message leaves Frame at once and skips the remaining
			// scripts, where Unity logs it and goes on; an IEnumerator returned by Start is
			// dropped here, while Unity runs it as a coroutine.
			method?.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null);
		}

		internal static void Register(Object obj)
		{
			if (obj is GameObject go)
			{
				s_gameObjects.Add(go);
			}
			else if (obj is ScriptableObject asset)
			{
				s_assets.Add(asset);
			}
		}

		internal static void Attach(GameObject go, Component component)
		{
			component.m_gameObject = go;
			go.m_components.Add(component);
			if (component is MonoBehaviour behaviour)
			{
				s_behaviours.Add(behaviour);
			}
			else if (component is Collider collider)
			{
				s_colliders.Add(collider);
			}
		}

		internal static T[] FindObjectsOfType<T>() where T : Component
		{
			// Only the first matching component of each object is taken, whereas Unity's
			// FindObjectsOfType returns every one, including several on one object.
			return s_gameObjects.Where(go => go.activeInHierarchy).Select(go => go.GetComponent<T>()).Where(c => c != null).ToArray();
		}

		internal static void Refresh(GameObject go)
		{
			bool active = go.activeInHierarchy;
			foreach (Component component in go.m_components.ToArray())
			{
				if (component is Behaviour behaviour)
				{
					Refresh(behaviour, active);
				}
			}
			foreach (Transform child in go.transform.m_children.ToArray())
			{
				Refresh(child.gameObject);
			}
		}

		internal static void Refresh(Behaviour behaviour)
		{
			Refresh(behaviour, behaviour.gameObject.activeInHierarchy);
		}

		static void Refresh(Behaviour behaviour, bool active)
		{
			if (behaviour.m_destroyed)
			{
				return;
			}
			if (active && !behaviour.m_awoken)
			{
				behaviour.m_awoken = true;
				Send(behaviour, "Awake");
				active = behaviour.gameObject.activeInHierarchy;
			}
			bool on = active && behaviour.m_enabled;
			if (!active && behaviour is MonoBehaviour stopped)
			{
				StopCoroutines(stopped);
			}
			if (on && !behaviour.m_onEnableSent)
			{
				behaviour.m_onEnableSent = true;
				Send(behaviour, "OnEnable");
				if (!behaviour.m_started && behaviour is MonoBehaviour starting)
				{
					s_pendingStart.Add(starting);
				}
			}
			else if (!on && behaviour.m_onEnableSent)
			{
				behaviour.m_onEnableSent = false;
				Send(behaviour, "OnDisable");
			}
		}

		#endregion

		#region Coroutines

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			// The owner's activity is not checked, so a coroutine starts on an inactive object,
			// where Unity refuses and logs an error.
			Coroutine coroutine = new Coroutine { m_owner = owner, m_routine = routine, m_startFrame = Time.frameCount };
			s_coroutines.Add(coroutine);
			Step(coroutine);
			return coroutine;
		}

		internal static void StopCoroutines(MonoBehaviour owner)
		{
			foreach (Coroutine coroutine in s_coroutines)
			{
				if (coroutine.m_owner == owner)
				{
					coroutine.m_done = true;
				}
			}
		}

		static void Step(Coroutine coroutine)
		{
			if (coroutine.m_done || !coroutine.m_routine.MoveNext())
			{
				coroutine.m_done = true;
				return;
			}
			coroutine.m_wait = coroutine.m_routine.Current;
			if (coroutine.m_wait is WaitForSeconds wait)
			{
				coroutine.m_resumeTime = Time.time + wait.m_seconds;
			}
		}

		/// <summary>
		/// After a fixed step, resumes what waits for it; after Update, what waits a frame (not in
		/// the frame it started) or until its time has come.
		/// </summary>
		static void ResumeCoroutines(bool fixedStep)
		{
			s_coroutines.RemoveAll(c => c.m_done || c.m_owner.m_destroyed);
			foreach (Coroutine coroutine in s_coroutines.ToArray())
			{
				object wait = coroutine.m_wait;
				// Only null, WaitForSeconds and WaitForFixedUpdate ever resume; any other yielded
				// value, such as a nested Coroutine, an IEnumerator, WaitForEndOfFrame or an int,
				// waits forever here, while Unity resumes each of them.
				bool resume = fixedStep
					? wait is WaitForFixedUpdate
					: (wait == null && coroutine.m_startFrame != Time.frameCount) || (wait is WaitForSeconds && coroutine.m_resumeTime <= Time.time);
				if (resume)
				{
					Step(coroutine);
				}
			}
		}

		#endregion

		#region Instantiate and Destroy

		internal static T Clone<T>(T original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation) where T : Object
		{
			GameObject source = original as GameObject ?? (original as Component)?.gameObject;
			if (source is null)
			{
				throw new ArgumentException("Instantiate takes a GameObject or a Component");
			}
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			GameObject clone = CloneTree(source, map, null);
			foreach (KeyValuePair<Object, Object> pair in map)
			{
				if (pair.Key is Component component)
				{
					CopyFields(component, (Component)pair.Value, map);
				}
			}
			clone.name = source.name + "(Clone)";
			clone.transform.SetParent(parent, false);
			if (position.HasValue)
			{
				clone.transform.position = position.Value;
				clone.transform.rotation = rotation.Value;
			}
			else if (worldPositionStays)
			{
				clone.transform.position = source.transform.position;
				clone.transform.rotation = source.transform.rotation;
			}
			clone.SetActive(source.activeSelf);
			return original is GameObject ? (T)(Object)clone : (T)map[original];
		}

		/// <summary>
		/// Builds the copy inactive, so nothing wakes before its fields are copied.
		/// </summary>
		static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map, Transform parent)
		{
			GameObject go = new GameObject(source.name, source.transform is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes);
			go.m_activeSelf = parent is not null && source.activeSelf;
			go.tag = source.tag;
			go.layer = source.layer;
			go.transform.SetParent(parent, false);
			go.transform.localPosition = source.transform.localPosition;
			go.transform.localRotation = source.transform.localRotation;
			go.transform.localScale = source.transform.localScale;
			map[source] = go;
			map[source.transform] = go.transform;
			foreach (Component component in source.m_components)
			{
				if (component is not Transform && !component.m_destroyed)
				{
					Component copy = (Component)Activator.CreateInstance(component.GetType());
					Attach(go, copy);
					map[component] = copy;
				}
			}
			foreach (Transform child in source.transform.m_children)
			{
				CloneTree(child.gameObject, map, go.transform);
			}
			return go;
		}

		/// <summary>
		/// The game's classes copy their public and [SerializeField] fields; the engine's own keep
		/// their values, references and arrays. References into the copied hierarchy point at the
		/// copies.
		/// </summary>
		static void CopyFields(Component source, Component copy, Dictionary<Object, Object> map)
		{
			Assembly engine = typeof(Object).Assembly;
			for (Type t = source.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Transform); t = t.BaseType)
			{
				foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					Type type = field.FieldType;
					bool copied = t.Assembly == engine
						? type.IsValueType || type == typeof(string) || type.IsArray || typeof(Object).IsAssignableFrom(type)
						: field.IsPublic || field.IsDefined(typeof(SerializeField));
					if (copied && !field.IsDefined(typeof(NonSerializedAttribute)) && !typeof(Delegate).IsAssignableFrom(type))
					{
						field.SetValue(copy, Remap(field.GetValue(source), map));
					}
				}
			}
			if (source is Behaviour behaviour)
			{
				((Behaviour)copy).m_enabled = behaviour.m_enabled;
			}
		}

		static object Remap(object value, Dictionary<Object, Object> map)
		{
			switch (value)
			{
				case Object obj:
					return map.TryGetValue(obj, out Object mapped) ? mapped : obj;
				case Array array:
					Array arrayCopy = (Array)array.Clone();
					for (int i = 0; i < array.Length; i++)
					{
						arrayCopy.SetValue(Remap(array.GetValue(i), map), i);
					}
					return arrayCopy;
				case IList list when value.GetType().IsGenericType:
					IList listCopy = (IList)Activator.CreateInstance(value.GetType());
					foreach (object item in list)
					{
						listCopy.Add(Remap(item, map));
					}
					return listCopy;
				default:
					// A plain class or Dictionary in a copied field is shared with the clone,
					// whereas Unity's Instantiate gives serializable class fields their own copy
					// and leaves unserialized ones at the new instance's values.
					return value;
			}
		}

		internal static void Destroy(Object obj, float delay)
		{
			if (obj is not null)
			{
				s_delayedDestroys.Add((obj, Time.time + delay));
			}
		}

		internal static void DestroyNow(Object obj)
		{
			if (obj is null || obj.m_destroyed)
			{
				return;
			}
			switch (obj)
			{
				case GameObject go:
					foreach (Transform child in go.transform.m_children.ToArray())
					{
						DestroyNow(child.gameObject);
					}
					foreach (Component component in go.m_components.ToArray())
					{
						Teardown(component);
					}
					go.m_destroyed = true;
					go.transform.m_parent?.m_children.Remove(go.transform);
					s_gameObjects.Remove(go);
					break;
				case Transform transform:
					// Destroying a Transform takes down its whole object here; Unity refuses with
					// an error and destroys nothing.
					DestroyNow(transform.gameObject);
					break;
				case Component component:
					Teardown(component);
					component.gameObject.m_components.Remove(component);
					break;
				case ScriptableObject asset:
					Send(asset, "OnDisable");
					Send(asset, "OnDestroy");
					asset.m_destroyed = true;
					s_assets.Remove(asset);
					break;
				default:
					obj.m_destroyed = true;
					break;
			}
		}

		static void Teardown(Component component)
		{
			if (component is Behaviour behaviour)
			{
				if (behaviour.m_onEnableSent)
				{
					behaviour.m_onEnableSent = false;
					Send(behaviour, "OnDisable");
				}
				if (behaviour.m_awoken)
				{
					Send(behaviour, "OnDestroy");
				}
			}
			component.m_destroyed = true;
			if (component is MonoBehaviour monoBehaviour)
			{
				StopCoroutines(monoBehaviour);
				s_behaviours.Remove(monoBehaviour);
			}
			else if (component is Collider collider)
			{
				s_colliders.Remove(collider);
			}
		}

		#endregion
	}
}
