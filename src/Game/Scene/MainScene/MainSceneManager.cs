using Game.Entities;
using Game.Scene.MainScene.UI;
using UnityEngine;

namespace Game.Scene.MainScene
{
	/// <summary>
	/// Joins the player, the level, the camera and the UI: starts, pauses and resumes a run,
	/// answers the player's death with the game over popup, and ends the run.
	/// </summary>
	public sealed class MainSceneManager : MonoBehaviour
	{
		#region SerializeFields

		[SerializeField]
		Player m_player;
		[SerializeField]
		BlockManager m_blockManager;
		[SerializeField]
		CameraFollow m_camera;
		[SerializeField]
		MainSceneUIManager m_uiManager;
		[SerializeField]
		MainPanel m_mainPanel;
		[SerializeField]
		ShopPanel m_shopPanel;
		[SerializeField]
		PausePopup m_pausePopup;
		[SerializeField]
		GameOverPopup m_gameOverPopup;

		#endregion

		public bool gamePlaying { get; private set; }

		#region UnitySpecific

		void Start()
		{
			m_player.onScoreChange += m_mainPanel.SetScore;
			m_blockManager.onLevelChanged += m_mainPanel.SetLevel;
			m_player.onDied += OnPlayerDied;
			m_shopPanel.onSkinSelected += OnSkinSelected;
			m_pausePopup.onClosed += OnPausePopupClosed;
			m_gameOverPopup.onClosed += OnGameOverPopupClosed;

			OnSkinSelected();
			ResetRun();
		}

		#endregion

		#region Methods

		public void Play()
		{
			gamePlaying = true;
			Time.timeScale = 1f;

			m_player.Play();
			m_blockManager.Play();

			if (m_pausePopup.gameObject.activeSelf)
			{
				m_pausePopup.Close();
			}
		}

		/// <summary>
		/// The player has no pause of its own, so time stops.
		/// </summary>
		public void Pause()
		{
			gamePlaying = false;
			m_blockManager.Pause();
			Time.timeScale = 0f;

			m_uiManager.OpenPanel<PausePopup>(true, false);
		}

		/// <summary>
		/// Player, level and camera in this order: the level reads the player's speed and life,
		/// and the player's position reads the new road.
		/// </summary>
		void ResetRun()
		{
			gamePlaying = false;

			m_player.ResetPlayer();
			m_blockManager.Setup(m_player);
			m_player.ResetPosition();
			m_camera.ResetPosition();

			m_mainPanel.SetLevel(m_blockManager.currentArchID + 1);
		}

		/// <summary>
		/// Banks the run's coins and records, then starts a new road under a refreshed menu.
		/// </summary>
		void EndRun()
		{
			int score = m_player.score;
			GameManager.datas.coins += score;
			if (score > GameManager.datas.bestScore)
			{
				GameManager.datas.bestScore = score;
			}
			if (m_blockManager.currentArchID + 1 > GameManager.datas.bestTrack)
			{
				GameManager.datas.bestTrack = m_blockManager.currentArchID + 1;
			}

			ResetRun();

			m_mainPanel.gameObject.SetActive(false);
			m_mainPanel.gameObject.SetActive(true);
			m_mainPanel.ShowScore(true);
		}

		#endregion

		#region EventSubscription

		void OnPlayerDied()
		{
			GameOverPopup popup = m_uiManager.OpenPanel<GameOverPopup>(true, false);
			popup.SetScore(m_player.score, Mathf.Max(m_player.score, GameManager.datas.bestScore), m_player.score);
			// The popup clears its revive callback whenever it hides.
			popup.onClicReviveButton = OnRevive;

			m_mainPanel.ShowScore(false);
		}

		void OnRevive()
		{
			m_player.Revive();
			m_mainPanel.ShowScore(true);
			m_gameOverPopup.Close();
		}

		/// <summary>
		/// A player still dead when the popup closes did not revive: the run ends.
		/// </summary>
		void OnGameOverPopupClosed()
		{
			if (m_player.isDead)
			{
				EndRun();
			}
		}

		void OnPausePopupClosed()
		{
			if (!gamePlaying)
			{
				Play();
			}
		}

		void OnSkinSelected()
		{
			m_player.ChangeSkin();
			m_blockManager.ChangeSkin();
			m_mainPanel.SetSkin();
		}

		#endregion
	}
}
