/*
 * Gate placed across the road to mark a new level: Configure tints and numbers it and stores its
 * spline distance; Shatter swaps the glass wall for a randomly chosen broken copy and throws its
 * pieces forward using the player's speed and lateral position.
 */
using UnityEngine;
using TMPro;
using static Game.GameConfig;

namespace Game.Entities
{
	public class Arch : MonoBehaviour
	{
		[SerializeField]
		private Renderer m_renderer = default;
		[SerializeField]
		private TextMeshPro m_level = default;
		[SerializeField]
		private GameObject m_glassWall = default;
		[SerializeField]
		private GameObject m_glassPart = default;
		[SerializeField]
		private GameObject[] m_shateredGlassWalls = default;
	
		/// <summary>
		/// Spline distance of the arch, set by Configure; Shatter uses it to rebuild the road
		/// frame.
		/// </summary>
		public float dist = 0;

		public void Configure(Color color, int level, float dist)
		{
			m_renderer.material.color = color;
			m_level.text = level.ToString();

			this.dist = dist;
		}

		public void Shatter(BezierSpline spline, float playerSpeed, float posX)
		{
			Vector3 point = spline.GetPointFromDist(this.dist);
			Vector3 direction = spline.GetDirectionFromdist(this.dist);
			float angle = spline.GetAngleFromdist(this.dist);
			
			Vector3 normal = spline.GetNormalFromdist(this.dist);
			normal = Quaternion.AngleAxis(angle, direction) * normal;

			// Unity defers Destroy to the end of the frame, so the glass wall's transform can
			// still be read by the next lines.
			Destroy(m_glassWall);
			GameObject shatter = Instantiate(m_shateredGlassWalls[Random.Range(0, m_shateredGlassWalls.Length)], m_glassWall.transform.position, m_glassWall.transform.rotation);
			// Copies the world scale so the broken copy matches the intact glass.
			shatter.transform.localScale = m_glassWall.transform.lossyScale;

			foreach(Transform piece in shatter.transform)
			{
				Rigidbody rb = piece.GetComponent<Rigidbody>();
				// Each piece gets a forward velocity of 0.2–0.4 × player speed, applied where the
				// player crosses, offset by posX.
				rb.AddForceAtPosition(direction * Random.Range(0.2f, 0.4f) * playerSpeed, this.transform.position - normal * posX, ForceMode.VelocityChange);
				// The explosion origin lies 2.5 behind the arch at the player's lateral position,
				// with radius 4.
				rb.AddExplosionForce(25f * playerSpeed, point - normal * posX - direction * 2.5f, 4f);

				// Pieces vanish after 0.5–1 seconds and the whole copy after 1.5.
				Destroy(piece.gameObject, Random.Range(0.5f, 1f));
			}
			Destroy(shatter, 1.5f);
		}
	}
}
