/*
 * Builds and owns a ramp mesh that rises from zero to a given height over a span of spline
 * distance, and reports the limits for a point crossing it. Configure lays the mesh along a
 * BezierSpline, sampling it every precision units. ConfigureFake builds one straight segment along
 * world Z without a spline. Both store the span first, which GetLimmits and the distance
 * properties read. The component also runs in edit mode, and the mesh it creates is destroyed with
 * it.
 */
using UnityEngine;
using System;

namespace Game.Entities
{
    [RequireComponent(typeof(MeshRenderer), typeof(MeshFilter))]
    [ExecuteInEditMode]
    public class Slope : MonoBehaviour
    {
        /// <summary>
        /// Fetched in Awake; each generate call replaces its sharedMesh, and OnDestroy destroys it.
        /// </summary>
        MeshFilter m_meshFilter;
        /// <summary>
        /// Spline distance between mesh rows, so smaller values give more rows.
        /// </summary>
        [SerializeField, Range(0.01f, 1f)]
        float precision = 1f;

        private float m_position;
        private float m_startDist;
        private float m_length;
        private float m_height;
        private float m_width;

        public float splineStartDist {
            get {
                return m_startDist;
            }
        }
        public float splineEndDist {
            get {
                return m_startDist + m_length;
            }
        }

        private void Awake()
        {
            m_meshFilter = GetComponent<MeshFilter>();
        }

        private void OnDestroy()
        {
            // The true argument lets DestroyImmediate remove the mesh even when it counts as an
            // asset.
            DestroyImmediate(m_meshFilter.sharedMesh, true);
        }

        public void Configure(float startDist, float length, float height, float width, float position, BezierSpline spline)
        {
            m_startDist = startDist;
            m_length = length;
            m_height = height;
            m_width = width;
            m_position = position;

            GenerateMesh(spline);
        }

        public void ConfigureFake(float startDist, float length, float height, float width, float position)
        {
            m_startDist = startDist;
            m_length = length;
            m_height = height;
            m_width = width;
            m_position = position;

            GenerateMesh();
        }

        /// <summary>
        /// The ramp's height rises linearly with distance into it, since diff is the fraction
        /// covered; with startDist 10, length 20 and height 2, a player at 15 sees yPosition 0.5. A
        /// point beside the ramp and below that height gets max or min at the ramp edge, and
        /// otherwise the floor becomes yPosition.
        /// </summary>
        public Vector3 GetLimmits(float posX, float posY, float playerDist)
        {
            float min = -3f;
            float max = 3f;
            float height = 0f;

            float diff = (playerDist - m_startDist) / m_length;

            float yPosition = diff * m_height;

            if (posX < m_position - m_width / 2f && posY < yPosition) {
                max = m_position - m_width / 2f;
            } else if (posX > m_position + m_width / 2f && posY < yPosition) {
                min = m_position + m_width / 2f;
            } else {
                height = yPosition;
            }

            return new Vector3(min, max, height);
        }

        public void GenerateMesh(BezierSpline spline)
        {
            int sizeX = 4;
            // One row every precision units plus one, with the last clamped to the slope's end.
            // Example: length 5 and precision 1 give sizeZ 6, so seven rows at 0 to 5, the last
            // two both at 5.
            int sizeZ = (int)(m_length / precision) + 1;
            // Four vertices per row, and six indices per vertex for each gap between rows.
            int vCount = (sizeZ + 1) * sizeX;
            int iCount = sizeZ * 6 * sizeX;

            Vector3[] vertice = new Vector3[vCount];
            Vector2[] uv = new Vector2[vCount];
            int[] indice = new int[iCount];

            int currentIndice = 0;

            for (int i = 0; i <= sizeZ; i++)
            {
                float currentDist = Mathf.Min(m_startDist + i * precision, m_startDist + m_length);

                Vector3 centralPoint = spline.GetPointFromDist(currentDist);
                Vector3 direction = spline.GetDirectionFromdist(currentDist);
                float angle = spline.GetAngleFromdist(currentDist);
                Vector3 normal = spline.GetNormalFromdist(currentDist);

                normal = Quaternion.AngleAxis(angle, direction) * normal;

                Vector3 localPosY = Vector3.Cross(normal, direction);

                // Height grows linearly from zero to m_height at the last row.
                float currentHeight = m_height * Mathf.Min(i * precision, m_length) / m_length;

                for (int j = 0; j < sizeX; j++)
                {
                    // Vertices 0 and 3 stay on the ground and 1 and 2 are raised, so each row is a
                    // closed box profile: left wall, top, right wall and bottom.
                    float heightCoef = (j == 0 || j == 3) ? 0f : currentHeight;
                    float widthCoef = (j == 0 || j == 1) ? -m_width / 2 : m_width / 2;

                    // The sideways offset runs along the rolled normal, shifted by -m_position. UV
                    // x goes from 0 to 1 across the four vertices, and UV y is the spline
                    // distance.
                    vertice[i * sizeX + j] = centralPoint + localPosY * heightCoef + normal * (widthCoef - m_position);
                    uv[i * sizeX + j] = new Vector2((float)j / (sizeX - 1), currentDist);

                    if (i < sizeZ)
                    {
                        // Each vertex owns six index slots for two triangles joining it to the
                        // next vertex and the row after; the last vertex wraps to the first,
                        // closing the profile.
                        currentIndice = (i * sizeX + j) * 6;

                        if (j < sizeX - 1)
                        {
                            indice[currentIndice] = i * sizeX + j;
                            indice[currentIndice + 1] = i * sizeX + j + 1;
                            indice[currentIndice + 2] = (i + 1) * sizeX + j;

                            indice[currentIndice + 3] = i * sizeX + j + 1;
                            indice[currentIndice + 4] = (i + 1) * sizeX + j + 1;
                            indice[currentIndice + 5] = (i + 1) * sizeX + j;
                        } else {
                            if (sizeX > 2)
                            {
                                indice[currentIndice] = i * sizeX + j;
                                indice[currentIndice + 1] = i * sizeX;
                                indice[currentIndice + 2] = (i + 1) * sizeX + j;

                                indice[currentIndice + 3] = i * sizeX;
                                indice[currentIndice + 4] = (i + 1) * sizeX;
                                indice[currentIndice + 5] = (i + 1) * sizeX + j;
                            }
                        }
                    }
                }
            }

            // A new mesh on each call; the previous sharedMesh is destroyed when it is replaced.
            Mesh mesh = new Mesh();

            mesh.name = gameObject.name;
            mesh.vertices = vertice;
            mesh.triangles = indice;
            mesh.uv = uv;
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();

            DestroyImmediate(m_meshFilter.sharedMesh, true);
            m_meshFilter.sharedMesh = mesh;
        }

        /// <summary>
        /// Straight variant with no spline: sideways offsets run along Vector3.left, and the same
        /// box profile is built between two rows.
        /// </summary>
        public void GenerateMesh()
        {
            int sizeX = 4;
            int sizeZ = 1;
            int vCount = (sizeZ + 1) * sizeX;
            int iCount = sizeZ * 6 * sizeX;

            Vector3[] vertice = new Vector3[vCount];
            Vector2[] uv = new Vector2[vCount];
            int[] triangles = new int[iCount];

            int currentIndice = 0;

            for (int i = 0; i <= sizeZ; i++)
            {
                // With sizeZ 1, i is 0 or 1, so the rows sit at startDist and startDist + length,
                // with heights 0 and m_height.
                float currentDist = m_startDist + i * m_length;

                float currentHeight = m_height * i;

                for (int j = 0; j < sizeX; j++)
                {
                    float heightCoef = (j == 0 || j == 3) ? 0f : currentHeight;
                    float widthCoef = (j == 0 || j == 1) ? -m_width / 2 : m_width / 2;

                    vertice[i * sizeX + j] = Vector3.forward * currentDist + Vector3.up * heightCoef + Vector3.left * (widthCoef - m_position);
                    uv[i * sizeX + j] = new Vector2((float)j / (sizeX - 1), currentDist);

                    if (i < sizeZ)
                    {
                        currentIndice = (i * sizeX + j) * 6;

                        if (j < sizeX - 1)
                        {
                            triangles[currentIndice] = i * sizeX + j;
                            triangles[currentIndice + 1] = i * sizeX + j + 1;
                            triangles[currentIndice + 2] = (i + 1) * sizeX + j;

                            triangles[currentIndice + 3] = i * sizeX + j + 1;
                            triangles[currentIndice + 4] = (i + 1) * sizeX + j + 1;
                            triangles[currentIndice + 5] = (i + 1) * sizeX + j;
                        }
                        else
                        {
                            if (sizeX > 2)
                            {
                                triangles[currentIndice] = i * sizeX + j;
                                triangles[currentIndice + 1] = i * sizeX;
                                triangles[currentIndice + 2] = (i + 1) * sizeX + j;

                                triangles[currentIndice + 3] = i * sizeX;
                                triangles[currentIndice + 4] = (i + 1) * sizeX;
                                triangles[currentIndice + 5] = (i + 1) * sizeX + j;
                            }
                        }
                    }
                }
            }

            Mesh mesh = new Mesh();

            mesh.name = gameObject.name;
            mesh.vertices = vertice;
            mesh.triangles = triangles;
            mesh.uv = uv;
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();

            DestroyImmediate(m_meshFilter.sharedMesh, true);
            m_meshFilter.sharedMesh = mesh;
        }
    }
}
