// Part of the stand-in for the Unity engine: meshes and the component that holds one.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Vertex data and one triangle list. Getters hand out copies; missing channels read as empty
	/// arrays. The arrays are never changed in place, so copies share them safely.
	/// </summary>
	public partial class Mesh : Object
	{
		private Vector3[] m_vertices = new Vector3[0];
		private Vector3[] m_normals;
		private Vector2[] m_uv;
		private Vector2[] m_uv2;
		private Color[] m_colors;
		private int[] m_triangles = new int[0];
		private Bounds m_bounds;

		public Vector3[] vertices { get { return Copy(m_vertices); } set { m_vertices = Copy(value); } }
		public Vector3[] normals { get { return Copy(m_normals); } set { m_normals = Copy(value); } }
		public Vector2[] uv { get { return Copy(m_uv); } set { m_uv = Copy(value); } }
		public Vector2[] uv2 { get { return Copy(m_uv2); } set { m_uv2 = Copy(value); } }
		public Color[] colors { get { return Copy(m_colors); } set { m_colors = Copy(value); } }

		/// <summary>Setting the triangles also recalculates the bounds.</summary>
		public int[] triangles
		{
			get { return Copy(m_triangles); }
			set
			{
				m_triangles = Copy(value);
				if (m_vertices.Length == 0)
				{
					m_bounds = new Bounds();
					return;
				}
				Vector3 min = m_vertices[0], max = m_vertices[0];
				foreach (Vector3 v in m_vertices)
				{
					min = Vector3.Min(min, v);
					max = Vector3.Max(max, v);
				}
				m_bounds = new Bounds((min + max) * 0.5f, max - min);
			}
		}

		public Bounds bounds { get { return m_bounds; } set { m_bounds = value; } }

		public int vertexCount { get { return m_vertices.Length; } }

		public uint GetIndexCount(int submesh) { return (uint)m_triangles.Length; }

		public void GetTriangles(List<int> triangles, int submesh)
		{
			triangles.Clear();
			triangles.AddRange(m_triangles);
		}

		public void GetColors(List<Color> colors)
		{
			colors.Clear();
			if (m_colors != null)
				colors.AddRange(m_colors);
		}

		/// <summary>Each vertex gets the sum of its triangles' face normals weighted by their area.</summary>
		public void RecalculateNormals()
		{
			var normals = new Vector3[m_vertices.Length];
			for (int i = 0; i + 2 < m_triangles.Length; i += 3)
			{
				int a = m_triangles[i], b = m_triangles[i + 1], c = m_triangles[i + 2];
				Vector3 n = Vector3.Cross(m_vertices[b] - m_vertices[a], m_vertices[c] - m_vertices[a]);
				normals[a] += n;
				normals[b] += n;
				normals[c] += n;
			}
			for (int i = 0; i < normals.Length; i++)
				normals[i] = normals[i].normalized;
			m_normals = normals;
		}

		internal Vector3[] sharedVertices { get { return m_vertices; } }
		internal int[] sharedTriangles { get { return m_triangles; } }

		internal Mesh Clone()
		{
			return new Mesh
			{
				name = name + " Instance",
				m_vertices = m_vertices, m_normals = m_normals, m_uv = m_uv, m_uv2 = m_uv2,
				m_colors = m_colors, m_triangles = m_triangles, m_bounds = m_bounds
			};
		}

		private static T[] Copy<T>(T[] array)
		{
			return array == null ? new T[0] : (T[])array.Clone();
		}
	}

	/// <summary>
	/// Holds the mesh a renderer draws. <c>mesh</c> is the filter's own instance: the first read
	/// copies an assigned sharedMesh, and every later read returns that same object.
	/// </summary>
	public partial class MeshFilter : Component
	{
		private Mesh m_mesh;
		// Not copied by Instantiate, so a clone makes its own instance too.
		[NonSerialized] private bool m_ownsMesh;

		public Mesh sharedMesh
		{
			get { return m_mesh; }
			set
			{
				m_mesh = value;
				m_ownsMesh = false;
			}
		}

		public Mesh mesh
		{
			get
			{
				if (!m_ownsMesh && m_mesh != null)
				{
					m_mesh = m_mesh.Clone();
					m_ownsMesh = true;
				}
				return m_mesh;
			}
			set
			{
				m_mesh = value;
				m_ownsMesh = true;
			}
		}
	}
}
