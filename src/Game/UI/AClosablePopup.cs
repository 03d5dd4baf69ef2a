using UnityEngine;

namespace Game.UI
{
	/// <summary>
	/// A popup that closes by Close, its optional close button or a back action; onClosed follows
	/// every close.
	/// </summary>
	public abstract class AClosablePopup : AUIPanel
	{
		[SerializeField]
		PushButton m_closeButton;

		public System.Action onClosed = null;

		protected override void Awake()
		{
			base.Awake();

			if (m_closeButton != null)
			{
				m_closeButton.onClick += Close;
			}
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			if (m_closeButton != null)
			{
				m_closeButton.onClick -= Close;
			}
		}

		protected virtual void OnEnable()
		{
		}

		public void Close()
		{
			UIManager.ClosePanel(this);

			if (onClosed != null)
			{
				onClosed();
			}
		}

		/// <inheritdoc />
		public override bool OnBackAction()
		{
			// Closes through Close so that onClosed follows, and stops the action here.
			Close();
			return false;
		}
	}
}
