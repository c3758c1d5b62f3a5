using UnityEngine;

/// <summary>
/// Day and night hours, the star blocker and the thought timing.
/// </summary>
[CreateAssetMenu]
public class GlobalSettings : ScriptableObject
{
	public float DayBeginHour = 6.0f;
	public float NightBeginHour = 18.0f;
	public AnimationCurve StarBlockerCurve;		// star blocking over the hour 0..24

	public float ForceZenAfterPlaytimeHours = 10.0f;

	public int WeatherThoughtCountMin = 2;		// weather thoughts before a zen one
	public int WeatherThoughtCountMax = 4;

	public float ThoughtTimerMin = 60.0f;		// seconds until the next idle thought
	public float ThoughtTimerMax = 180.0f;

	public int GetWeatherThoughtCount()
	{
		return Random.Range(WeatherThoughtCountMin, WeatherThoughtCountMax + 1);
	}

	public float GetThoughtTimer()
	{
		return Random.Range(ThoughtTimerMin, ThoughtTimerMax);
	}
}
