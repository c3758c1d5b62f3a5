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

		InputManager.AttachDevice(new InputDevice());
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
				Advance(Seconds(w[1]));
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
				Mouse(target, true);
				Advance(w[0] == "hold" ? Seconds(w[2]) : FrameTime);
				Mouse(target, false);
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

	static float Seconds(string text)
	{
		return float.Parse(text);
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
	/// or ended.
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
			if (debris.info != null && debris.info.name == name && debris.collider != null)
			{
				return debris.collider.gameObject;
			}
		}
		return GameObject.Find(name);
	}

	static void Mouse(GameObject target, bool down)
	{
		Input.SetMouseButton(0, down);
		target.SendMessage(down ? "OnMouseDown" : "OnMouseUp");
	}

	static string YesNo(bool value)
	{
		return value ? "yes" : "no";
	}

	static void Show()
	{
		MessageUI ui = MessageUI.instance;
		Console.WriteLine("message: " + (s_message.Length == 0 ? "none" : (ui.isThought ? "thought " : "status ") + Flat(s_message)));

		MenuMain main = UnityEngine.Object.FindObjectOfType<MenuMain>();
		Saecrets saecrets = UnityEngine.Object.FindObjectOfType<Saecrets>();
		DevsOnly devsOnly = UnityEngine.Object.FindObjectOfType<DevsOnly>();
		InterfaceItem focused = MenuController.focusedItem;
		Console.WriteLine("menu: main " + main.state + ", saecrets " + saecrets.state + ", devsonly " + devsOnly.state
			+ ", focus " + (focused == null ? "none" : focused.button.name));

		Weather weather = Weather.instance;
		Console.WriteLine("time: hour " + TimeSaver.instance.Hour.ToString("0.0") + ", " + Seasons.instance.current
			+ " " + Seasons.instance.currentSeasonProgress.ToString("0.00") + ", year " + Seasons.instance.cycles);
		Console.WriteLine("weather: rain " + YesNo(weather.isRaining) + ", snow " + YesNo(weather.isSnowing)
			+ ", fog " + YesNo(weather.isFoggy) + ", clouds " + weather.Clouds.cumulusCoverage.ToString("0.00")
			+ ", wind " + weather.windVelocity.magnitude.ToString("0.0"));

		MountainMeshMangler mountain = MountainMeshMangler.instance;
		Console.WriteLine("mountain: generated " + YesNo(mountain.generated) + ", vertices " + mountain.MountainTop.mesh.vertexCount);
		FloraManager flora = FloraManager.instance;
		Console.WriteLine("flora: trees " + flora.m_totalTrees + ", plants " + flora.m_totalPlants + ", rocks " + flora.m_totalRocks);

		SpaceDebris[] debris = UnityEngine.Object.FindObjectsOfType<SpaceDebris>();
		Console.WriteLine("debris: " + debris.Length + string.Concat(debris.Select((d) => ", " + d.info.name + " "
			+ Scene.Field(d, "m_deathState").GetValue(d) + (d.parentId == 0 ? " on mountain" : d.parentId > 0 ? " on debris" : " free"))));

		Console.WriteLine("menu background: vertices " + UnityEngine.Object.FindObjectOfType<MeshGraphic>().vertexHelper.currentVertCount);
	}

	static void ShowTerrain()
	{
		TerrainData data = Terrain.activeTerrain.terrainData;
		float[,] heights = data.GetHeights(0, 0, data.heightmapWidth, data.heightmapHeight);
		float[] all = heights.Cast<float>().ToArray();
		Console.WriteLine("heights: " + all.Min().ToString("0.000") + " to " + all.Max().ToString("0.000"));

		float[,,] splat = data.GetAlphamaps(0, 0, data.alphamapWidth, data.alphamapHeight);
		int cells = splat.GetLength(0) * splat.GetLength(1);
		string weights = "";
		for (int t = 0; t < splat.GetLength(2); t++)
		{
			float sum = 0;
			for (int y = 0; y < splat.GetLength(0); y++)
			{
				for (int x = 0; x < splat.GetLength(1); x++)
				{
					sum += splat[y, x, t];
				}
			}
			weights += " " + (sum / cells).ToString("0.000");
		}
		Console.WriteLine("splat weights:" + weights);
	}
}
