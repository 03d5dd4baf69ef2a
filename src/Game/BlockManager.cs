/*
 * Builds and runs an endless track: a spline road is extended ahead of the player and trimmed
 * behind, obstacle patterns are picked by weighted random and laid out along it, and each fixed
 * step clamps the player against the obstacles it overlaps. Setup must run first, because Stop and
 * the generators read the player's speed. Stop clears all spawned objects, rebuilds the road and
 * lays the first patterns; FixedUpdate does nothing until Play. Generation advances one shared
 * cursor, m_lastDist; each complete block line the player passes adds one more pattern, with an
 * arch after every third such call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using static Game.GameConfig;
using static Game.GameConfig.GameSettings.LevelDesign;
using Game.Entities;

namespace Game
{
	public class BlockManager : MonoBehaviour
	{
	    
        #region Members

		/// <summary>
		/// Road path that obstacles are placed on; m_lastDist and every obstacle's dist are lengths
		/// measured along it, not world coordinates.
		/// </summary>
		[SerializeField]
	    private BezierSpline m_spline;
		/// <summary>
		/// Recoloured by SetColor with the exact road band colour.
		/// </summary>
		[SerializeField]
		private Material m_roadMaterial;
		/// <summary>
		/// Recoloured by SetColor with a hue-shifted, fully saturated, semi-transparent version of
		/// the road colour.
		/// </summary>
		[SerializeField]
		private Material m_wallMaterial;

		private Player m_player;

		/// <summary>
		/// Spline distance where the next pattern or arch will be placed; Addthings and
		/// GenerateNextArch advance it, and Stop sets it to 15.
		/// </summary>
		private float m_lastDist;
		private bool m_playing;
		/// <summary>
		/// Counts Addthings calls, not patterns, so Addthings(2) adds only one; it decides when an
		/// arch is inserted.
		/// </summary>
		private int m_patternCount;
		/// <summary>
		/// Number of arches crossed since Stop; taken modulo the band count, it picks the road
		/// colour and the next arch's label.
		/// </summary>
		private int m_currentArchID;

        /// <summary>
        /// Rebuilt every FixedUpdate from -3, 3 and 0; each overlapping obstacle can only raise x,
        /// lower y and raise z, so the tightest bounds win.
        /// </summary>
        private Vector3 m_limits;

		private float m_ColorTime;

		/// <summary>
		/// Partial block lines only constrain the player; unlike complete ones, passing them lays
		/// no new pattern.
		/// </summary>
		private List<BlockLine> m_blockLines = new List<BlockLine>();
		/// <summary>
		/// Passing each of these (10 units past its dist) triggers Addthings(1), which paces
		/// generation.
		/// </summary>
		private List<BlockLine> m_completeBlockLines = new List<BlockLine>();
		private List<Life> m_lives = new List<Life>();
		private List<Wall> m_walls = new List<Wall>();
		/// <summary>
		/// Touching one kills the player, or shatters it when the player is invincible.
		/// </summary>
		private List<Wall> m_deathWalls = new List<Wall>();
		private List<Slope> m_slopes = new List<Slope>();

		private List<Arch> m_archs = new List<Arch>();

		/// <summary>
		/// Up to three most recent patterns, oldest first, kept out of the next pick when enough
		/// alternatives exist.
		/// </summary>
		private List<ObstacleDesign> m_lastPatterns = new List<ObstacleDesign>(); 

		/// <summary>
		/// Receives the new level number, one above m_currentArchID after it is incremented.
		/// </summary>
		public Action<int> onLevelChanged;

		#endregion
		
		#region Accessors
		public int currentArchID
		{
			get
			{
				return m_currentArchID;
			}
		}
		#endregion

		#region Methods

		/// <summary>
		/// Set player.
		/// </summary>
		/// <param name="player">Player.</param>
		public void Setup(Player player)
        {
            m_player = player;
			// Stop must follow the assignment: it generates road and patterns, which read
			// m_player.speed.
			Stop();
        }
		
		/// <summary>
		/// Play this instance.
		/// </summary>
		public void Play()
		{
			// Only gates FixedUpdate; nothing is rebuilt here.
			m_playing = true;
		}

		/// <summary>
		/// Pause this instance.
		/// </summary>
		public void Pause()
		{
			// Freezes generation and collision checks but leaves spawned objects and running
			// coroutines alone.
			m_playing = false;
		}

		/// <summary>
		/// Stop this instance.
		/// </summary>
		public void Stop()
		{
			m_playing = false;

			// Every spawned object is destroyed before the lists are cleared, so nothing from the
			// previous run stays in the scene.
			for (int i = 0; i < m_lives.Count; ++i)
			{
				Destroy(m_lives[i].gameObject);
			}
			for (int i = 0; i < m_blockLines.Count; ++i)
			{
				Destroy(m_blockLines[i].gameObject);
			}
			for (int i = 0; i < m_completeBlockLines.Count; ++i)
			{
				Destroy(m_completeBlockLines[i].gameObject);
			}
			for (int i = 0; i < m_walls.Count; ++i)
			{
				Destroy(m_walls[i].gameObject);
			}
			for (int i = 0; i < m_deathWalls.Count; ++i)
			{
				Destroy(m_deathWalls[i].gameObject);
			}
			for (int i = 0; i < m_slopes.Count; ++i)
			{
				Destroy(m_slopes[i].gameObject);
			}
			for (int i = 0; i < m_archs.Count; ++i)
			{
				Destroy(m_archs[i].gameObject);
			}

			m_lives.Clear();
			m_blockLines.Clear();
			m_completeBlockLines.Clear();

			m_walls.Clear();
			m_deathWalls.Clear();
			m_slopes.Clear();
			m_archs.Clear();

			// Without this, the first pick after a restart would still avoid the previous run's
			// last patterns.
			m_lastPatterns.Clear();

			// The spline is reset, then extended one curve at a time until it is at least 1000
			// long, so patterns placed next have road under them.
			m_spline.Reset(5f);
			m_lastDist = 15f;

			while(m_spline.TotalLength < 1000f)
			{
				GenerateNextSpline();
			}

			m_currentArchID = 0;
			// Zeroed before the first patterns too, so a restart's stale count places no arch here.
			m_patternCount = 0;

			// Lays two patterns starting at distance 15, as one Addthings call.
			Addthings(2);

			m_ColorTime = 0f;
			m_patternCount = 0;

			// The road starts on the first band, matching m_currentArchID of 0.
			SetColor(GameManager.config.game.road.colorsBands[0]);
		}

		/// <summary>
		/// Change the skin of the lifes in the level.
		/// </summary>
		public void ChangeSkin()
		{
			// The prefab is changed too, so lives instantiated later already carry the selected
			// skin.
			GameManager.assets.lifePrefab.SetSkin(GameManager.assets.skinMaterials[GameManager.datas.selectedSkinId]);

			for (int i = 0; i < m_lives.Count; ++i)
			{
				m_lives[i].SetSkin(GameManager.assets.skinMaterials[GameManager.datas.selectedSkinId]);
			}
		}

		/// <summary>
		/// Checks the walls.
		/// </summary>
        private void CheckWalls()
        {
			// The loop stops at the first wall whose start is still ahead, so it treats the list
			// as ordered by start distance.
			int i = 0;
            while (i < m_walls.Count && m_player.splineDist > m_walls[i].splineStartDist)
            {
                // A wall still counts for distBetweenBalls past its end. Example: end 40,
                // distBetweenBalls 1.5, player at 41 is still limited.
                if (m_player.splineDist <= m_walls[i].splineEndDist + m_player.distBetweenBalls)
                {
                    Vector3 limits = m_walls[i].GetLimmits(m_player.posX, m_player.posY, m_player.splineDist);

                    if (limits.x > m_limits.x) { m_limits.x = limits.x; }
                    if (limits.y < m_limits.y) { m_limits.y = limits.y; }
                    if (limits.z > m_limits.z) { m_limits.z = limits.z; }

					++i;
                }
                else if (m_walls[i].splineEndDist < (m_player.splineDist - 10f))
                {
					// Only walls more than 10 behind the player are destroyed; i stays put because
					// RemoveAt shifts the next wall into slot i.
					Destroy(m_walls[i].gameObject);
					m_walls.RemoveAt(i);
                }
				else
				{
					++i;
				}
            }
        }

		/// <summary>
		/// Checks the death walls.
		/// </summary>
        private void CheckDeathWalls()
        {
            int i = 0;
            while (i < m_deathWalls.Count && m_player.splineDist > m_deathWalls[i].splineStartDist)
            {
                if (m_player.splineDist <= m_deathWalls[i].splineEndDist + m_player.distBetweenBalls)
                {
					// Unlike ordinary walls, a death wall imposes no limits; it only kills or
					// shatters on contact.
					if (m_deathWalls[i].IsTouchingWall(m_player.posX, m_player.posY, m_player.splineDist, m_player.distBetweenBalls))
					{
						if (m_player.invincible)
						{
							// When invincible, the wall shatters and leaves the list instead of
							// killing the player.
							m_deathWalls[i].Shatter(m_spline, m_player.speed, m_player.posX);
							m_deathWalls.RemoveAt(i);
						}
						else
						{
							m_player.Kill();
						}
						// At most one death-wall contact is handled per step; later walls wait for
						// the next FixedUpdate.
						return;
					}
					else
					{
						++i;
					}
                }
                else if (m_deathWalls[i].splineEndDist < (m_player.splineDist - 10f))
				{
					Destroy(m_deathWalls[i].gameObject);
					m_deathWalls.RemoveAt(i);
                }
				else
				{
					++i;
				}
            }
        }

		/// <summary>
		/// Checks the slopes.
		/// </summary>
        private void CheckSlopes()
        {
            int i = 0;
            while (i < m_slopes.Count && m_player.splineDist > m_slopes[i].splineStartDist)
            {
                // Slopes get no distBetweenBalls tolerance: they stop counting exactly at their
                // end distance.
                if (m_player.splineDist <= m_slopes[i].splineEndDist)
                {
                    Vector3 limits = m_slopes[i].GetLimmits(m_player.posX, m_player.posY, m_player.splineDist);

                    if (limits.x > m_limits.x) { m_limits.x = limits.x; }
                    if (limits.y < m_limits.y) { m_limits.y = limits.y; }
                    if (limits.z > m_limits.z) { m_limits.z = limits.z; }

					++i;
                }
                else if (m_slopes[i].splineEndDist < (m_player.splineDist - 10f))
                {
					Destroy(m_slopes[i].gameObject);
					m_slopes.RemoveAt(i);
                }
                else
                {
                    ++i;
                }
            }
        }

		/// <summary>
		/// Checks the blocks.
		/// </summary>
        private void CheckBlocks()
        {
			int i = 0;
			// Block lines are never removed here; FixedUpdate drops them once the player is 10
			// past them.
			while (i < m_completeBlockLines.Count && m_player.splineDist > m_completeBlockLines[i].dist)
			{
				// A line limits the player from its dist to 0.5 plus distBetweenBalls beyond it.
				// Example: dist 100, distBetweenBalls 1 gives the window (100, 101.5].
				if (m_player.splineDist <= m_completeBlockLines[i].dist + 0.5f + m_player.distBetweenBalls)
				{
					Vector3 limits = m_completeBlockLines[i].GetLimmits(m_player.posX, m_player.posY);

					if (limits.x > m_limits.x) { m_limits.x = limits.x; }
					if (limits.y < m_limits.y) { m_limits.y = limits.y; }
					if (limits.z > m_limits.z) { m_limits.z = limits.z; }
				}

				++i;
			}

			i = 0;
			// Same rule as above for partial lines, which come from a separate list.
			while (i < m_blockLines.Count && m_player.splineDist > m_blockLines[i].dist)
			{
				if (m_player.splineDist <= m_blockLines[i].dist + 0.5f + m_player.distBetweenBalls)
				{
					Vector3 limits = m_blockLines[i].GetLimmits(m_player.posX, m_player.posY);

					if (limits.x > m_limits.x) { m_limits.x = limits.x; }
					if (limits.y < m_limits.y) { m_limits.y = limits.y; }
					if (limits.z > m_limits.z) { m_limits.z = limits.z; }
				}

				++i;
			}
        }

		/// <summary>
		/// Gets the color.
		/// </summary>
		/// <returns>The color.</returns>
		/// <param name="value">Value.</param>
		private Color GetColor(float value)
		{
			// Maps a time value onto the band cycle, blending each band into the next and wrapping
			// the last back to the first.
			float timePerBand = GameManager.config.game.road.timePerBand;
			float timeCycle = timePerBand * GameManager.config.game.road.colorsBands.Count;

			if (value <= 0)
			{
				return GameManager.config.game.road.colorsBands[0];
			}
			else if (value > timeCycle)
			{
				// Drops whole cycles. Example: timePerBand 10 and 4 bands give a cycle of 40, and
				// 57 becomes 17.
				value -= (int)(value / timeCycle) * timeCycle;
			}

			// Continuing the example, 17 gives band 1, blended toward band 2.
			int band1 = (int)(value / timePerBand);
		
			int band2 = band1 + 1;
			if (band2 >= GameManager.config.game.road.colorsBands.Count) { band2 = 0; }

			Color color1 = GameManager.config.game.road.colorsBands[band1];
			Color color2 = GameManager.config.game.road.colorsBands[band2];

			// The remainder inside the band becomes the blend factor: 17 gives 7, so 0.7 of the
			// way from band 1 to band 2.
			if (value > timePerBand)
			{
				value -= (int)(value / timePerBand) * timePerBand;
			}

			return Color.Lerp(color1, color2, value / timePerBand);
		}

		/// <summary>
		/// Sets the color of The road and walls.
		/// </summary>
		/// <param name="color">Color.</param>
		private void SetColor(Color color)
		{
			// The road takes the given colour unchanged; each later colour keeps its hue but gets
			// fixed saturation and value.
			m_roadMaterial.color = color;

			float H, S, V;
			Color.RGBToHSV(color, out H, out S, out V);
			S = 0.289f;
			V = 0.7f;
			color = Color.HSVToRGB(H, S, V);
			RenderSettings.ambientGroundColor = color;

			// This reads back the ground colour, so the hue carries through the chain unchanged.
			Color.RGBToHSV(color, out H, out S, out V);
			S = 0.193f;
			V = 0.9f;
			color = Color.HSVToRGB(H, S, V);
			RenderSettings.ambientEquatorColor = color;
			
			Color.RGBToHSV(color, out H, out S, out V);
			// Shifts the hue by 0.06 and wraps. Example: H 0.97 gives 97 + 6 = 103, then 3, so
			// 0.03. Truncation rounds the hue down to hundredths.
			H = ((int)(H * 100f + 6f) % 100) / 100f;
			S = 1f;
			V = 1f;
			color = Color.HSVToRGB(H, S, V);
			// Walls are drawn at 65% opacity.
			color.a = 0.65f;
			m_wallMaterial.color = color;
		}

		/// <summary>
		/// Changes the color of the road, going from startColor to endColor on the 'duration' and slowing the time.
		/// </summary>
		/// <returns>The color.</returns>
		/// <param name="startColorID">Start color identifier.</param>
		/// <param name="endColorID">End color identifier.</param>
		/// <param name="duration">Duration.</param>
		private IEnumerator ChangeColor(int startColorID, int endColorID, float duration)
		{
			// Coroutine started when an arch is crossed: it slows time while blending the road
			// from one band to the next, then restores normal speed.
			Color startColor = GameManager.config.game.road.colorsBands[startColorID];
			Color endColor = GameManager.config.game.road.colorsBands[endColorID];

			float time = 0;
			while (time < duration)
			{
				// Time scale drops by 5 per real second and stops at 0.2, so reaching the floor
				// takes 0.16 real seconds.
				if (Time.timeScale > 0.2f)
				{
					Time.timeScale -= Time.unscaledDeltaTime * 5f;
					if (Time.timeScale < 0.2f)
					{
						Time.timeScale = 0.2f;
					}
					// fixedDeltaTime scales with timeScale so physics keeps stepping at the same
					// rate in real time during the slowdown.
					Time.fixedDeltaTime = 0.02f * Time.timeScale;
				}
	
				// Unscaled time keeps the colour blend and the ramps to their real-time length
				// whatever the time scale.
				time += Time.unscaledDeltaTime;
				// Color.Lerp clamps t to 0..1, so with the duration of 1 used by FixedUpdate the
				// blend finishes as the loop ends.
				SetColor(Color.Lerp(startColor, endColor, time));
				yield return null;
			}
			// Ramps back up at the same rate of 5 per real second.
			while (Time.timeScale < 1f)
			{
				Time.timeScale += Time.unscaledDeltaTime * 5f;
				Time.fixedDeltaTime = 0.02f * Time.timeScale;
				yield return null;
			}

			// The final assignments snap both values exactly to normal, since the last ramp step
			// can overshoot 1.
			Time.fixedDeltaTime = 0.02f;
			Time.timeScale = 1f;
		}

		#endregion



		#region Game Methods

		/// <summary>
		/// Raises the fixed update event.
		/// </summary>
		private void FixedUpdate()
		{
			// Nothing advances when paused, stopped or after the player dies.
			if (m_playing && !m_player.isDead)
			{
				// Start from the widest bounds; the Check methods below only tighten them.
				m_limits.x = -3f;
				m_limits.y = 3f;
				m_limits.z = 0f;

				// Ratio of current speed to base speed; lookahead, spacing and display distances
				// grow with it.
				float speedMultiplier = m_player.speed / GameManager.config.game.player.baseSpeed;

				// -- Check if we still have enough road infront of us
				if (m_player.splineDist > m_spline.TotalLength - 1000 * speedMultiplier)
				{
					// Keeps at least 1000 × speedMultiplier of road ahead, adding at most one
					// curve per step.
					GenerateNextSpline();
				}

				// -- Check the arch
				if (m_archs.Count > 0 && m_player.splineDist > m_archs[0].dist - 0.5f)
				{
					// An arch fires once the player is within 0.5 of it, and only the nearest arch
					// is tested.
					int count = GameManager.config.game.road.colorsBands.Count;
					// Arguments are evaluated left to right, so the first uses the old ID and the
					// second the incremented one. Example: 4 bands and ID 3 blend band 3 into band
					// 0.
					StartCoroutine(ChangeColor(m_currentArchID % count, (m_currentArchID += 1) % count, 1f));

					// Shatter glass
					m_archs[0].Shatter(m_spline, m_player.speed, m_player.posX);
					// The arch object is destroyed two seconds later, giving Shatter's pieces time
					// to fly apart.
					Destroy(m_archs[0].gameObject, 2);

					m_archs.RemoveAt(0);
					
					// Big speed boost for the second level
					if (m_currentArchID == 1)
					{
						// Only the crossing that takes the ID from 0 to 1 triggers the speed
						// effect.
						m_player.ActivateSpeedEffect();
					}

					if (onLevelChanged != null)
					{
						// The listener gets the new ID plus one. Example: crossing the first arch
						// makes the ID 1 and sends 2.
						onLevelChanged(m_currentArchID + 1);
					}
				}

				// -- Check the objects
				CheckDeathWalls();
				CheckWalls();
				CheckBlocks();
				CheckSlopes();
				
				// -- Show the values of the nearby lifes
				float lifeShowDist = 10f * speedMultiplier;
				// Shows values within 10 × speedMultiplier ahead; the loop stops at the first life
				// out of range, so lives are taken as ordered by distance.
				for (int i = 0; i < m_lives.Count && m_lives[i].dist < m_player.splineDist + lifeShowDist; ++i)
				{
					m_lives[i].ShowValue();
				}

				// -- Check the lifes
				float destroyDist = 10f;
				// Only the oldest life is checked and removed, at most one per step.
				if (m_lives.Count > 0 && m_player.splineDist > m_lives[0].dist + destroyDist)
				{
					Destroy(m_lives[0].gameObject);
					m_lives.RemoveAt(0);
				}

				// -- Check the block lines
				if (m_blockLines.Count > 0 && m_player.splineDist > m_blockLines[0].dist + destroyDist)
				{
					// The three-second delay keeps the line visible behind the player before it
					// disappears.
					Destroy(m_blockLines[0].gameObject, 3f);
					m_blockLines.RemoveAt(0);
				}
				if (m_completeBlockLines.Count > 0 && m_player.splineDist > m_completeBlockLines[0].dist + destroyDist)
				{
					Destroy(m_completeBlockLines[0].gameObject, 3f);
					m_completeBlockLines.RemoveAt(0);
					// Each complete line passed lays exactly one more pattern at m_lastDist, so
					// the track stays a fixed number of patterns ahead.
					Addthings(1);
				}

				// -- Send limits to player
				m_player.SetLimits(m_limits.x, m_limits.y, m_limits.z);
				
                // -- Check the spline count
				if (m_player.splineDist > m_spline.FirstCurveEndDist + destroyDist * 2f)
				{
	                // A curve is dropped once the player is 20 past its end, after all the lookups
	                // above that read it this step.
	                m_spline.RemoveFirstCurve();
				}
			}
		}
		#endregion

		#region LevelGeneration
		
		/// <summary>
		/// Generates the next spline curve.
		/// </summary>
		private void GenerateNextSpline()
		{
			// The new curve starts at the current end of the road, in the end direction, so the
			// joint has no gap.
			Vector3 lastPoint = m_spline.GetPointFromDist(m_spline.TotalLength);
			Vector3 lastDirection = m_spline.GetDirectionFromdist(m_spline.TotalLength);
			
			// Scaled by 0.8 on top of the speed ratio: at base speed every length here is 80% of
			// its range.
			float speedMultiplier = m_player.speed / GameManager.config.game.player.baseSpeed * 0.8f;

			Vector3 nextBase1 = lastPoint + lastDirection * UnityEngine.Random.Range(25f, 35f) * speedMultiplier;

			// Horizontal vector perpendicular to the travel direction, used to turn left or right.
			Vector3 normal = Vector3.Cross(lastDirection, Vector3.up);
			// The integer Random.Range excludes its upper bound, so it returns -2 or -1, and dir
			// becomes -1 or 1: a left or right turn of 30 × multiplier.
			float dir = (UnityEngine.Random.Range(-2, 0) + 1.5f) * 2f;

			// The end point is 40–55 ahead, 30 to the side and up to 20 up or down, all scaled by
			// the multiplier.
			Vector3 nextPoint = lastPoint + (lastDirection * UnityEngine.Random.Range(40f, 55f) + normal * dir * 30f + Vector3.up * UnityEngine.Random.Range(-20f, 20f)) * speedMultiplier;
			
			Vector3 nextBase2 = nextBase1;

			// The length of the path through the guide point approximates the curve length for
			// spacing the control points.
			float length = Vector3.Distance(lastPoint, nextBase1) + Vector3.Distance(nextBase1, nextPoint);
			// The first control point stays on the line of lastDirection, which keeps the tangent
			// continuous at the joint, a third of the length out.
			nextBase1 = lastPoint + (nextBase1 - lastPoint).normalized * length / 3f;
			nextBase2 = nextPoint + (nextBase2 - nextPoint).normalized * length / 3f;

			float angle = UnityEngine.Random.Range(dir * 15f, dir * 30f) * speedMultiplier;

			// Adds the curve with both control points and the new end point.
			m_spline.AddCurveAtEnd(nextBase1, nextBase2, nextPoint, 0);
		}

		/// <summary>
		/// Generates the next arch.
		/// </summary>
		private void GenerateNextArch()
		{
			float speedMultiplier = m_player.speed / GameManager.config.game.player.baseSpeed;
			// The arch sits 10 × multiplier past the cursor, and the cursor then moves 20 ×
			// multiplier, centring the arch in an empty gap.
			float dist = m_lastDist + 10f * speedMultiplier;

			Vector3 point = m_spline.GetPointInWorldFromdist(dist);
			Vector3 direction = m_spline.GetDirectionFromdist(dist);
			float angle = m_spline.GetAngleFromdist(dist);
			
			Vector3 normal = m_spline.GetNormalFromdist(dist);
			// Rolls the spline normal by the spline's bank angle around the travel direction; the
			// same frame is built in AddBlockLine and AddLife.
			normal = Quaternion.AngleAxis(angle, direction) * normal;
			
			Vector3 localPosX = Vector3.Cross(normal, direction);
			
			// The arch faces along the road, with the banked side axis as its up.
			Quaternion rot = Quaternion.LookRotation(direction, localPosX);

			Arch arch = Instantiate(GameManager.assets.archPrefab, point, rot);
			// Tinted and labelled with the band and level one past the current ID, which are the
			// ones reached when it is crossed.
			arch.Configure(GameManager.config.game.road.colorsBands[(m_currentArchID + 1) % GameManager.config.game.road.colorsBands.Count], m_currentArchID + 1, dist);
			m_archs.Add(arch);

			m_lastDist += 20f * speedMultiplier;
		}

		/// <summary>
		/// Instanciate the 'count' next blocklines.
		/// </summary>
		/// <param name="count">Count.</param>
		private void Addthings(int count)
		{
			// Read once per call, so all patterns of this call use the same spacing.
			float speedMultiplier = m_player.speed / GameManager.config.game.player.baseSpeed;

			for (int i = 0; i < count; i++)
			{
				// Get all the available patterns
				List<ObstacleDesign> availables = GameManager.config.game.levelDesign.GetLDs(m_lastDist);
				// Recent patterns are excluded only if something would remain; otherwise the full
				// list stays available.
				if (availables.Count > m_lastPatterns.Count)
				{
					for (int j = 0; j < m_lastPatterns.Count; ++j)
					{
						availables.Remove(m_lastPatterns[j]);
					}
				}

				// Compute the weight
				int totalWeight = 0;
				// Cumulative weights with a leading 0. Example: weights 3, 1, 2 give 0, 3, 4, 6.
				int[] weightDist = new int[availables.Count + 1];
				weightDist[0] = 0;
				for (int j = 0; j < availables.Count; ++j)
				{
					totalWeight += availables[j].weight;
					weightDist[j+1] = totalWeight;
				}

				// The integer Range excludes 6, so in the example id is 0 to 5; id 3 falls in [3,
				// 4) and picks the second pattern.
				int id = UnityEngine.Random.Range(0, totalWeight);
				int currentId = -1;
				for (int j = 0; j < availables.Count && currentId < 0; ++j)
				{
					if (id >= weightDist[j] && id < weightDist[j + 1])
					{
						currentId = j;
					}
				}

				ObstacleDesign pattern = availables[currentId];

				// Create the pattern
				AddPattern(m_lastDist, pattern, speedMultiplier);

				// Update the last patterns list
				m_lastPatterns.Add(pattern);
				// Keeps only the last three patterns.
				if (m_lastPatterns.Count > 3)
				{
					m_lastPatterns.RemoveAt(0);
				}

				// The next pattern starts right after this one, its length stretched by the speed
				// ratio.
				m_lastDist += pattern.lenght * speedMultiplier;
			}


			// Counted once per call, whatever count is.
			++m_patternCount;
			// Counts 2, 5, 8 and so on place an arch, so one arch follows every third call, after
			// that call's patterns.
			if (m_patternCount % 3 == 2)
			{
				GenerateNextArch();
			}
		}

		private void AddPattern(float dist, ObstacleDesign pattern, float speedMultiplier)
		{
			for(int i = 0; i < pattern.elements.Count; ++i)
			{
				ObstacleDesign.Element element = pattern.elements[i];
				// A chance of 0 means always present; otherwise an integer 0–99 must fall below
				// it. Example: 30 gives a 30% spawn rate.
				if (element.presenceChance == 0 || UnityEngine.Random.Range(0, 100) < element.presenceChance)
				{
					// Element offsets scale with speed, so a pattern stretches along the road as
					// the player speeds up.
					float elementDist = dist + element.dist * speedMultiplier;

					switch (element.type)
					{
						case ObstacleDesign.Element.ElementType.Life:
							AddLife(element, elementDist);
							break;
						
						case ObstacleDesign.Element.ElementType.Wall:
							if (element.useCurves)
							{
								AddWall(elementDist, element.lenght * speedMultiplier, element.heightCurve, element.widthCurve, element.positionCurve);
							}
							else
							{
								AddWall(elementDist, element.lenght * speedMultiplier, element.height, element.width, element.positionX);
							}
							break;
						
						case ObstacleDesign.Element.ElementType.DeathWall:
							if (element.useCurves)
							{
								AddDeathWall(elementDist, element.lenght * speedMultiplier, element.heightCurve, element.widthCurve, element.positionCurve);
							}
							else
							{
								AddDeathWall(elementDist, element.lenght, element.height, element.width, element.positionX);
							}
							break;

						case ObstacleDesign.Element.ElementType.BlockLine:
							AddBlockLine(elementDist, element.blockInfos, element.completeBlockLine);
							break;

						case ObstacleDesign.Element.ElementType.Slope:
							AddSlope(elementDist, element.lenght * speedMultiplier, element.height, element.width, element.positionX);
							break;

						default:
							break;
					}
				}
			}
		}

		/// <summary>
		/// Instanciate a blockline, near where it has to go.
		/// </summary>
		/// <param name="dist">where it has to go.</param>
		/// <param name="blockInfos">the infos for the blocks.</param>
		/// <param name="complete">is the blockLine complete.</param>
		private void AddBlockLine(float dist, ObstacleDesign.Element.BlocInfo[] blockInfos, bool complete)
		{
			// The same banked frame as GenerateNextArch orients the line across the road.
			Vector3 point = m_spline.GetPointInWorldFromdist(dist);
			Vector3 direction = m_spline.GetDirectionFromdist(dist);
			float angle = m_spline.GetAngleFromdist(dist);

			Vector3 normal = m_spline.GetNormalFromdist(dist);
			normal = Quaternion.AngleAxis(angle, direction) * normal;

			Vector3 localPosY = Vector3.Cross(normal, direction);
			
			Quaternion rot = Quaternion.LookRotation(direction, localPosY);

			BlockLine blockLine = Instantiate(GameManager.assets.blockLinePrefab, point, rot);
			// Receives the player's current life, which blocks can use to size their own life.
			blockLine.Configure(dist, m_player.life, blockInfos, GameManager.config.game.blocks.levelsPerBand, GameManager.config.game.blocks.colorsBands);

			// The list it goes into decides whether passing it lays new patterns.
			if (complete)
			{
				m_completeBlockLines.Add(blockLine);
			}
			else
			{
				m_blockLines.Add(blockLine);
			}
		}

		/// <summary>
		/// Adds the wall.
		/// </summary>
		/// <param name="dist">Distance.</param>
		/// <param name="lenght">Lenght.</param>
		/// <param name="height">Height.</param>
		/// <param name="width">Width.</param>
		/// <param name="position">Position.</param>
		private void AddWall(float dist, float lenght, float height, float width, float position)
		{
			Wall wall = Instantiate(GameManager.assets.wallPrefab);
			// The wall starts 0.5 later and is 0.5 shorter than the pattern asks.
			wall.Configure(dist + 0.5f, lenght - 0.5f, height, width, position, m_spline);
			m_walls.Add(wall);
		}

		/// <summary>
		/// Adds the wall.
		/// </summary>
		/// <param name="dist">Distance.</param>
		/// <param name="lenght">Lenght.</param>
		/// <param name="height">Curve height.</param>
		/// <param name="width">Curve width.</param>
		/// <param name="position">Curve position.</param>
		private void AddWall(float dist, float lenght, AnimationCurve height, AnimationCurve width, AnimationCurve position)
		{
			Wall wall = Instantiate(GameManager.assets.wallPrefab);
			// This Configure overload takes the curves in position, height, width order, unlike
			// this method's parameters.
			wall.Configure(dist + 0.5f, lenght - 0.5f, position, height, width, m_spline);
			m_walls.Add(wall);
		}

		/// <summary>
		/// Adds a deathWall.
		/// </summary>
		/// <param name="dist">Distance.</param>
		/// <param name="lenght">Lenght.</param>
		/// <param name="height">Height.</param>
		/// <param name="width">Width.</param>
		/// <param name="position">Position.</param>
		private void AddDeathWall(float dist, float lenght, float height, float width, float position)
		{
			Wall wall = Instantiate(GameManager.assets.deathWallPrefab);
			// Death walls take the pattern distance and length without the 0.5 adjustment ordinary
			// walls get.
			wall.Configure(dist, lenght, height, width, position, m_spline);
			m_deathWalls.Add(wall);
		}
		
		/// <summary>
		/// Adds a deathwall.
		/// </summary>
		/// <param name="dist">Dist.</param>
		/// <param name="lenght">Lenght.</param>
		/// <param name="height">Curve height.</param>
		/// <param name="width">Curve width.</param>
		/// <param name="position">Curve position.</param>
		private void AddDeathWall (float dist, float lenght, AnimationCurve height, AnimationCurve width, AnimationCurve position)
		{
			Wall wall = Instantiate(GameManager.assets.deathWallPrefab);
			wall.Configure(dist, lenght, position, height, width, m_spline);
			m_deathWalls.Add(wall);
		}

		/// <summary>
		/// Adds a slope.
		/// </summary>
		/// <param name="dist">Dist.</param>
		/// <param name="lenght">Lenght.</param>
		/// <param name="height">Height.</param>
		/// <param name="width">Width.</param>
		/// <param name="position">Position.</param>
		private void AddSlope(float dist, float lenght, float height, float width, float position)
		{
			Slope slope = Instantiate(GameManager.assets.slopePrefab);
			slope.Configure(dist, lenght, height, width, position, m_spline);
			m_slopes.Add(slope);
		}

		/// <summary>
		/// Adds the life.
		/// </summary>
		/// <param name="element">Element.</param>
		/// <param name="dist">Distance.</param>
		private void AddLife(ObstacleDesign.Element element, float dist)
		{
			Vector3 point = m_spline.GetPointInWorldFromdist(dist);
			Vector3 direction = m_spline.GetDirectionFromdist(dist);
			float angle = m_spline.GetAngleFromdist(dist);

			Vector3 normal = m_spline.GetNormalFromdist(dist);
			normal = Quaternion.AngleAxis(angle, direction) * normal;
			
			Vector3 localPosY = Vector3.Cross(normal, direction);
			
			Quaternion rot = Quaternion.LookRotation(direction, localPosY);

			// The life is offset sideways by -positionX along the banked normal and raised by
			// height along the side axis.
			Life life = Instantiate(GameManager.assets.lifePrefab, point + normal * -element.positionX + localPosY * element.height, rot);
			life.Configure(element, dist);

			m_lives.Add(life);
		}

		#endregion
	}
}
