using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The thoughts, one a line in Resources/Thoughts.txt: "type|hour|text", where hour is the playtime
/// hour from which the line may come. Weather lines read "Weather|hour|weather|text" and fit one
/// weather: rain, snow, fog, clear (a day without those) or night.
/// </summary>
public static class Thoughts
{
	private class Line
	{
		public ThoughtType type;
		public float hour;
		public string weather;
		public string text;
		public bool used;
	}

	private static List<Line> s_lines;
	private static float s_hours;

	public static void Evolve(float prevHours, float hours)
	{
		s_hours = hours;
	}

	/// <summary>
	/// An unused line that fits the type, the playtime and, for Weather, the weather now; null when
	/// none fits. Once every fitting line was used, they all come round again.
	/// </summary>
	public static string HaveOne(ThoughtType type)
	{
		if (s_lines == null)
		{
			Load();
		}
		List<Line> fitting = s_lines.FindAll((line) => line.type == type && line.hour <= s_hours &&
			(type != ThoughtType.Weather || Fits(line.weather)));
		List<Line> unused = fitting.FindAll((line) => !line.used);
		if (unused.Count == 0)
		{
			fitting.ForEach((line) => line.used = false);
			unused = fitting;
		}
		if (unused.Count == 0)
		{
			return null;
		}
		Line thought = unused[Random.Range(0, unused.Count)];
		thought.used = true;
		return thought.text;
	}

	private static bool Fits(string weather)
	{
		Weather w = Weather.instance;
		switch (weather)
		{
			case "rain":
				return w.isRaining;
			case "snow":
				return w.isSnowing;
			case "fog":
				return w.isFoggy;
			case "night":
				return World.IsNight;
		}
		return World.IsDay && !w.isRaining && !w.isSnowing && !w.isFoggy;
	}

	private static void Load()
	{
		s_lines = new List<Line>();
		foreach (string row in Resources.Load<TextAsset>("Thoughts").text.Split('\n'))
		{
			string[] parts = row.Trim().Split('|');
			if (parts.Length < 3)
			{
				continue;
			}
			Line line = new Line();
			line.type = (ThoughtType)System.Enum.Parse(typeof(ThoughtType), parts[0]);
			line.hour = int.Parse(parts[1]);
			if (line.type == ThoughtType.Weather)
			{
				line.weather = parts[2];
			}
			line.text = parts[parts.Length - 1];
			s_lines.Add(line);
		}
	}
}
