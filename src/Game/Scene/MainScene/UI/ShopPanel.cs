/*
 * Skin shop panel: Awake builds one ShopCard per skin sprite, keyed by its index, and the buy
 * button spends the current price to unlock a random still-locked skin, then selects it. Selecting
 * an unlocked skin moves the Selected look between cards, saves the choice, scrolls the list to
 * that card and raises onSkinSelected.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Scene.MainScene.UI
{
	using Game.UI;

	/// <summary>
	/// Panel with the skin shop
	/// </summary>
	public class ShopPanel : AUIPanel
	{
		#region SerializableFields

		[SerializeField]
		Text m_coinsText;
		[SerializeField]
		PushButton m_buySkinButton;

		[SerializeField]
		ShopCard m_shopCardPrefab;
		[SerializeField]
		RectTransform m_shopCardParent;
		[SerializeField]
		ScrollRect m_shopScrollRect;

		#endregion

		public System.Action onSkinSelected = null;

		Dictionary<int, ShopCard> m_shopCards = new Dictionary<int, ShopCard>();

		/// <summary>
		/// Replaced in Awake by UpdateSkinPrice before any purchase can read it.
		/// </summary>
		int m_skinPrice = 100;

		protected override void Awake()
		{
			base.Awake();

			UpdateSkinPrice();

			m_buySkinButton.onClick += OnClickBuySkinButton;

			for (int i = 0; i < GameManager.assets.skinSprites.Length; i++)
			{
				ShopCard shopCard = Instantiate(m_shopCardPrefab, m_shopCardParent);
				shopCard.Configure(i);
				shopCard.onSelect += OnSkinSelect;
				m_shopCards.Add(i, shopCard);
			}

			// Buying is disabled once every skin is unlocked.
			if (GameManager.assets.skinSprites.Length <= GameManager.datas.unlockedSkinCount)
			{
				m_buySkinButton.interactable = false;
			}
		}

		void OnEnable()
		{
			m_coinsText.text = GameManager.datas.coins.ToString("n0", GameManager.currentCulture.NumberFormat);

			OnSkinSelect(GameManager.datas.selectedSkinId);
		}

		void UpdateSkinPrice()
		{
			// Price grows linearly with unlocked skins: base 100, growth 50 and 3 unlocked gives
			// 250.
			m_skinPrice = GameManager.config.game.skinBasePrice + GameManager.config.game.skinPriceGrowth * GameManager.datas.unlockedSkinCount;

			m_buySkinButton.text = m_skinPrice.ToString("n0", GameManager.currentCulture.NumberFormat);
		}

		void OnClickBuySkinButton()
		{
			// The count check keeps a locked skin available for the random pick below;
			// Random.Range's integer upper bound is exclusive, so any index into the list can be
			// chosen.
			if (GameManager.datas.coins >= m_skinPrice && GameManager.datas.unlockedSkinCount < GameManager.assets.skinSprites.Length)
			{
				List<int> skins = new List<int>();
				for (int i = 0; i < GameManager.assets.skinSprites.Length; i++)
				{
					if (GameManager.datas.IsSkinUnlocked(i) == false)
					{
						skins.Add(i);
					}
				}
				int skinId = skins[UnityEngine.Random.Range(0, skins.Count)];
				GameManager.datas.UnlockSkin(skinId);

				GameManager.datas.coins -= m_skinPrice;
				if (GameManager.assets.skinSprites.Length <= GameManager.datas.unlockedSkinCount)
				{
					m_buySkinButton.interactable = false;
				}

				m_coinsText.text = GameManager.datas.coins.ToString("n0", GameManager.currentCulture.NumberFormat);

				// Recomputed after the unlock so the button shows the next skin's price.
				UpdateSkinPrice();

				OnSkinSelect(skinId);
				m_shopCards[skinId].PlayUnlock();
			}
		}

		void OnSkinSelect(int skinId)
		{
			// Reselecting the current skin or choosing a locked one changes nothing.
			if (skinId != GameManager.datas.selectedSkinId)
			{
				if (GameManager.datas.IsSkinUnlocked(skinId))
				{
					m_shopCards[GameManager.datas.selectedSkinId].SetState(ShopCard.State.Unlocked);

					GameManager.datas.selectedSkinId = skinId;
					m_shopCards[skinId].SetState(ShopCard.State.Selected);
					// Centers the card vertically: a card at y -600 in a 400-high viewport puts
					// the content at y 400.
					m_shopScrollRect.content.anchoredPosition = new Vector2(0, -m_shopCards[skinId].GetComponent<RectTransform>().anchoredPosition.y - m_shopScrollRect.viewport.rect.height / 2f);
					if (onSkinSelected != null)
					{
						onSkinSelected();
					}
				}
			}
		}
	}
}
