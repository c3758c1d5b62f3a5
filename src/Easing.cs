using UnityEngine;

/// <summary>
/// Penner easing curves: t is the time, b the start value, c the change and d the duration.
/// </summary>
public static class Easing
{
	public static class Linear
	{
		public static float easeNone(float t, float b, float c, float d)
		{
			return c * t / d + b;
		}
	}

	public static class Expo
	{
		public static float easeIn(float t, float b, float c, float d)
		{
			return t == 0f ? b : c * Mathf.Pow(2f, 10f * (t / d - 1f)) + b;
		}

		public static float easeOut(float t, float b, float c, float d)
		{
			return t == d ? b + c : c * (1f - Mathf.Pow(2f, -10f * t / d)) + b;
		}

		public static float easeInOut(float t, float b, float c, float d)
		{
			if (t == 0f)
			{
				return b;
			}
			if (t == d)
			{
				return b + c;
			}
			t /= d / 2f;
			if (t < 1f)
			{
				return c / 2f * Mathf.Pow(2f, 10f * (t - 1f)) + b;
			}
			return c / 2f * (2f - Mathf.Pow(2f, -10f * (t - 1f))) + b;
		}
	}
}
