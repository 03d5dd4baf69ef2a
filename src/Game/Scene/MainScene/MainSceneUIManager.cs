using Game.UI;
using UnityEngine;

namespace Game.Scene.MainScene
{
	/// <summary>
	/// The UI manager of the main scene, through which its panels reach the scene manager.
	/// </summary>
	public sealed class MainSceneUIManager : AUIManager
	{
		[SerializeField]
		MainSceneManager m_sceneManager;

		public MainSceneManager sceneManager
		{
			get
			{
				return m_sceneManager;
			}
		}
	}
}
