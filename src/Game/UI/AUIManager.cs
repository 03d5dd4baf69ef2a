using System.Collections.Generic;
using UnityEngine;

namespace Game.UI
{
	/// <summary>
	/// Owns the panels under it and the stack of open ones. The first panel is the root: it is
	/// open from the start and Back never closes it.
	/// </summary>
	public abstract class AUIManager : MonoBehaviour
	{
		List<AUIPanel> m_openPanels = new List<AUIPanel>();

		protected virtual void Awake()
		{
			AUIPanel[] panels = GetComponentsInChildren<AUIPanel>(true);
			for (int i = 0; i < panels.Length; i++)
			{
				panels[i].SetUIManager(this);
				panels[i].gameObject.SetActive(i == 0);
			}
			m_openPanels.Add(panels[0]);
		}

		/// <summary>
		/// Opens the panel of type T. Stacked, Back returns from it, and unless it is a popup it
		/// hides the panel it covers until it closes; closeOthers hides the panels below it.
		/// </summary>
		public T OpenPanel<T>(bool stack, bool closeOthers) where T : AUIPanel
		{
			T panel = GetComponentInChildren<T>(true);
			if (closeOthers)
			{
				foreach (AUIPanel open in m_openPanels)
				{
					open.gameObject.SetActive(false);
				}
			}
			if (stack && !m_openPanels.Contains(panel))
			{
				if (!(panel is AClosablePopup))
				{
					m_openPanels[m_openPanels.Count - 1].gameObject.SetActive(false);
				}
				m_openPanels.Add(panel);
			}
			panel.gameObject.SetActive(true);
			return panel;
		}

		/// <summary>
		/// Hands the back action to the top panel, and closes it when it agrees, unless it is the
		/// root.
		/// </summary>
		public void Back()
		{
			AUIPanel top = m_openPanels[m_openPanels.Count - 1];
			if (top.OnBackAction() && m_openPanels.Count > 1)
			{
				ClosePanel(top);
			}
		}

		/// <summary>
		/// Hides the panel and shows again the one now on top.
		/// </summary>
		public void ClosePanel(AUIPanel panel)
		{
			panel.gameObject.SetActive(false);
			m_openPanels.Remove(panel);
			m_openPanels[m_openPanels.Count - 1].gameObject.SetActive(true);
		}
	}
}
