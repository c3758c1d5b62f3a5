using System.Collections.Generic;
using UnityEngine;

public static class CoolStuff
{
	/// <summary>
	/// True while the camera shakes.
	/// </summary>
	public static bool isShaking;

	/// <summary>
	/// Maps v from one range to another, unclamped; either range may be reversed.
	/// </summary>
	public static float Map(float v, float inMin, float inMax, float outMin, float outMax)
	{
		return outMin + (v - inMin) * (outMax - outMin) / (inMax - inMin);
	}

	public static T Any<T>(IList<T> list)
	{
		return list[Random.Range(0, list.Count)];
	}

	public static void Shuffle<T>(T[] array)
	{
		for (int i = array.Length - 1; i > 0; i--)
		{
			int j = Random.Range(0, i + 1);
			T swap = array[i];
			array[i] = array[j];
			array[j] = swap;
		}
	}

	/// <summary>
	/// Unclamped, so t outside 0..1 goes past a or b.
	/// </summary>
	public static Vector3 Lerp(Vector3 a, Vector3 b, float t)
	{
		return a + (b - a) * t;
	}

	/// <summary>
	/// Fills map with noise 0..1 at a random offset. frequency counts the features across the map.
	/// </summary>
	public static float[,] generatePerlin(float[,] map, Vector2 size, int octaves, int frequency, float amplitude, TerrainToolkit.GeneratorProgress progress)
	{
		float offset = Random.value * 100f;
		for (int x = 0; x < (int)size.x; x++)
		{
			for (int y = 0; y < (int)size.y; y++)
			{
				map[x, y] = Perlin(offset + x / size.x, offset + y / size.y, octaves, frequency, amplitude);
			}
			progress((x + 1) / size.x);
		}
		return map;
	}

	/// <summary>
	/// Noise 0..1 at a cell of a 512-cell span, the size of the callers' noise maps. Uses no
	/// shared state, so worker threads may call it.
	/// </summary>
	public static float getPerlin(int x, int y, int octaves, int frequency, float amplitude)
	{
		return Perlin(x / 512f, y / 512f, octaves, frequency, amplitude);
	}

	/// <summary>
	/// Octaves double the frequency, each weighted amplitude times the one before.
	/// </summary>
	private static float Perlin(float x, float y, int octaves, int frequency, float amplitude)
	{
		float sum = 0f, total = 0f, weight = 1f, f = frequency;
		for (int o = 0; o < octaves; o++)
		{
			sum += weight * Mathf.PerlinNoise(x * f, y * f);
			total += weight;
			weight *= amplitude;
			f *= 2f;
		}
		return Mathf.Clamp01(sum / total);
	}
}
