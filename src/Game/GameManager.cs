using System.Globalization;
using UnityEngine;

namespace Game
{
	/// <summary>
	/// The first script of the scene: it hands the settings, the assets and the saved data to
	/// every other script through its statics.
	/// </summary>
	public class GameManager : MonoBehaviour
	{
		#region SerializeFields

		[SerializeField]
		GameConfig m_config;
		[SerializeField]
		GameAssets m_assets;

		#endregion

		#region Statics

		public static GameConfig config { get; private set; }
		public static GameAssets assets { get; private set; }
		public static GameDatas datas { get; private set; }
		public static CultureInfo currentCulture { get; private set; }

		#endregion

		void Awake()
		{
			config = m_config;
			assets = m_assets;
			currentCulture = CultureInfo.CurrentCulture;

			config.Inititialize();
			Application.targetFrameRate = config.application.targetFrameRate;

			datas = new GameDatas();
		}
	}
}
