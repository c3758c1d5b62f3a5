using UnityEngine;

/// <summary>
/// Spring, summer, autumn and winter, each DaysPerSeason days long, counted in the same scaled seconds
/// as the hour.
/// </summary>
public class Seasons : MonoBehaviour
{
	public static Seasons instance { get; private set; }

	public float DaysPerSeason = 2.0f;

	/// <summary>
	/// Scaled seconds since the first spring began.
	/// </summary>
	public float time;

	float seasons { get { return time / (DaysPerSeason * TimeSaver.instance.DayLengthInMinutes * 60.0f); } }

	public Season current { get { return (Season)((int)seasons % 4); } }
	public float currentSeasonProgress { get { return seasons % 1.0f; } }
	public int cycles { get { return (int)seasons / 4; } }

	void Awake()
	{
		instance = this;
	}

	void OnDestroy()
	{
		instance = null;
	}

	void Update()
	{
		time += Time.deltaTime * Music.timeScale;
	}
}
