/*
 * Pause popup whose slider starts at the saved sensitivity and writes each change straight back to
 * GameManager.datas.sensitivity, dropping its listener on destroy.
 */
using Game.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Scene.MainScene.UI
{
	public sealed class PausePopup : AConfirmPopup
	{
		[SerializeField]
		Slider m_sensitivitySlider;
		
		void Start()
		{
			m_sensitivitySlider.value = GameManager.datas.sensitivity;
			m_sensitivitySlider.onValueChanged.AddListener(OnSensivityChange);
		}
		
		protected override void OnDestroy()
		{
			base.OnDestroy();
			m_sensitivitySlider.onValueChanged.RemoveListener(OnSensivityChange);
		}
		
		void OnSensivityChange(float value)
		{
			GameManager.datas.sensitivity = value;
		}
	}
}
