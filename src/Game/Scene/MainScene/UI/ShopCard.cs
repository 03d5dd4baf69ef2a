/*
 * One skin tile in the shop: Configure binds it to a skin index, sets its sprite and picks its
 * look from the saved selection and unlock data. A click reports that index through onSelect to
 * whoever subscribed.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Scene.MainScene.UI
{
	public class ShopCard : MonoBehaviour
	{
		public enum State
		{
			Locked,
			Unlocked,
			Selected
		}

		[SerializeField]
		Button m_selectButton;
		[SerializeField]
		Image m_skinImage;
		[SerializeField]
		GameObject m_lock;
		[SerializeField]
		Image m_background;
		[SerializeField]
		Outline m_backgroundOutline;

		[SerializeField]
		Color m_unlockedBackgroundColor;
		[SerializeField]
		Color m_backgroundOutlineColor;
		[SerializeField]
		Color m_selectedBackgroundOutlineColor;

		[SerializeField]
		Animator m_animator;

		/// <summary>
		/// Skin index set by Configure and sent back on click.
		/// </summary>
		int m_id;

		public Action<int> onSelect = null;

		void Awake()
		{
			m_selectButton.onClick.AddListener(OnSelectButtonPressed);
		}

		void OnDestroy()
		{
			m_selectButton.onClick.RemoveListener(OnSelectButtonPressed);
		}

		public void Configure(int skinId)
		{
			m_id = skinId;

			m_skinImage.sprite = GameManager.assets.skinSprites[m_id];
			// Selected is checked before unlocked, so the selected skin always gets the Selected
			// look.
			var state = State.Locked;
			if (GameManager.datas.selectedSkinId == m_id)
			{
				state = State.Selected;
			}
			else if (GameManager.datas.IsSkinUnlocked(m_id))
			{
				state = State.Unlocked;
			}

			SetState(state);
		}

		public void SetState(State state)
		{
			// The lock icon is hidden first, and only the Locked case shows it again.
			m_lock.SetActive(false);
			switch (state)
			{
				case State.Locked:
					m_lock.SetActive(true);
					// Multiplying white by 0.25 scales alpha too, giving a dim, quarter-opaque
					// sprite.
					m_skinImage.color = Color.white * 0.25f;
					m_backgroundOutline.effectColor = m_backgroundOutlineColor;
					break;
				case State.Unlocked:
					m_background.color = m_unlockedBackgroundColor;
					m_skinImage.color = Color.white;
					m_backgroundOutline.effectColor = m_backgroundOutlineColor;
					break;
				case State.Selected:
					m_background.color = m_unlockedBackgroundColor;
					m_skinImage.color = Color.white;
					m_backgroundOutline.effectColor = m_selectedBackgroundOutlineColor;
					break;
			}
		}

		void OnSelectButtonPressed()
		{
			// With no subscriber a click does nothing.
			if (onSelect != null)
			{
				onSelect(m_id);
			}
		}

		public void PlayUnlock()
		{
			m_animator.SetTrigger("Unlock");
		}
	}
}
