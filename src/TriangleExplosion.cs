/*
 * Breaks this object's mesh into one physics-driven GameObject per triangle, which flies away from
 * a blast point and then disappears. SplitMesh walks each submesh, builds a small mesh around each
 * triangle's centre and launches it. A coroutine on this component destroys each piece and its
 * mesh after a short random delay, while the original renderer is hidden.
 */
using UnityEngine;
using System.Collections;

public class TriangleExplosion : MonoBehaviour
{
    public void SplitMesh(bool destroy, Vector3 explosionPos, float power, float radius)
    {
        Mesh M;
        if (GetComponent<MeshFilter>() != null)
        {
            // Reading .mesh gives this object's own mesh instance; with no MeshFilter, nothing
            // happens.
            M = GetComponent<MeshFilter>().mesh;
        }
        else
        {
            return;
        }

        Material[] sharedMaterials = new Material[0];
        if (GetComponent<MeshRenderer>())
        {
            // Each piece takes the material at its submesh index, so one material per submesh is
            // expected.
            sharedMaterials = GetComponent<MeshRenderer>().materials;
        }

        Vector3[] verts = M.vertices;
        Vector3[] normals = M.normals;
        Vector2[] uvs = M.uv;

        for (int submesh = 0; submesh < M.subMeshCount; submesh++)
        {
            int[] indices = M.GetTriangles(submesh);

            for (int i = 0; i < indices.Length; i += 3)
            {
                Vector3[] newVerts = new Vector3[3];
                Vector3[] newNormals = new Vector3[3];
                Vector2[] newUvs = new Vector2[3];

                Vector3 center = (verts[indices[i + 0]] + verts[indices[i + 1]] + verts[indices[i + 2]]) / 3;

                for (int n = 0; n < 3; n++)
                {
                    int index = indices[i + n];
                    // Shifts the vertices so the triangle's centre becomes the piece's origin; the
                    // GameObject is then placed at that centre in world space.
                    newVerts[n] = verts[index] - center;
                    newUvs[n] = uvs[index];
                    newNormals[n] = normals[index];
                }

                Mesh mesh = new Mesh();
                mesh.vertices = newVerts;
                mesh.normals = newNormals;
                mesh.uv = newUvs;
                mesh.RecalculateBounds();
                // Listing the triangle in both windings makes it visible from either side.
                mesh.triangles = new int[] { 0, 1, 2, 2, 1, 0 };

                GameObject GO = new GameObject("Triangle " + (i / 3));
                GO.transform.localScale = transform.localScale;
                GO.transform.position = transform.TransformPoint(center);
                GO.transform.rotation = transform.rotation;
                GO.AddComponent<MeshRenderer>().material = sharedMaterials[submesh];
                GO.AddComponent<MeshFilter>().sharedMesh = mesh;

                Rigidbody rigidbody = GO.AddComponent<Rigidbody>();
                rigidbody.drag = 0;
                rigidbody.angularDrag = 0;
                // The push varies by 20% either way (power 1200 gives 960 to 1440), and with
                // gravity off the pieces drift.
                rigidbody.AddExplosionForce(Random.Range(power * 0.8f, power * 1.2f), explosionPos, radius);
                rigidbody.AddTorque(Random.insideUnitSphere * power / 5);
                rigidbody.useGravity = false;

                StartCoroutine(DestroyAfterDelay(GO, Random.Range(0.5f, 1f)));
            }
        }

        GetComponent<Renderer>().enabled = false;
        if (destroy)
        {
            // The five-second delay outlasts each piece's lifetime of at most one second, so every
            // coroutine finishes before this object goes.
            Destroy(gameObject, 5.0f);
        }
    }

    IEnumerator DestroyAfterDelay(GameObject go, float delay)
    {
        yield return new WaitForSeconds(delay);
        DestroyImmediate(go.GetComponent<MeshFilter>().sharedMesh, true);
        Destroy(go);
    }
}
