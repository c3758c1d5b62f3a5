// Stands in for the Terrain Toolkit package: a small replacement that works on the heights and splat map of the Terrain on its object.
using UnityEngine;

public class TerrainToolkit : MonoBehaviour
{
	public delegate void GeneratorProgress(float percentComplete);

	/// <summary>
	/// A progress callback for callers that show none. It does nothing, so any thread may call it.
	/// </summary>
	public static void dummyGeneratorProgress(float percentComplete)
	{
	}

	/// <summary>
	/// Blends octaves of Perlin noise into the heights: blend 0 keeps them, 1 replaces them.
	/// Frequency counts noise features across the terrain; amplitude is the weight kept per octave.
	/// </summary>
	public void PerlinGenerator(int frequency, float amplitude, int octaves, float blend)
	{
		TerrainData data = GetComponent<Terrain>().terrainData;
		int w = data.heightmapWidth;
		int h = data.heightmapHeight;
		float[,] heights = data.GetHeights(0, 0, w, h);
		float offsetX = Random.value * 100f;
		float offsetY = Random.value * 100f;

		for (int y = 0; y < h; y++)
		{
			for (int x = 0; x < w; x++)
			{
				float sum = 0f, total = 0f, weight = 1f, f = frequency;
				for (int o = 0; o < octaves; o++)
				{
					sum += weight * Mathf.PerlinNoise(offsetX + f * x / w, offsetY + f * y / h);
					total += weight;
					weight *= amplitude;
					f *= 2f;
				}
				heights[y, x] = Mathf.Lerp(heights[y, x], Mathf.Clamp01(sum / total), blend);
			}
		}
		data.SetHeights(0, 0, heights);
	}

	/// <summary>
	/// Moves material downhill from every point steeper than minSlope toward its four neighbours.
	/// Slopes are in degrees, measured as if the terrain were as wide as it is high (so are
	/// TextureTerrain's). blend 0 keeps the old heights, 1 takes the eroded ones.
	/// </summary>
	public void FastThermalErosion(int iterations, float minSlope, float blend)
	{
		TerrainData data = GetComponent<Terrain>().terrainData;
		int w = data.heightmapWidth;
		int h = data.heightmapHeight;
		float[,] heights = data.GetHeights(0, 0, w, h);
		float[,] eroded = (float[,])heights.Clone();
		float talus = System.MathF.Tan(minSlope * System.MathF.PI / 180f) / (w - 1);

		for (int i = 0; i < iterations; i++)
		{
			for (int y = 0; y < h; y++)
			{
				for (int x = 0; x < w; x++)
				{
					for (int n = 0; n < 4; n++)
					{
						int nx = x + (n == 0 ? 1 : n == 1 ? -1 : 0);
						int ny = y + (n == 2 ? 1 : n == 3 ? -1 : 0);
						if (nx < 0 || ny < 0 || nx >= w || ny >= h)
						{
							continue;
						}
						float excess = eroded[y, x] - eroded[ny, nx] - talus;
						if (excess > 0f)
						{
							eroded[y, x] -= excess * 0.25f;
							eroded[ny, nx] += excess * 0.25f;
						}
					}
				}
			}
		}

		for (int y = 0; y < h; y++)
		{
			for (int x = 0; x < w; x++)
			{
				heights[y, x] = Mathf.Lerp(heights[y, x], eroded[y, x], blend);
			}
		}
		data.SetHeights(0, 0, heights);
	}

	/// <summary>
	/// Writes the splat map. textures[0] covers slopes: none below slopeStops[0] degrees, fully
	/// from slopeStops[1]. The rest share what is left by height (0..1), from low to high, each
	/// pair of heightStops blending one texture into the next; e.g. stops 0.01, 0.04, 0.4, 0.6
	/// give the second texture up to 0.01, the third from 0.04 to 0.4, the fourth from 0.6 up.
	/// The weights of each point sum to 1.
	/// </summary>
	public void TextureTerrain(float[] slopeStops, float[] heightStops, Texture2D[] textures)
	{
		TerrainData data = GetComponent<Terrain>().terrainData;
		int w = data.heightmapWidth;
		int h = data.heightmapHeight;
		float[,] heights = data.GetHeights(0, 0, w, h);
		int aw = data.alphamapWidth;
		int ah = data.alphamapHeight;
		float[,,] splat = new float[ah, aw, textures.Length];

		for (int ay = 0; ay < ah; ay++)
		{
			for (int ax = 0; ax < aw; ax++)
			{
				int x = ax * w / aw;
				int y = ay * h / ah;
				int x0 = Mathf.Max(x - 1, 0), x1 = Mathf.Min(x + 1, w - 1);
				int y0 = Mathf.Max(y - 1, 0), y1 = Mathf.Min(y + 1, h - 1);
				float gx = (heights[y, x1] - heights[y, x0]) / (x1 - x0) * (w - 1);
				float gy = (heights[y1, x] - heights[y0, x]) / (y1 - y0) * (h - 1);
				float slope = System.MathF.Atan(System.MathF.Sqrt(gx * gx + gy * gy)) * 180f / System.MathF.PI;

				float steep = Mathf.Clamp01((slope - slopeStops[0]) / (slopeStops[1] - slopeStops[0]));
				splat[ay, ax, 0] = steep;
				// The share of the height textures from index i upward.
				float fromHere = 1f;
				for (int i = 1; i < textures.Length; i++)
				{
					float above = 0f;
					if (i < textures.Length - 1)
					{
						float lo = heightStops[2 * i - 2], hi = heightStops[2 * i - 1];
						above = Mathf.Clamp01((heights[y, x] - lo) / (hi - lo));
					}
					splat[ay, ax, i] = (1f - steep) * (fromHere - above);
					fromHere = above;
				}
			}
		}
		data.SetAlphamaps(0, 0, splat);
	}
}
