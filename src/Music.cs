/// <summary>
/// The game speed of the world, apart from Time.timeScale; 0 stops it.
/// </summary>
public static class Music
{
	public static float timeScale = 1f;
}
