/// <summary>
/// One season's weather: wind, cloud cover, the cover from which it rains or snows, and the fog chance.
/// </summary>
[System.Serializable]
public class WeatherSettings
{
	public float WindSpeedMin = 10.0f;
	public float WindSpeedMax = 30.0f;

	public float CloudCoverMin = 0.0f;			// above 1 is heavy cover
	public float CloudCoverMax = 1.5f;
	public float PrecipitationThreshold = 1.0f;	// rain or snow from this cover up

	public float ChanceOfFog = 0.3f;			// 0..1
}
