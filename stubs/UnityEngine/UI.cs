// Part of the stand-in for the Unity engine: UI graphics and their vertex streams (nothing is drawn).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public partial struct UIVertex
	{
		public Vector3 position;
		public Color32 color;
		public Vector2 uv0;

		public static UIVertex simpleVert = new UIVertex { color = new Color32(255, 255, 255, 255) };
	}
}

namespace UnityEngine.UI
{
	/// <summary>A triangle list built by a Graphic; kept for reading.</summary>
	public partial class VertexHelper
	{
		readonly List<UIVertex> m_vertices = new List<UIVertex>();
		readonly List<int> m_indices = new List<int>();

		public int currentVertCount { get { return m_vertices.Count; } }
		public int currentIndexCount { get { return m_indices.Count; } }

		public void Clear()
		{
			m_vertices.Clear();
			m_indices.Clear();
		}

		public void AddUIVertexStream(List<UIVertex> verts, List<int> indices)
		{
			int start = m_vertices.Count;
			m_vertices.AddRange(verts);
			foreach (var i in indices) m_indices.Add(start + i);
		}

		public void PopulateUIVertex(ref UIVertex vertex, int i) { vertex = m_vertices[i]; }
	}

	/// <summary>Rebuilt by the player loop (OnPopulateMesh) in each frame it is active, enabled and dirty.</summary>
	public abstract partial class Graphic : MonoBehaviour
	{
		Color m_color = Color.white;
		Material m_material;
		[NonSerialized] internal bool m_dirty = true;
		[NonSerialized] readonly VertexHelper m_vertexHelper = new VertexHelper();

		/// <summary>What the last rebuild produced.</summary>
		public VertexHelper vertexHelper { get { return m_vertexHelper; } }

		public Color color { get { return m_color; } set { m_color = value; m_dirty = true; } }
		public virtual Material material { get { return m_material; } set { m_material = value; m_dirty = true; } }
		public virtual Material materialForRendering { get { return material; } }
		public virtual void SetMaterialDirty() { m_dirty = true; }
		protected virtual void OnDestroy() { }

		protected virtual void OnPopulateMesh(VertexHelper vh) { vh.Clear(); }

		internal void Rebuild() { Messages.Call(() => OnPopulateMesh(m_vertexHelper)); }
	}
}
