/// <summary>
/// hours is the seconds one hour of the day lasts; TimeSaver sets it from the day length.
/// </summary>
public static class Planet
{
	public static float hours = 60f;
}
