/*
 * Exposes one SlideArea's movement, scaled by sensitivity, through static members backed by the
 * first InputManager to run Awake; later copies destroy their GameObject. Start loads sensitivity
 * from GameManager.datas.
 */
using UnityEngine;

namespace Game.InputControllers
{
	public class InputManager : MonoBehaviour
	{
		[SerializeField]
		private SlideArea m_slideArea = null;

		[SerializeField]
		private float m_sensitivity = 1;

		private static InputManager singleton { get; set; }

		public static float sensitivity {
			get => singleton.m_sensitivity;
			set => singleton.m_sensitivity = value; }

		public static Vector2 moveDelta { get => singleton.m_slideArea.delta * singleton.m_sensitivity; }
		public static bool isMoving { get => singleton.m_slideArea.isMoving; }

		void Awake()
		{
			if (singleton != null)
			{
				Destroy(gameObject);
			}
			else
			{
				singleton = this;
			}
		}

		void Start()
		{
            sensitivity = GameManager.datas.sensitivity;
		}
	}
}
