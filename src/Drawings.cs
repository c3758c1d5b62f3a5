using UnityEngine;

public static class Drawings
{
	/// <summary>
	/// The mean of n draws of Random.value: 0..1, gathering toward 0.5 as n grows.
	/// </summary>
	public static float RandomValue(int n)
	{
		float sum = 0f;
		for (int i = 0; i < n; i++)
		{
			sum += Random.value;
		}
		return sum / n;
	}
}
