/*
 * Builds a box-shaped obstacle mesh laid along a stretch of track and answers the player's
 * collision queries against it. Configure stores fixed dimensions or AnimationCurves and rebuilds
 * the mesh by sampling a BezierSpline, while ConfigureFake does the same along the local forward
 * axis without a spline. Lateral offset, width and height each come from their curve when that
 * curve is set, evaluated on a 0 to 1 fraction of the wall's length, and otherwise from the stored
 * value. GetLimmits and IsTouchingWall repeat this lookup at the player's distance. Awake must
 * cache the MeshFilter before any mesh is built.
 */
using UnityEngine;

namespace Game.Entities
{
    [RequireComponent(typeof(MeshRenderer))]
    [RequireComponent(typeof(MeshFilter))]
    [ExecuteInEditMode]
    public class Wall : MonoBehaviour
    {
        /// <summary>
        /// Lateral centre of the wall, used only when m_xCurve is null.
        /// </summary>
        private float m_position;
        private float m_startDist;
        private float m_length;
        private float m_height;
        private float m_width;
        private MeshFilter m_meshFilter;
		/// <summary>
		/// When set, this replaces m_position; all three curves take 0 at the wall's start and 1 at
		/// its end.
		/// </summary>
		private AnimationCurve m_xCurve;
		private AnimationCurve m_heightCurve;
		private AnimationCurve m_widthCurve;
        /// <summary>
        /// Spline distance between cross-sections; the fixed-size Configure overwrites it with the
        /// wall height.
        /// </summary>
        [SerializeField, Range(0.01f, 1f)]
        private float precision = 1;

        public float splineStartDist { get => m_startDist; }
        public float splineEndDist { get => m_startDist + m_length; }

        private void Awake()
        {
            m_meshFilter = GetComponent<MeshFilter>();
        }

        private void OnDestroy()
        {
            // Each GenerateMesh call creates a new Mesh and frees the one before it; the last is
            // destroyed here to keep it from outliving the wall.
            DestroyImmediate(m_meshFilter.sharedMesh, true);
        }

        /// <summary>
        /// Clears the curves so that ones left by an earlier call cannot override the new
        /// constants, then samples the spline every wall-height of distance.
        /// </summary>
        public void Configure(float startDist, float length, float height, float width, float position, BezierSpline spline)
        {
            m_startDist = startDist;
            m_length = length;
            m_height = height;
            m_width = width;
            m_position = position;
			m_xCurve = null;
			m_heightCurve = null;
			m_widthCurve = null;
            precision = height;

            GenerateMesh(spline);
        }

		/// <summary>
		/// A curve passed as null falls back to the constant an earlier call left, and precision
		/// keeps its previous value.
		/// </summary>
		public void Configure(float startDist, float length, AnimationCurve xCurve, AnimationCurve heightCurve, AnimationCurve widthCurve, BezierSpline spline)
		{
			m_startDist = startDist;
			m_length = length;
			m_xCurve = xCurve;
			m_heightCurve = heightCurve;
			m_widthCurve = widthCurve;

			GenerateMesh(spline);
		}

		/// <summary>
		/// Without an x curve, the spline-free mesh is a single straight box.
		/// </summary>
		public void ConfigureFake(float startDist, float length, float height, float width, float position)
		{
			m_startDist = startDist;
			m_length = length;
			m_height = height;
			m_width = width;
			m_xCurve = null;
			m_heightCurve = null;
			m_widthCurve = null;
			m_position = position;

			GenerateMesh();
		}

		public void ConfigureFake(float startDist, float length, AnimationCurve xCurve, AnimationCurve heightCurve, AnimationCurve widthCurve)
		{
			m_startDist = startDist;
			m_length = length;
			m_xCurve = xCurve;
			m_heightCurve = heightCurve;
			m_widthCurve = widthCurve;

			GenerateMesh();
		}

		/// <summary>
		/// Returns the left limit, right limit and floor height packed as x, y and z. With a centre
		/// of 0, width 2 and height 1, a player at posX -1.5 and posY 0.5 is beside the wall, so
		/// the right limit drops from 3 to -1. At posY 1.2 and posX 0.3 the player is above it, so
		/// top becomes 1. m_length must be non-zero.
		/// </summary>
		public Vector3 GetLimmits(float posX, float posY, float playerDist)
		{
			float leftLimit = -3f;
			float rightLimit = 3f;
			float top = 0f;

			float alpha = (playerDist - m_startDist) / m_length;

			float x = m_position;
			if (m_xCurve != null)
			{
				x = m_xCurve.Evaluate(alpha);
			}

			float w = m_width;
			if (m_widthCurve != null)
			{
				w = m_widthCurve.Evaluate(alpha);
			}

			float h = m_height;
			if (m_heightCurve != null)
			{
				h = m_heightCurve.Evaluate(alpha);
			}

			// Below the top, the wall only blocks sideways movement toward it; a player exactly at
			// its centre keeps the default limits.
			if (posY < h)
			{
				if (posX < x)
					rightLimit = x - w / 2;
				else if (posX > x)
					leftLimit = x + w / 2;
			}
			else
			{
				if (posX > x - w / 2 && posX < x + w / 2)
					top = h;
			}

			return new Vector3(leftLimit, rightLimit, top);
		}

		/// <summary>
		/// Widens the wall by half of distBetweenBalls on each side. Width 2 and distBetweenBalls 1
		/// give a hit when posX lies within 1.5 of the centre and posY is below the top.
		/// </summary>
		public bool IsTouchingWall(float posX, float posY, float playerDist, float distBetweenBalls)
		{
			float alpha = (playerDist - m_startDist) / m_length;

			float x = m_position;
			if (m_xCurve != null)
			{
				x = m_xCurve.Evaluate(alpha);
			}

			float w = m_width;
			if (m_widthCurve != null)
			{
				w = m_widthCurve.Evaluate(alpha);
			}

			float h = m_height;
			if (m_heightCurve != null)
			{
				h = m_heightCurve.Evaluate(alpha);
			}

			if (posY < h && posX > x - (w + distBetweenBalls) / 2 && posX < x + (w + distBetweenBalls) / 2)
			{
				return true;
			}
			return false;
		}

        public void GenerateMesh(BezierSpline spline)
        {
            int dirCount = 5;
			// steps is the floor of length over precision, plus one, and the last sample is
			// clamped to the end. Length 10 and precision 3 give samples at 0, 3, 6, 9 and 10.
			int steps = (int)(m_length / precision) + 1;

			int vertexCount = (steps + 1) * dirCount + 4;

			Vector3[] verts = new Vector3[vertexCount];
			Vector2[] uvs = new Vector2[vertexCount];
			int[] tri = new int[steps * 6 * dirCount + 6];

			int currVert = 0;
			for (int i = 0; i <= steps; i++)
			{
				///positions
				float dist = Mathf.Min(m_startDist + i * precision, m_startDist + m_length);
				Vector3 origin = spline.GetPointFromDist(dist);
				Vector3 tangeant = spline.GetDirectionFromdist(dist);
				float angle = spline.GetAngleFromdist(dist);
				Vector3 normal = spline.GetNormalFromdist(dist);
				// Rolls the spline normal about the tangent by the bank angle; the cross product
				// then gives the local up direction used for height.
				normal = Quaternion.AngleAxis(angle, tangeant) * normal;
				Vector3 bitangeant = Vector3.Cross(normal, tangeant);

				///uv
				float u = 0.25f;

				///Width and height curve
				float t = Mathf.Min(i * precision, m_length) / m_length;
				float x = m_position;
				if (m_xCurve != null)
				{
					x = m_xCurve.Evaluate(t);
				}
				float w = m_width;
				if (m_widthCurve != null)
				{
					w = m_widthCurve.Evaluate(t);
				}
				float h = m_height;
				if (m_heightCurve != null)
				{
					h = m_heightCurve.Evaluate(t);
				}

				for (int j = 0; j < dirCount; j++)
				{
					// The profile runs from one bottom corner to the top corner above it, across
					// to the opposite top corner, down to the opposite bottom corner and back to
					// the first. The repeated point gives the bottom face its own UV seam.
					float height = (j == 0 || j == 3 || j == 4) ? 0f : h;
					float width = (j == 0 || j == 1 || j == 4) ? -w / 2 : w / 2;

					verts[i * dirCount + j] = origin + bitangeant * height + normal * (width - x);
					uvs[i * dirCount + j] = new Vector2(u, dist);
					// u walks the perimeter (0.25, then plus h, w, h and w) and v is spline
					// distance, so the texture tiles in world units.
					u += (j == 0 || j == 2) ? h : w;

					if (i < steps)
					{
						currVert = (i * dirCount + j) * 6;
						// Each profile edge becomes a quad to the next ring, giving one side, the
						// top, the other side and the bottom.
						if (j < dirCount - 1)
						{
							tri[currVert + 0] = i * dirCount + j;
							tri[currVert + 1] = i * dirCount + j + 1;
							tri[currVert + 2] = (i + 1) * dirCount + j;
							tri[currVert + 3] = i * dirCount + j + 1;
							tri[currVert + 4] = (i + 1) * dirCount + j + 1;
							tri[currVert + 5] = (i + 1) * dirCount + j;
						}
					}
				}
			}

			//faces
			int cap2 = (steps + 1) * dirCount;
			// Copies the start ring's corners into separate vertices so RecalculateNormals keeps
			// the start cap flat instead of blending it with the sides.
			verts[cap2 + 0] = verts[0];
			verts[cap2 + 1] = verts[1];
			verts[cap2 + 2] = verts[2];
			verts[cap2 + 3] = verts[3];
			float x2 = m_position;
			if (m_xCurve != null)
			{
				x2 = m_xCurve.Evaluate(0);
			}
			float w2 = m_width;
			if (m_widthCurve != null)
			{
				w2 = m_widthCurve.Evaluate(0);
			}
			float h2 = m_height;
			if (m_heightCurve != null)
			{
				h2 = m_heightCurve.Evaluate(0);
			}
			uvs[cap2 + 0] = new Vector2(x2 - w2 / 2, 0f);
			uvs[cap2 + 1] = new Vector2(x2 - w2 / 2, h2);
			uvs[cap2 + 2] = new Vector2(x2 + w2 / 2, h2);
			uvs[cap2 + 3] = new Vector2(x2 + w2 / 2, 0f);

			currVert = steps * dirCount * 6;
			tri[currVert + 0] = cap2;
			tri[currVert + 1] = cap2 + 2;
			tri[currVert + 2] = cap2 + 1;
			tri[currVert + 3] = cap2;
			tri[currVert + 4] = cap2 + 3;
			tri[currVert + 5] = cap2 + 2;

			Mesh mesh = new Mesh();
            mesh.name = gameObject.name;
			mesh.vertices = verts;
			mesh.triangles = tri;
			mesh.uv = uvs;
			mesh.RecalculateNormals();
			mesh.RecalculateBounds();
			// Frees the previous mesh before assigning the new one, which OnDestroy frees in turn.
			DestroyImmediate(m_meshFilter.sharedMesh, true);
			m_meshFilter.mesh = mesh;
		}

        /// <summary>
        /// The blast origin sits at the wall's start, a quarter of the wall height up, offset
        /// sideways by the player's position and moved back by one tangent along the track. Power
        /// grows with speed (speed 10 gives 1200), and the radius reaches two units past the wall's
        /// length.
        /// </summary>
        public void Shatter(BezierSpline spline, float playerSpeed, float playerPosX)
        {
            TriangleExplosion te = gameObject.AddComponent<TriangleExplosion>();
            Vector3 bSplinePos = spline.GetPointFromDist(m_startDist);
            Vector3 tangeant = spline.GetDirectionFromdist(m_startDist);
            float angle = spline.GetAngleFromdist(m_startDist);
            Vector3 normal = spline.GetNormalFromdist(m_startDist);
            normal = Quaternion.AngleAxis(angle, tangeant) * normal;
            Vector3 bitangeant = Vector3.Cross(normal, tangeant);

            te.SplitMesh(true, bSplinePos + bitangeant * (m_height / 4) - normal * playerPosX + tangeant * -1, playerSpeed * 120, m_length + 2);
        }

		/// <summary>
		/// Uses a four-point closed profile. With no x curve there is one step, so the two rings
		/// sit at startDist and at startDist plus length; with an x curve it subdivides by
		/// precision like the spline version.
		/// </summary>
		public void GenerateMesh()
		{
            int dirCount = 4;
			int steps = 1;
            
			if (m_xCurve != null)
			{
				steps = (int)(m_length / precision) + 1;
			}

			int vertexCount = (steps + 1) * dirCount + 4;

			Vector3[] verts = new Vector3[vertexCount];
			Vector2[] uvs = new Vector2[vertexCount];
			int[] tri = new int[steps * 6 * dirCount + 6];

			int currVert = 0;
			for (int i = 0; i <= steps; i++)
			{
				///positions
				float dist = m_startDist + i * m_length;
				if (m_xCurve != null)
				{
					dist = Mathf.Min(m_startDist + i * precision, m_startDist + m_length);
				}
                
				///Width and height curve
				float t = (dist - m_startDist) / m_length;
				float x = m_position;
				if (m_xCurve != null)
				{
					x = m_xCurve.Evaluate(t);
				}
				float w = m_width;
				if (m_widthCurve != null)
				{
					w = m_widthCurve.Evaluate(t);
				}
				float h = m_height;
				if (m_heightCurve != null)
				{
					h = m_heightCurve.Evaluate(t);
				}

				///uv
				float u = 0.25f;

				for (int j = 0; j < dirCount; j++)
				{
                    
					float height = (j == 0 || j == 3 || j == 4) ? 0f : h;
					float width = (j == 0 || j == 1 || j == 4) ? -w / 2 : w / 2;

					verts[i * dirCount + j] = (Vector3.forward * dist) + (Vector3.up * height) + (Vector3.left * (width - x));
					uvs[i * dirCount + j] = new Vector2(u, dist);
					u += (j == 0 || j == 2) ? h : w;

                    if (i < steps)
                    {
						currVert = (i * dirCount + j) * 6;
						if (j < dirCount - 1)
						{
							tri[currVert + 0] = i * dirCount + j;
							tri[currVert + 1] = i * dirCount + j + 1;
							tri[currVert + 2] = (i + 1) * dirCount + j;
							tri[currVert + 3] = i * dirCount + j + 1;
							tri[currVert + 4] = (i + 1) * dirCount + j + 1;
							tri[currVert + 5] = (i + 1) * dirCount + j;
						}
						else if (dirCount > 2 )
						{
							tri[currVert + 0] = i * dirCount + j;
							tri[currVert + 1] = i * dirCount;
							tri[currVert + 2] = (i + 1) * dirCount + j;
							tri[currVert + 3] = i * dirCount ;
							tri[currVert + 4] = (i + 1) * dirCount ;
							tri[currVert + 5] = (i + 1) * dirCount + j;
						}
					}
				}
			}

            //faces
			currVert = steps * dirCount * 6;
			// These cap triangles use the first ring's own vertices, so their normals are averaged
			// with the adjacent sides.
			tri[currVert + 0] = 0;
			tri[currVert + 1] = 2;
			tri[currVert + 2] = 1;
			tri[currVert + 3] = 0;
			tri[currVert + 4] = 3;
			tri[currVert + 5] = 2;

			int cap2 = (steps + 1) * dirCount;
			verts[cap2 + 0] = verts[0];
			verts[cap2 + 1] = verts[1];
			verts[cap2 + 2] = verts[2];
			verts[cap2 + 3] = verts[3];
			float x2 = m_position;
			if (m_xCurve != null)
			{
				x2 = m_xCurve.Evaluate(0);
			}
			float w2 = m_width;
			if (m_widthCurve != null)
			{
				w2 = m_widthCurve.Evaluate(0);
			}
			float h2 = m_height;
			if (m_heightCurve != null)
			{
				h2 = m_heightCurve.Evaluate(0);
			}
			uvs[cap2 + 0] = new Vector2(x2 - w2 / 2, 0f);
			uvs[cap2 + 1] = new Vector2(x2 - w2 / 2, h2);
			uvs[cap2 + 2] = new Vector2(x2 + w2 / 2, h2);
			uvs[cap2 + 3] = new Vector2(x2 + w2 / 2, 0f);

            Mesh mesh = new Mesh();
            mesh.name = gameObject.name;
			mesh.vertices = verts;
			mesh.triangles = tri;
			mesh.uv = uvs;
			mesh.RecalculateNormals();
			mesh.RecalculateBounds();
			DestroyImmediate(m_meshFilter.sharedMesh, true);
			m_meshFilter.mesh = mesh;
		}
	}
}
