/*
 * Game-over popup showing the run's score, best score and earned coins, with a revive countdown:
 * each time it is enabled, a radial fill restarts at full and drains after a short delay. The
 * popup closes itself when the fill empties or when the flag set on disable ends the loop.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Scene.MainScene.UI
{
	using Game.UI;

	public sealed class GameOverPopup : AClosablePopup
	{
		public System.Action onClicReviveButton = null;

		[SerializeField]
		PushButton m_reviveButton;
		[SerializeField]
		Text m_coinText;
		[SerializeField]
		Text m_scoreText;
		[SerializeField]
		Text m_bestScore;
		[SerializeField]
		Image m_fillArea;

		bool m_noThanks;

		protected override void OnDisable()
		{
			base.OnDisable();

			onClicReviveButton = null;
			m_noThanks = true;
		}

		/// <summary>
		/// Values get thousands separators for the current culture, and coins get a leading plus,
		/// so 1500 shows as +1,500 in an English culture.
		/// </summary>
		public void SetScore(int score, int bestScore, int coins)
		{
			m_scoreText.text = score.ToString("n0", GameManager.currentCulture.NumberFormat);
			m_bestScore.text = bestScore.ToString("n0", GameManager.currentCulture.NumberFormat);
			m_coinText.text = "+" + coins.ToString("n0", GameManager.currentCulture.NumberFormat);
		}

		protected override void OnEnable()
		{
			base.OnEnable();

			m_noThanks = false;

			m_fillArea.fillAmount = 1f;

			StartCoroutine (FillAreaCoroutine ());
		}

		void Start()
		{
			m_reviveButton.onClick += OnclicReviveButton;
		}

		IEnumerator FillAreaCoroutine()
		{
			yield return new WaitForSeconds (1.16f);
			while ( m_fillArea.fillAmount > 0 && !m_noThanks )
			{
				// Drains the full fill in reviveTime seconds whatever the frame rate; with
				// reviveTime 5, a 0.02 s frame removes 0.004.
				m_fillArea.fillAmount -= Time.deltaTime / GameManager.config.game.reviveTime;
				yield return null;
			}
			Close ();
		}

		void OnclicReviveButton()
		{
			if (onClicReviveButton != null)
			{
				onClicReviveButton();
			}
		}
	}
}
