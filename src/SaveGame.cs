using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The save files in Application.persistentDataPath, the options and the achievement stats. The
/// options and stats are kept with the save and read back at the start of a run.
/// </summary>
public static class SaveGame
{
	/// <summary>
	/// The world's dynamic part: mountain, seasons, weather (with the hour) and debris, in this
	/// order. Written by Save, read by LoadingScreen.
	/// </summary>
	public const string DynamicFile = "wrldmntn.sav";
	const string OptionsFile = "ptnsstts.sav";

	/// <summary>
	/// A save is complete when the mountain's and the flora's static files (written when
	/// generation ends) and the two dynamic files written by Save are all there.
	/// </summary>
	static readonly string[] s_completeSave = { "grmbusosdl.sav", "dhfugqoeofig.sav", "fhwerpposdfu.sav", DynamicFile };

	/// <summary>
	/// Set by LoadingScreen from the start of a run that finds a complete save until every part
	/// has loaded.
	/// </summary>
	public static bool IsLoading { get; set; }

	public static bool ThinkingAllowed = true;
	public static bool AutoCamera;
	public static bool DevMenu;

	static GameResolution s_resolution = GameResolution.Medium;
	static Dictionary<AchievementStat, int> s_stats = new Dictionary<AchievementStat, int>();

	public static GameResolution Resolution
	{
		get { return s_resolution; }
		set
		{
			s_resolution = value;
			ApplyResolution();
			EventManager.instance.QueueEvent(new GameResolutionChanged());
		}
	}

	public static float TotalPlaytimeHours
	{
		get { return MountainMeshMangler.instance.TotalPlaytime / 3600; }
	}

	public static bool HasCompleteSave
	{
		get
		{
			foreach (string file in s_completeSave)
			{
				if (!File.Exists(GetPath(file)))
				{
					return false;
				}
			}
			return true;
		}
	}

	static string GetPath(string file)
	{
		return Path.Combine(Application.persistentDataPath, file);
	}

	static void ApplyResolution()
	{
		switch (s_resolution)
		{
			case GameResolution.Small:
				Screen.SetResolution(1280, 720, false);
				break;
			case GameResolution.Medium:
				Screen.SetResolution(1600, 900, false);
				break;
			case GameResolution.Wide:
				Screen.SetResolution(2560, 1080, false);
				break;
		}
	}

	public static void IncrementStat(AchievementStat stat)
	{
		int count;
		s_stats.TryGetValue(stat, out count);
		s_stats[stat] = count + 1;
	}

	public static void ResetStat(AchievementStat stat)
	{
		s_stats[stat] = 0;
	}

	/// <summary>
	/// Fresh stats and options for a new mountain. The resolution stays, as the screen does.
	/// </summary>
	public static void Init()
	{
		s_stats.Clear();
		ThinkingAllowed = true;
		AutoCamera = false;
		DevMenu = false;
	}

	/// <summary>
	/// Deletes every file the game writes in the save folder (all end in .sav); the screenshot
	/// stays.
	/// </summary>
	public static void Delete()
	{
		foreach (string file in Directory.GetFiles(Application.persistentDataPath, "*.sav"))
		{
			File.Delete(file);
		}
	}

	/// <summary>
	/// Writes the whole world. The static files were written when generation ended.
	/// </summary>
	public static void Save()
	{
		WriteToFile(DynamicFile, (writer) => {
			MountainMeshMangler.instance.Serialize(writer);
			writer.Write(Seasons.instance.time);
			Weather.instance.Serialize(writer);
			SpaceDebrisManager.instance.Serialize(writer);
		});
		FloraManager.instance.Save();
		WriteToFile(OptionsFile, WriteOptions);
	}

	static void WriteOptions(BinaryWriter writer)
	{
		writer.Write(ThinkingAllowed);
		writer.Write(AutoCamera);
		writer.Write(DevMenu);
		writer.Write((int)s_resolution);
		writer.Write((int)Quality.preset);
		writer.Write(s_stats.Count);
		foreach (var stat in s_stats)
		{
			writer.Write((int)stat.Key);
			writer.Write(stat.Value);
		}
	}

	/// <summary>
	/// Reads the options, the quality preset and the stats at the start of a run, when they were
	/// saved.
	/// </summary>
	public static void LoadOptions()
	{
		ReadFromFile(OptionsFile, (reader) => {
			ThinkingAllowed = reader.ReadBoolean();
			AutoCamera = reader.ReadBoolean();
			DevMenu = reader.ReadBoolean();
			s_resolution = (GameResolution)reader.ReadInt32();
			ApplyResolution();
			Quality.preset = (QualityPreset)reader.ReadInt32();
			s_stats.Clear();
			int count = reader.ReadInt32();
			for (int i = 0; i < count; i++)
			{
				s_stats[(AchievementStat)reader.ReadInt32()] = reader.ReadInt32();
			}
		});
	}

	public static void WriteToFile(string file, Action<BinaryWriter> write)
	{
		using (var writer = new BinaryWriter(File.Create(GetPath(file))))
		{
			write(writer);
		}
	}

	/// <summary>
	/// Calls read only when the file exists.
	/// </summary>
	public static void ReadFromFile(string file, Action<BinaryReader> read)
	{
		using (var reader = GetFileReader(file))
		{
			if (reader != null)
			{
				read(reader);
			}
		}
	}

	/// <summary>
	/// Null when the file does not exist.
	/// </summary>
	public static BinaryReader GetFileReader(string file)
	{
		string path = GetPath(file);
		if (!File.Exists(path))
		{
			return null;
		}
		return new BinaryReader(File.OpenRead(path));
	}
}
