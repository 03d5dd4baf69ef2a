// A stand-in for the Unity engine's graphics types: they hold their data and draw nothing. Meshes
// keep their arrays and compute normals, renderers copy their material on the first read of
// material, animators and particle systems keep the last values set. No rendering, animation or
// particles happen.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Mesh : Object
	{
		Vector3[] m_vertices = new Vector3[0];
		Vector3[] m_normals = new Vector3[0];
		Vector2[] m_uv = new Vector2[0];
		int[] m_triangles = new int[0];

		public Vector3[] vertices { get => (Vector3[])m_vertices.Clone(); set => m_vertices = (Vector3[])value.Clone(); }
		public Vector3[] normals { get => (Vector3[])m_normals.Clone(); set => m_normals = (Vector3[])value.Clone(); }
		public Vector2[] uv { get => (Vector2[])m_uv.Clone(); set => m_uv = (Vector2[])value.Clone(); }
		public int[] triangles { get => (int[])m_triangles.Clone(); set => m_triangles = (int[])value.Clone(); }
		public int subMeshCount => 1;

		public int[] GetTriangles(int submesh)
		{
			return triangles;
		}

		/// <summary>
		/// Each vertex takes the sum of the faces around it, weighted by their area, normalised.
		/// </summary>
		public void RecalculateNormals()
		{
			Vector3[] normals = new Vector3[m_vertices.Length];
			for (int i = 0; i + 2 < m_triangles.Length; i += 3)
			{
				int a = m_triangles[i];
				int b = m_triangles[i + 1];
				int c = m_triangles[i + 2];
				Vector3 face = Vector3.Cross(m_vertices[b] - m_vertices[a], m_vertices[c] - m_vertices[a]);
				normals[a] += face;
				normals[b] += face;
				normals[c] += face;
			}
			for (int i = 0; i < normals.Length; i++)
			{
				normals[i] = normals[i].normalized;
			}
			m_normals = normals;
		}

		public void RecalculateBounds()
		{
		}
	}

	public sealed class MeshFilter : Component
	{
		public Mesh sharedMesh { get; set; }
		public Mesh mesh { get => sharedMesh; set => sharedMesh = value; }
	}

	public class Renderer : Component
	{
		Material m_sharedMaterial;
		[NonSerialized]
		Material m_instance;

		public bool enabled { get; set; } = true;

		public Material sharedMaterial
		{
			get => m_sharedMaterial;
			set
			{
				m_sharedMaterial = value;
				m_instance = null;
			}
		}

		/// <summary>
		/// The first read makes this renderer its own copy of the shared material.
		/// </summary>
		public Material material
		{
			get
			{
				if (m_instance is null && m_sharedMaterial is not null)
				{
					m_instance = new Material(m_sharedMaterial);
					m_sharedMaterial = m_instance;
				}
				return m_instance;
			}
			set => sharedMaterial = value;
		}

		public Material[] materials => new[] { material };
	}

	public sealed class MeshRenderer : Renderer
	{
	}

	public sealed class Material : Object
	{
		readonly Dictionary<string, Color> m_colors = new Dictionary<string, Color>();

		public Texture mainTexture { get; set; }

		public Material()
		{
		}

		public Material(Material source)
		{
			name = source.name + " (Instance)";
			mainTexture = source.mainTexture;
			m_colors = new Dictionary<string, Color>(source.m_colors);
		}

		public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }

		public void SetColor(string name, Color value)
		{
			m_colors[name] = value;
		}

		Color GetColor(string name)
		{
			return m_colors.TryGetValue(name, out Color value) ? value : Color.white;
		}
	}

	public class Texture : Object
	{
	}

	public sealed class Sprite : Object
	{
	}

	/// <summary>
	/// Keeps the parameters set; a trigger reads as true once set.
	/// </summary>
	public sealed class Animator : Behaviour
	{
		readonly Dictionary<string, bool> m_parameters = new Dictionary<string, bool>();

		public void SetTrigger(string name)
		{
			m_parameters[name] = true;
		}

		public void SetBool(string name, bool value)
		{
			m_parameters[name] = value;
		}

		public bool GetBool(string name)
		{
			return m_parameters.TryGetValue(name, out bool value) && value;
		}
	}

	public sealed class ParticleSystem : Component
	{
		bool m_emissionEnabled = true;
		float m_rateOverTime = 10f;

		public EmissionModule emission => new EmissionModule(this);

		/// <summary>
		/// Writes through to its particle system, as Unity's modules do.
		/// </summary>
		public struct EmissionModule
		{
			readonly ParticleSystem m_system;

			internal EmissionModule(ParticleSystem system)
			{
				m_system = system;
			}

			public bool enabled { get => m_system.m_emissionEnabled; set => m_system.m_emissionEnabled = value; }
			public MinMaxCurve rateOverTime { get => m_system.m_rateOverTime; set => m_system.m_rateOverTime = value.constant; }
		}

		public struct MinMaxCurve
		{
			public float constant;

			public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve { constant = constant };
		}
	}

	public static class RenderSettings
	{
		public static Color ambientGroundColor { get; set; }
		public static Color ambientEquatorColor { get; set; }
	}

	public static class Gizmos
	{
		public static Color color { get; set; }

		public static void DrawLine(Vector3 from, Vector3 to)
		{
		}
	}
}
