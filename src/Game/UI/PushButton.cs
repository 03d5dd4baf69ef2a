/*
 * Relays clicks of a serialized Unity Button to onClick, listening from Awake until OnDestroy;
 * text, icon and interactable pass straight through to the serialized Text, Image and Button.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Game.UI
{
	/// <summary>
	/// A UI button with an optional label and icon, raising onClick when clicked.
	/// </summary>
	[DisallowMultipleComponent]
	public class PushButton : MonoBehaviour
	{
		[SerializeField]
		Button m_button;
		[SerializeField]
		Text m_text;
		[SerializeField]
		Image m_icon;

		public event Action onClick;

		public string text
		{
			get => m_text.text;
			set => m_text.text = value;
		}

		public Sprite icon
		{
			get => m_icon.sprite;
			set => m_icon.sprite = value;
		}

		public bool interactable
		{
			get => m_button.interactable;
			set => m_button.interactable = value;
		}

		void Awake()
		{
			m_button.onClick.AddListener(OnButtonClicked);
		}

		void OnDestroy()
		{
			m_button.onClick.RemoveListener(OnButtonClicked);
		}

		void OnButtonClicked()
		{
			// onClick is null with no subscribers; the check keeps a click from throwing.
			if (onClick != null)
			{
				onClick();
			}
		}
	}
}
