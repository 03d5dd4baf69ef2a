/*
 * Turns drags on a UI graphic, or the legacy Horizontal and Vertical axes, into a per-frame
 * movement delta that InputManager reads.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Game.InputControllers
{
	[RequireComponent(typeof(CanvasRenderer))]
	[DisallowMultipleComponent]
	public class SlideArea : Graphic, IPointerDownHandler, IDragHandler, IPointerUpHandler
	{
		public Vector2 pointerDelta { get; private set;  }
		public Vector2 delta { get; private set;  }
		[SerializeField]
		private bool horizontalOnly = true;

		/// <summary>
		/// Counts pointers held down; OnPointerUp never lets it go below zero, and OnEnable resets
		/// it.
		/// </summary>
		private int m_touchCount;


		protected override void OnEnable()
		{
			base.OnEnable();
			m_touchCount = 0;
		}

		public bool moved { get => delta != Vector2.zero; }

		public bool isMoving { get => m_touchCount > 0; }

		protected override void Start()
		{
			pointerDelta = Vector2.zero;
			delta = Vector2.zero;
		}

		void Update()
		{
			// Collects button input from the old Input Manager
			if (Input.GetAxisRaw("Vertical") != 0 || Input.GetAxisRaw("Horizontal") != 0)
			{
                // Keyboard or gamepad axes take priority over touch; scaling by frame time keeps
                // the speed independent of frame rate.
                delta = new Vector2(Input.GetAxisRaw("Horizontal"), horizontalOnly? 0 : Input.GetAxisRaw("Vertical")) * Time.deltaTime * 2;

            }
            else if (pointerDelta != Vector2.zero)
			{
				delta = pointerDelta;
				if (horizontalOnly)
					delta = new Vector2(delta.x, 0);
				// Drag deltas are consumed once, so clearing this makes delta zero on the next
				// frame unless a new drag event arrives.
				pointerDelta = Vector2.zero;
			}
			else
			{
				delta = Vector2.zero;
			}

        }

		public void OnPointerDown(PointerEventData ped)
		{
			m_touchCount += 1;
			pointerDelta = Vector2.zero;
        }

		public void OnDrag(PointerEventData ped)
		{
            pointerDelta = ped.delta * canvas.transform.localScale.x;
		}

		public void OnPointerUp(PointerEventData ped)
		{
			if (m_touchCount > 0)
				m_touchCount -= 1;
            pointerDelta = Vector2.zero;
        }
	}
}
