// Part of the stand-in for the Unity engine: terrains as height and splat data (nothing is drawn).
namespace UnityEngine
{
	public partial class Terrain : Behaviour
	{
		public TerrainData terrainData { get; set; }

		/// <summary>The last enabled Terrain on an active object, or null.</summary>
		public static Terrain activeTerrain
		{
			get
			{
				Terrain[] all = Found<Terrain>();
				for (int i = all.Length - 1; i >= 0; i--)
				{
					if (all[i].enabled)
						return all[i];
				}
				return null;
			}
		}
	}

	/// <summary>
	/// Heights 0..1 on a square grid and splat weights per layer, both indexed [y, x] like the
	/// engine's. The splat map takes its layer count from SetAlphamaps.
	/// </summary>
	public partial class TerrainData : Object
	{
		private float[,] m_heights = new float[33, 33];
		private float[,,] m_alphamaps = new float[16, 16, 1];

		/// <summary>Samples per side; setting it clears the heights.</summary>
		public int heightmapResolution { set { m_heights = new float[value, value]; } }

		public int heightmapWidth { get { return m_heights.GetLength(1); } }
		public int heightmapHeight { get { return m_heights.GetLength(0); } }

		public float[,] GetHeights(int xBase, int yBase, int width, int height)
		{
			var result = new float[height, width];
			for (int y = 0; y < height; y++)
			{
				for (int x = 0; x < width; x++)
					result[y, x] = m_heights[yBase + y, xBase + x];
			}
			return result;
		}

		public void SetHeights(int xBase, int yBase, float[,] heights)
		{
			for (int y = 0; y < heights.GetLength(0); y++)
			{
				for (int x = 0; x < heights.GetLength(1); x++)
					m_heights[yBase + y, xBase + x] = Mathf.Clamp01(heights[y, x]);
			}
		}

		/// <summary>Splat samples per side; setting it clears the splat map.</summary>
		public int alphamapResolution { set { m_alphamaps = new float[value, value, alphamapLayers]; } }

		public int alphamapWidth { get { return m_alphamaps.GetLength(1); } }
		public int alphamapHeight { get { return m_alphamaps.GetLength(0); } }
		public int alphamapLayers { get { return m_alphamaps.GetLength(2); } }

		public float[,,] GetAlphamaps(int x, int y, int width, int height)
		{
			var result = new float[height, width, alphamapLayers];
			for (int j = 0; j < height; j++)
			{
				for (int i = 0; i < width; i++)
				{
					for (int l = 0; l < alphamapLayers; l++)
						result[j, i, l] = m_alphamaps[y + j, x + i, l];
				}
			}
			return result;
		}

		public void SetAlphamaps(int x, int y, float[,,] map)
		{
			if (map.GetLength(2) != alphamapLayers)
				m_alphamaps = new float[alphamapHeight, alphamapWidth, map.GetLength(2)];
			for (int j = 0; j < map.GetLength(0); j++)
			{
				for (int i = 0; i < map.GetLength(1); i++)
				{
					for (int l = 0; l < map.GetLength(2); l++)
						m_alphamaps[y + j, x + i, l] = map[j, i, l];
				}
			}
		}
	}
}
