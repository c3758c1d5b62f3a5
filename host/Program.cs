using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using DynamicText;
using InControl;
using UnityEngine;

/// <summary>
/// Starts the game: builds a scene, then runs the player loop at 30 frames a second of game time
/// while it reads typed commands from standard input, one a line, until the input ends.
/// </summary>
public static class Program
{
	const float FrameTime = 1f / 30f;
	const string Usage = "usage: run SECONDS | key NAME | pad NAME | click NAME | hold NAME SECONDS | show | quit";

	static bool s_terrain;
	static EventManager s_events;
	static string s_message = "";
	static string s_kind;
	static bool s_rain;
	static bool s_snow;

	public static int Main(string[] args)
	{
		CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
		for (int i = 0; i + 1 < args.Length; i += 2)
		{
			switch (args[i])
			{
				case "--data":
					Environment.SetEnvironmentVariable("GAME_DATA_DIR", Path.GetFullPath(args[i + 1]));
					break;
				case "--seed":
					UnityEngine.Random.InitState(int.Parse(args[i + 1]));
					break;
				case "--scene":
					s_terrain = args[i + 1] == "terrain";
					break;
			}
		}

		if (s_terrain)
		{
			Scene.BuildTerrain();
		}
		else
		{
			Scene.Build();
		}
		Watch();

		string line;
		while ((line = Console.ReadLine()) != null)
		{
			string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0)
			{
				continue;
			}
			if (words[0] == "quit")
			{
				break;
			}
			try
			{
				Command(words);
			}
			catch (Exception e) when (e is FormatException || e is ArgumentException || e is IndexOutOfRangeException)
			{
				Console.WriteLine(Usage);
			}
		}
		return 0;
	}

	static void Command(string[] w)
	{
		switch (w[0])
		{
			case "run":
				Advance(float.Parse(w[1]));
				break;
			case "key":
				Input.PressKey(Enum.Parse<KeyCode>(w[1], true));
				Frame();
				break;
			case "pad":
				InputControl control = InputManager.ActiveDevice.GetControl(w[1]);
				if (control == null)
				{
					throw new ArgumentException(w[1]);
				}
				control.Press();
				Frame();
				break;
			case "click":
			case "hold":
				GameObject target = Target(w[1]);
				if (target == null)
				{
					Console.WriteLine("nothing named " + w[1]);
					break;
				}
				Input.SetMouseButton(0, true);
				target.SendMessage("OnMouseDown");
				Advance(w[0] == "hold" ? float.Parse(w[2]) : FrameTime);
				Input.SetMouseButton(0, false);
				target.SendMessage("OnMouseUp");
				Frame();
				break;
			case "show":
				if (s_terrain)
				{
					ShowTerrain();
				}
				else
				{
					Show();
				}
				break;
			default:
				Console.WriteLine(Usage);
				break;
		}
	}

	/// <summary>
	/// Runs frames of 1/30 s of game time until that much has passed.
	/// </summary>
	public static void Advance(float seconds)
	{
		int frames = Mathf.RoundToInt(seconds / FrameTime);
		for (int i = 0; i < frames; i++)
		{
			Frame();
		}
	}

	/// <summary>
	/// One frame. The mountain's preparation runs on a worker thread in real time; the frame waits
	/// for it, so the game runs alike however fast the machine is.
	/// </summary>
	static void Frame()
	{
		PlayerLoop.RunFrame(FrameTime);
		SpinWait.SpinUntil(() => MountainMeshPrep.complete || MountainMeshPrep.vertices == null);
		Watch();
	}

	/// <summary>
	/// After each frame: listens again when the scene was (re)built and prints a message that began
	/// or ended and a rain or snow sound that started or stopped.
	/// </summary>
	static void Watch()
	{
		if (EventManager.instance != s_events && EventManager.instance != null)
		{
			s_events = EventManager.instance;
			MethodInfo listen = typeof(Program).GetMethod(nameof(Listen), BindingFlags.NonPublic | BindingFlags.Static);
			foreach (Type type in typeof(EventManager).Assembly.GetTypes())
			{
				if (typeof(IEvent).IsAssignableFrom(type) && type.IsClass && !type.IsAbstract)
				{
					listen.MakeGenericMethod(type).Invoke(null, null);
				}
			}
		}

		MessageUI ui = MessageUI.instance;
		string text = ui ? ui.text : "";
		if (text != s_message)
		{
			bool replaced = !text.StartsWith(s_message);
			if (replaced && s_message.Length > 0)
			{
				Console.WriteLine(s_kind + " ends: " + Flat(s_message));
			}
			if ((replaced || s_message.Length == 0) && text.Length > 0)
			{
				s_kind = ui.isThought ? "thought" : "status";
				Console.WriteLine(s_kind + " begins: " + Flat((string)Scene.Field(ui, "m_message").GetValue(ui)));
			}
			s_message = text;
		}

		MountainSound sound = MountainSound.instance;
		if (sound)
		{
			Report("rain", sound.raining, ref s_rain);
			Report("snow", sound.snowing, ref s_snow);
		}
	}

	/// <summary>
	/// Prints when the rain or snow sound starts or stops.
	/// </summary>
	static void Report(string name, bool playing, ref bool was)
	{
		if (playing != was)
		{
			Console.WriteLine(name + (playing ? " starts" : " stops"));
			was = playing;
		}
	}

	static void Listen<T>() where T : IEvent
	{
		EventManager.instance.AddListener<T>((evt) => Console.WriteLine("event " + typeof(T).Name));
	}

	static string Flat(string text)
	{
		return text.Replace("\n", " / ");
	}

	/// <summary>
	/// A landed debris whose info has that name (the object holding its collider), else the first
	/// active object of that name.
	/// </summary>
	static GameObject Target(string name)
	{
		foreach (SpaceDebris debris in UnityEngine.Object.FindObjectsOfType<SpaceDebris>())
		{
			if (debris.parentId >= 0 && debris.info.name == name)
			{
				return debris.collider.gameObject;
			}
		}
		return GameObject.Find(name);
	}

	static string YesNo(bool value)
	{
		return value ? "yes" : "no";
	}

	static void Show()
	{
		Console.WriteLine("message: " + (s_message.Length == 0 ? "none" : s_kind + " " + Flat(s_message)));
		InterfaceItem focused = MenuController.focusedItem;
		Console.WriteLine($"menu: main {UnityEngine.Object.FindObjectOfType<MenuMain>().state}, saecrets {UnityEngine.Object.FindObjectOfType<Saecrets>().state}, "
			+ $"devsonly {UnityEngine.Object.FindObjectOfType<DevsOnly>().state}, focus {(focused == null ? "none" : focused.button.name)}");
		Console.WriteLine($"options: thoughts {YesNo(SaveGame.ThinkingAllowed)}, auto camera {YesNo(SaveGame.AutoCamera)}, quality {Quality.preset}, resolution {SaveGame.Resolution}");
		Seasons seasons = Seasons.instance;
		Console.WriteLine($"time: hour {TimeSaver.instance.Hour:0.0}, {seasons.current} {seasons.currentSeasonProgress:0.00}, year {seasons.cycles}");
		Weather weather = Weather.instance;
		Console.WriteLine($"weather: rain {YesNo(weather.isRaining)}, snow {YesNo(weather.isSnowing)}, fog {YesNo(weather.isFoggy)}, "
			+ $"clouds {weather.Clouds.cumulusCoverage:0.00}, wind {weather.windVelocity.magnitude:0.0}");
		Console.WriteLine($"sound: rain {YesNo(MountainSound.instance.raining)}, snow {YesNo(MountainSound.instance.snowing)}, playing"
			+ string.Concat(MountainSound.instance.GetComponentsInChildren<AudioSource>().Where((s) => s.isPlaying).Select((s) => " " + s.name)));
		MountainMeshMangler mountain = MountainMeshMangler.instance;
		Console.WriteLine($"mountain: generated {YesNo(mountain.generated)}, vertices {(mountain.MountainTop.mesh ? mountain.MountainTop.mesh.vertexCount : 0)}");
		FloraManager flora = FloraManager.instance;
		Console.WriteLine($"flora: trees {flora.m_totalTrees}, plants {flora.m_totalPlants}, rocks {flora.m_totalRocks}");
		SpaceDebris[] debris = UnityEngine.Object.FindObjectsOfType<SpaceDebris>();
		Console.WriteLine("debris: " + debris.Length + string.Concat(debris.Select((d) => $", {d.info.name} {Scene.Field(d, "m_deathState").GetValue(d)} "
			+ (d.parentId == 0 ? "on mountain" : d.parentId > 0 ? "on debris" : "free"))));
		Console.WriteLine("menu background: vertices " + UnityEngine.Object.FindObjectOfType<MeshGraphic>().vertexHelper.currentVertCount);
	}

	static void ShowTerrain()
	{
		TerrainData data = Terrain.activeTerrain.terrainData;
		float[] heights = data.GetHeights(0, 0, data.heightmapWidth, data.heightmapHeight).Cast<float>().ToArray();
		Console.WriteLine($"heights: {heights.Min():0.000} to {heights.Max():0.000}");
		float[,,] splat = data.GetAlphamaps(0, 0, data.alphamapWidth, data.alphamapHeight);
		int width = data.alphamapWidth;
		Console.WriteLine("splat weights:" + string.Concat(Enumerable.Range(0, data.alphamapLayers).Select((t) =>
			$" {Enumerable.Range(0, width * data.alphamapHeight).Average((i) => splat[i / width, i % width, t]):0.000}")));
	}
}
