/*
 * Breakable block with hit points: ResetLife sizes its life from its design info and optionally
 * the player's life, and each change to life repaints the block and its number or, at zero,
 * explodes it, fires onDestroyed and hides it. Configure must run before ResetLife, which reads
 * the stored info.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using static Game.GameConfig;
using static Game.GameConfig.GameSettings.LevelDesign;

namespace Game.Entities
{
	public class Block : MonoBehaviour
	{
		[SerializeField]
		private Renderer m_renderer = default;
		[SerializeField]
		private TextMeshPro m_text = default;
		[SerializeField]
		private Animator m_animator = default;
		[SerializeField]
		private GameObject m_explosionFx = default;
		[SerializeField]
		private Material m_specialBlockMterial = default;

		/// <summary>
		/// Fired once when life drops to zero or below, before the object is deactivated.
		/// </summary>
		public Action<Block> onDestroyed;

		public bool isSpecial { get { return m_blockInfos.isSpecial; } }
		public float splineDist { get; private set; }
		public int life
		{
			get
			{
				return m_life;
			}
			private set 
			{
				m_life = value;

				// With a max life of 0, the block is not exploded; it stays visible and shows 0.
				if(value <= 0 && m_maxLife > 0)
				{
					GameObject explosion = Instantiate(m_explosionFx, m_renderer.transform.position, this.transform.rotation);
					Destroy(explosion, 1);

					if (onDestroyed != null) { onDestroyed(this); }

					this.gameObject.SetActive(false);
				}
				else
				{
					// Special blocks swap to their own material instead of a band colour.
					if(m_blockInfos.isSpecial)
					{
						m_renderer.material = m_specialBlockMterial;
					}
					else
					{
						Color color = GetColor();
						m_renderer.material.color = color;
						m_renderer.material.SetColor("_EmissionColor", color * 0.25f);
					}

					m_text.text = m_life.ToString();
				}
			}
		}

		private ObstacleDesign.Element.BlocInfo m_blockInfos;
		private int m_life = 1;
		private int m_maxLife = 1;
		private List<Color> m_colorBands;
		private int m_levelPerBand;

		public void ResetLife(int playerLife)
		{
			int life = m_blockInfos.life;
			if (life == 0)
			{
				// The integer Random.Range excludes maxLife, so a range 3–6 yields 3, 4 or 5.
				life = UnityEngine.Random.Range(m_blockInfos.minLife, m_blockInfos.maxLife);
			}

			if (m_blockInfos.playerDependent)
			{
				// Player-dependent blocks add the player's life, clamped to 1–50; otherwise only
				// the 50 cap applies.
				m_maxLife = Mathf.Clamp(playerLife + life, 1, 50);
			}
			else
			{
				m_maxLife = Mathf.Min(life, 50);
			}
			
			// Non-present blocks are deactivated but still get their life set.
			this.gameObject.SetActive(m_blockInfos.isPresent);

			this.life = m_maxLife;
		}

		public void Configure(float dist, ObstacleDesign.Element.BlocInfo blockInfos, int levelPerBand, List<Color> colorBands)
		{
			splineDist = dist;
			
			m_blockInfos = blockInfos;
			m_colorBands = colorBands;
			m_levelPerBand = levelPerBand;
		}

		public bool TakeDamages(int value)
		{
			// Goes through the property, so a lethal hit triggers the explosion before the return.
			life -= value;

			if (life > 0)
			{
				m_animator.SetTrigger("Hit");
			}

			// True when this hit destroyed the block.
			return life <= 0;
		}

		public void Destroy()
		{
			// Assigning zero goes through the setter, giving the same explosion and event as a
			// lethal hit.
			life = 0;
		}

		private Color GetColor()
		{
			int currentHP = m_life;
			int levelPerBand = m_levelPerBand;

			if (currentHP <= 0)
			{
				return m_colorBands[0];
			}
			else
			{
				// Example: 5 bands and 10 levels per band give 40; a max life of 30 keeps 10 per
				// band, so 23 life blends band 2 toward 3 by 0.3.
				int levelPerCompleteCycle = (m_colorBands.Count - 1) * m_levelPerBand;
				if (m_maxLife > levelPerCompleteCycle)
				{
					if (currentHP >= m_maxLife)
					{
						return m_colorBands[m_colorBands.Count - 1];
					}
					else
					{
						// Rounded up, so every life under max stays below the last band.
						levelPerBand = (m_maxLife + m_colorBands.Count - 2) / (m_colorBands.Count - 1);
					}
				}
			}

			// With max life 50 and 5 bands, 49 life gives 13 per band, band 3, and a blend of
			// 10/13 toward band 4.
			int band1 = currentHP / levelPerBand;
			
			int band2 = band1 + 1;
			if (band2 >= m_colorBands.Count) { band2 = 0; }

			Color color1 = m_colorBands[band1];
			Color color2 = m_colorBands[band2];

			int lvl = currentHP % levelPerBand;
			float percent = 0;
			if (lvl != 0)
			{
				percent = (float)lvl / levelPerBand;
			}
			return Color.Lerp(color1, color2, percent);
		}
	}
}
