using UnityEngine;

/// <summary>
/// Moves the sky's hour: a whole day takes DayLengthInMinutes at the music time scale.
/// </summary>
public class TimeSaver : MonoBehaviour
{
	public static TimeSaver instance { get; private set; }

	[SerializeField] TOD_Sky Sky;

	public float DayLengthInMinutes = 24.0f;

	public float Hour
	{
		get { return Sky.Cycle.Hour; }
		set { Sky.Cycle.Hour = value; }
	}

	void Awake()
	{
		instance = this;
		OnDeserialized();
	}

	void OnDestroy()
	{
		instance = null;
	}

	/// <summary>
	/// Applies a changed DayLengthInMinutes: Planet.hours is the seconds one hour lasts.
	/// </summary>
	public void OnDeserialized()
	{
		Planet.hours = DayLengthInMinutes * 60.0f / 24.0f;
	}

	void Update()
	{
		Hour = (Hour + Time.deltaTime * Music.timeScale * 24.0f / (DayLengthInMinutes * 60.0f)) % 24.0f;
	}
}
