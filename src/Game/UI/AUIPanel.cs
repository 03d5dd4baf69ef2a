using System;
using UnityEngine;

namespace Game.UI
{
	[DisallowMultipleComponent]
	[DefaultExecutionOrder(-45)]
	public abstract class AUIPanel : MonoBehaviour
    {
	    [SerializeField]
	    PushButton m_backButton;

		/// <summary>
		/// This stays null until SetUIManager is called, and the back button needs it.
		/// </summary>
		protected AUIManager UIManager { get; private set; }

		public void SetUIManager(AUIManager manager)
		{
			UIManager = manager;
		}

		protected virtual void Awake()
		{
			// The back button is optional.
			if (m_backButton != null)
			{
				m_backButton.onClick += OnBackButtonPressed;
			}
		}

		protected virtual void OnDestroy()
		{
			if (m_backButton != null)
			{
				m_backButton.onClick -= OnBackButtonPressed;
			}
		}

		protected virtual void OnDisable()
		{
		}

		void OnBackButtonPressed()
		{
			UIManager.Back();
		}

		#region PublicMethods

		/// <summary>
		/// Included to support polymorphism
		/// </summary>
		/// <returns></returns>
		public virtual Type GetType()
		{
			return base.GetType();
		}

		/// <summary>
		/// Method called by UIManager to handle a back action while this panel is the active one
		/// </summary>
		/// <returns>True if we should pass it to the next panel</returns>
		public virtual bool OnBackAction()
		{
			// The default of true hands the back action to the next panel.
			return true;
		}

		#endregion
	}
}
