/*
 * Main menu panel: on each enable it refreshes coins, best score, best track, the shop button's
 * unlocked/total skin count and a red dot shown when the next skin is affordable, and it blocks
 * the start button for one second. Starting, by button or by movement input while no game runs,
 * fires the animator's Start trigger and asks the scene manager to play. Score and level setters
 * update text and fire animator triggers.
 */
using System.Collections;
using Game.InputControllers;
using Game.Scene.MainScene;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Scene.MainScene.UI
{
	using Game.UI;

	/// <summary>
	/// Panel with the main menu
	/// </summary>
	public sealed class MainPanel : AUIPanel
	{
		#region SerializeFields

		[SerializeField]
		PushButton m_startButton;
		[SerializeField]
		PushButton m_shopButton;
		[SerializeField]
		PushButton m_configButton;

		/// <summary>
		/// Animator attached on this panel
		/// </summary>
		Animator m_animator;

		[SerializeField]
		Text m_coinsText;
		[SerializeField]
		Text m_scoreText;
		[SerializeField]
		Text m_bestScoreText;
		[SerializeField]
		Text m_bestTrackText;
		[SerializeField]
		Text m_levelText;

		[SerializeField]
		GameObject m_shopRedDot;

		#endregion SerializeFields

		#region Properties

		/// <summary>
		/// Narrows the base manager to the main-scene type, and yields null if the assigned manager
		/// is of another type.
		/// </summary>
		MainSceneUIManager UIManager
		{
			get
			{
				return base.UIManager as MainSceneUIManager;
			}
		}

		#endregion Properties

		#region UnitySpecific

		/// <summary>
		/// Handle references and subscription
		/// </summary>
		protected override void Awake()
		{
			base.Awake();

			// The animator is fetched from this GameObject, so SetScore, SetLevel, ShowScore and
			// starting all need one there.
			m_animator = GetComponent<Animator>();

			m_startButton.onClick += OnStartButtonPressed;
			m_shopButton.onClick += OnShopButtonPressed;
			m_configButton.onClick += OnSettingsButtonPressed;
		}

		void OnEnable()
		{
			m_coinsText.text = GameManager.datas.coins.ToString("n0", GameManager.currentCulture.NumberFormat);

			m_startButton.interactable = false;
			StartCoroutine(EnableStartButtonAfter1Sec());

			m_bestScoreText.text = GameManager.datas.bestScore.ToString("n0", GameManager.currentCulture.NumberFormat);
			m_bestTrackText.text = GameManager.datas.bestTrack.ToString();

			m_shopButton.text = GameManager.datas.unlockedSkinCount + "/" + GameManager.assets.skinSprites.Length;

			// Same formula as the shop's skin price: with base 100, growth 50 and 2 unlocked
			// skins, the dot appears at 200 coins or more.
			m_shopRedDot.SetActive( GameManager.datas.coins >= ( GameManager.config.game.skinBasePrice + GameManager.config.game.skinPriceGrowth * GameManager.datas.unlockedSkinCount ) );
		}

		/// <summary>
		/// Unsubscribe
		/// </summary>
		protected override void OnDestroy()
		{
			base.OnDestroy();

			m_startButton.onClick -= OnStartButtonPressed;
			m_shopButton.onClick -= OnShopButtonPressed;
			m_configButton.onClick -= OnSettingsButtonPressed;
		}

		#endregion UnitySpecific

		#region Methods

		/// <summary>
		/// Animate the score change
		/// </summary>
		/// <param name="score"></param>
		public void SetScore(int score)
		{
			m_scoreText.text = score.ToString("n0", GameManager.currentCulture.NumberFormat);

			m_animator.SetTrigger("ScoreChanged");
		}

		/// <summary>
		/// Animate the level change
		/// </summary>
		/// <param name="level"></param>
		public void SetLevel(int level)
		{
			m_levelText.text = "Niveau " + level;

			m_animator.SetTrigger("TrackUp");
		}

		IEnumerator EnableStartButtonAfter1Sec()
		{
			yield return new WaitForSeconds(1f);
			m_startButton.interactable = true;
		}

		public void SetSkin()
		{
			m_shopButton.icon = GameManager.assets.skinSprites[GameManager.datas.selectedSkinId];
		}

		#endregion Methods

		#region EventSubscription

		/// <summary>
		/// Open the shop panel
		/// </summary>
		void OnShopButtonPressed()
		{
			UIManager.OpenPanel<ShopPanel>(true, false);
		}

		/// <summary>
		/// Open the settings panel
		/// </summary>
		void OnSettingsButtonPressed()
		{
			UIManager.OpenPanel<ConfigPanel>(true, false);
		}

		void OnStartButtonPressed()
		{
			m_animator.SetTrigger("Start");

			UIManager.sceneManager.Play();
		}

		/// <summary>
		/// Any movement input while no game is playing starts the game, just as pressing the start
		/// button does.
		/// </summary>
		void Update()
		{
			if ( UIManager.sceneManager.gamePlaying == false && InputManager.isMoving )
			{
				OnStartButtonPressed ();
			}
		}

		#endregion EventSubscription

		#region AUIPanelImplementation

		/// <inheritdoc />
		public override bool OnBackAction()
		{
			// While playing, back pauses the game and returns false so the back action stops here;
			// otherwise the base result decides whether it passes on.
			if ( UIManager.sceneManager.gamePlaying )
			{
				UIManager.sceneManager.Pause ();
			}
			else
			{
				return base.OnBackAction();
			}
			return false;
		}
		#endregion AUIPanelImplementation

		public void ShowScore( bool value )
		{
			// The animator bool is the inverse of the argument: ShowScore(false) sets PlayerDied
			// true.
			m_animator.SetBool ("PlayerDied", !value);
		}
	}
}
