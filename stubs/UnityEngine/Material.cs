// Part of the stand-in for the Unity engine: materials, property blocks and shader properties (nothing draws).
using System.Collections.Generic;

namespace UnityEngine
{
	public partial class Shader : Object
	{
		private static readonly Dictionary<string, int> s_ids = new Dictionary<string, int>();

		/// <summary>A shader of that name (there is no shader code here).</summary>
		public static Shader Find(string name) { return new Shader { name = name }; }

		/// <summary>The same number for the same name.</summary>
		public static int PropertyToID(string name)
		{
			lock (s_ids)
			{
				if (!s_ids.TryGetValue(name, out int id))
					s_ids[name] = id = s_ids.Count + 1;
				return id;
			}
		}

		// Nothing draws, so the globals (and material textures) go nowhere.
		public static void SetGlobalVector(int nameID, Vector4 value) { }
		public static void SetGlobalColor(int nameID, Color value) { }
	}

	public partial class Material : Object
	{
		public Material(Shader shader) { }

		public void SetFloat(int nameID, float value) { }
		public void SetTexture(int nameID, Texture value) { }
	}

	/// <summary>Per-renderer values; Renderer.SetPropertyBlock copies them.</summary>
	public partial class MaterialPropertyBlock
	{
		private Dictionary<int, float> m_floats = new Dictionary<int, float>();

		public void SetFloat(int nameID, float value) { m_floats[nameID] = value; }
		public float GetFloat(int nameID) { return m_floats.TryGetValue(nameID, out float v) ? v : 0f; }
	}
}
