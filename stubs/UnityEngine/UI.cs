// A stand-in for the Unity engine's UI, events, event system, TextMesh Pro and audio mixer: the
// components keep their values and buttons and sliders raise their events. No layout, drawing,
// raycasting or sound happens; the host hands pointer events to the components itself.
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
	public delegate void UnityAction();

	public delegate void UnityAction<T0>(T0 arg0);

	public class UnityEvent
	{
		readonly List<UnityAction> m_listeners = new List<UnityAction>();

		public void AddListener(UnityAction call) => m_listeners.Add(call);
		public void RemoveListener(UnityAction call) => m_listeners.Remove(call);

		public void Invoke()
		{
			foreach (UnityAction listener in m_listeners.ToArray())
			{
				listener();
			}
		}
	}

	public class UnityEvent<T0>
	{
		readonly List<UnityAction<T0>> m_listeners = new List<UnityAction<T0>>();

		public void AddListener(UnityAction<T0> call) => m_listeners.Add(call);
		public void RemoveListener(UnityAction<T0> call) => m_listeners.Remove(call);

		public void Invoke(T0 arg0)
		{
			foreach (UnityAction<T0> listener in m_listeners.ToArray())
			{
				listener(arg0);
			}
		}
	}
}

namespace UnityEngine.EventSystems
{
	public class EventSystem : MonoBehaviour
	{
		public static EventSystem current { get; private set; }

		void OnEnable()
		{
			current = this;
		}
	}

	public class PointerEventData
	{
		public PointerEventData(EventSystem eventSystem)
		{
		}

		public Vector2 delta { get; set; }
	}

	public interface IPointerDownHandler
	{
		void OnPointerDown(PointerEventData eventData);
	}

	public interface IDragHandler
	{
		void OnDrag(PointerEventData eventData);
	}

	public interface IPointerUpHandler
	{
		void OnPointerUp(PointerEventData eventData);
	}

	public interface IPointerClickHandler
	{
		void OnPointerClick(PointerEventData eventData);
	}
}

namespace UnityEngine.UI
{
	public abstract class Graphic : MonoBehaviour
	{
		public Color color { get; set; } = Color.white;

		public Canvas canvas => GetComponentInParent<Canvas>();

		protected virtual void OnEnable()
		{
		}

		protected virtual void Start()
		{
		}
	}

	public class Text : Graphic
	{
		public string text { get; set; } = "";
	}

	public class Image : Graphic
	{
		public Sprite sprite { get; set; }
		public float fillAmount { get; set; } = 1f;
	}

	public class Selectable : MonoBehaviour
	{
		public bool interactable { get; set; } = true;
	}

	public class Button : Selectable, IPointerClickHandler
	{
		public class ButtonClickedEvent : UnityEvent
		{
		}

		public ButtonClickedEvent onClick { get; } = new ButtonClickedEvent();

		/// <summary>
		/// A click on an inactive or non-interactable button does nothing.
		/// </summary>
		public void OnPointerClick(PointerEventData eventData)
		{
			if (isActiveAndEnabled && interactable)
			{
				onClick.Invoke();
			}
		}
	}

	public class Slider : Selectable
	{
		public class SliderEvent : UnityEvent<float>
		{
		}

		float m_value;

		public SliderEvent onValueChanged { get; } = new SliderEvent();

		public float value
		{
			get => m_value;
			// Any value is kept here, unlike Unity's Slider, which clamps it between minValue and
			// maxValue (0 and 1 by default) and rounds it when wholeNumbers is set.
			set
			{
				if (m_value != value)
				{
					m_value = value;
					onValueChanged.Invoke(value);
				}
			}
		}
	}

	public class ScrollRect : MonoBehaviour
	{
		public RectTransform content;
		public RectTransform viewport;
	}

	public class Outline : MonoBehaviour
	{
		public Color effectColor { get; set; }
	}
}

namespace UnityEngine
{
	public sealed class Canvas : Behaviour
	{
	}

	public sealed class CanvasRenderer : Component
	{
	}
}

namespace UnityEngine.Audio
{
	public class AudioMixer : Object
	{
	}
}

namespace TMPro
{
	using UnityEngine;

	public class TextMeshPro : MonoBehaviour
	{
		public string text { get; set; } = "";
	}
}
