// Part of the stand-in for the Unity engine: the player loop, time, input, logging, application and resources.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	/// <summary>Runs frames: Start, Update, coroutines, UI rebuilds, then the end of the frame.</summary>
	public static partial class PlayerLoop
	{
		internal static readonly List<GameObject> s_objects = new List<GameObject>();
		internal static readonly List<Component> s_components = new List<Component>();
		internal static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
		internal static readonly List<Object> s_pendingDestroy = new List<Object>();
		internal static readonly List<string> s_screenshots = new List<string>();
		internal static bool s_loadScene;

		public static void RunFrame(float seconds)
		{
			Time.unscaledDeltaTime = seconds;
			Time.deltaTime = seconds * Time.timeScale;
			Time.time += Time.deltaTime;
			Time.frameCount++;

			var all = s_components.ToArray();
			foreach (var c in all)
			{
				if (c.m_on && !c.m_started)
				{
					c.m_started = true;
					Messages.Call(c, c.m_messages.Start);
				}
			}
			foreach (var c in all) if (c.m_on && c.m_started && c.m_update != null) Messages.Call(c.m_update);

			foreach (var co in s_coroutines.ToArray())
				if (!co.m_done && co.m_frame != Time.frameCount && Time.time >= co.m_until) Step(co);
			s_coroutines.RemoveAll(co => co.m_done);

			foreach (var c in s_components.ToArray())
			{
				if (c is UI.Graphic g && g.m_on && g.m_dirty)
				{
					g.m_dirty = false;
					g.Rebuild();
				}
			}

			EndOfFrame();
		}

		/// <summary>Advances a routine to its next yield: null waits a frame, WaitForSeconds that long in scaled time.</summary>
		internal static void Step(Coroutine co)
		{
			bool more;
			try
			{
				more = co.m_routine.MoveNext();
			}
			catch (Exception e)
			{
				more = false;
				Debug.LogException(e);
			}
			if (!more)
			{
				co.m_done = true;
				co.m_owner.m_coroutines.Remove(co);
				return;
			}
			co.m_frame = Time.frameCount;
			co.m_until = Time.time + (co.m_routine.Current is WaitForSeconds w ? w.m_seconds : 0f);
		}

		static void EndOfFrame()
		{
			foreach (var name in s_screenshots)
				File.WriteAllBytes(Path.Combine(Application.persistentDataPath, name), Texture2D.BlankPng(Screen.width, Screen.height));
			s_screenshots.Clear();

			if (s_pendingDestroy.Count > 0)
			{
				var due = s_pendingDestroy.ToArray();
				s_pendingDestroy.Clear();
				foreach (var o in due) o.DestroyNow();
				s_components.RemoveAll(c => c.m_destroyed);
				s_objects.RemoveAll(go => go.m_destroyed);
			}

			if (s_loadScene)
			{
				s_loadScene = false;
				DestroyAll();
				if (SceneManagement.SceneManager.sceneBuilder != null) SceneManagement.SceneManager.sceneBuilder();
			}
		}

		static void DestroyAll()
		{
			foreach (var go in s_objects.ToArray()) if (go.transform.m_parent == null) go.DestroyNow();
			foreach (var go in s_objects.ToArray()) go.DestroyNow();
			s_objects.Clear();
			s_components.Clear();
			s_coroutines.Clear();
			s_pendingDestroy.Clear();
		}

		/// <summary>Destroys every object at once and starts time, input and resources afresh.</summary>
		public static void Reset()
		{
			DestroyAll();
			s_screenshots.Clear();
			s_loadScene = false;
			Input.Clear();
			Time.timeScale = 1f;
			Time.frameCount = 0;
			Time.time = Time.deltaTime = Time.unscaledDeltaTime = 0f;
			Resources.s_assets.Clear();
		}
	}

	public static partial class Time
	{
		public static float deltaTime { get; internal set; }
		public static float unscaledDeltaTime { get; internal set; }
		public static float time { get; internal set; }
		public static int frameCount { get; internal set; }
		public static float timeScale { get; set; } = 1f;
		/// <summary>
		/// This value is fixed at 0.02 here, while Unity lets it be set.
		/// </summary>
		public static float fixedDeltaTime { get; } = 0.02f;
	}

	public enum KeyCode { Period, BackQuote }

	/// <summary>Keys and mouse buttons as the host sets them; the mouse never moves.</summary>
	public static partial class Input
	{
		static readonly Dictionary<KeyCode, int> s_keyFrames = new Dictionary<KeyCode, int>();
		static readonly bool[] s_mouse = new bool[3];

		/// <summary>The key is down during the next frame only.</summary>
		public static void PressKey(KeyCode key) { s_keyFrames[key] = Time.frameCount + 1; }
		public static void SetMouseButton(int button, bool down) { s_mouse[button] = down; }
		internal static void Clear()
		{
			s_keyFrames.Clear();
			Array.Clear(s_mouse, 0, s_mouse.Length);
		}

		public static bool GetKeyDown(KeyCode key) { return s_keyFrames.TryGetValue(key, out int f) && f == Time.frameCount; }
		/// <summary>
		/// Every axis always reads 0 in this stub, while Unity returns the configured axis value.
		/// </summary>
		public static float GetAxis(string axisName) { return 0f; }
		public static bool GetMouseButton(int button) { return s_mouse[button]; }
		public static bool anyKey
		{
			get { return s_keyFrames.ContainsValue(Time.frameCount) || s_mouse[0] || s_mouse[1] || s_mouse[2]; }
		}
	}

	public static partial class Debug
	{
		static readonly object s_lock = new object();

		static void Write(string text) { lock (s_lock) Console.WriteLine(text); }
		public static void Log(object message) { Write(message == null ? "Null" : message.ToString()); }
		/// <summary>
		/// The error is written like a plain log line, while Unity logs it at error level.
		/// </summary>
		public static void LogError(object message) { Log(message); }
		public static void LogException(Exception exception) { Write(exception.ToString()); }
	}

	public static partial class Application
	{
		public static int targetFrameRate { get; set; } = -1;
		/// <summary>GAME_DATA_DIR, else ~/.living-mountain; created if missing.</summary>
		public static string persistentDataPath
		{
			get
			{
				string path = Environment.GetEnvironmentVariable("GAME_DATA_DIR");
				if (string.IsNullOrEmpty(path))
					path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".living-mountain");
				Directory.CreateDirectory(path);
				return path;
			}
		}

		/// <summary>Written at the end of the frame; a relative name lands in persistentDataPath.</summary>
		public static void CaptureScreenshot(string filename) { PlayerLoop.s_screenshots.Add(filename); }
		/// <summary>
		/// The address is only logged here, while Unity opens it.
		/// </summary>
		public static void OpenURL(string url) { Debug.Log("OpenURL " + url); }
	}

	public static partial class Screen
	{
		public static int width { get; private set; } = 1280;
		public static int height { get; private set; } = 720;

		/// <summary>
		/// The fullscreen argument is ignored in this stub.
		/// </summary>
		public static void SetResolution(int width, int height, bool fullscreen)
		{
			Screen.width = width;
			Screen.height = height;
		}
	}

	public static partial class AudioListener
	{
		public static float volume { get; set; } = 1f;
	}

	public static partial class RenderSettings
	{
		public static float fogStartDistance { get; set; }
		public static float fogEndDistance { get; set; } = 300f;
	}

	public partial class TextAsset : Object
	{
		public TextAsset(string text) { this.text = text; }
		public string text { get; }
	}

	/// <summary>Assets the host registers, and text files under the output's Resources folder.</summary>
	public static partial class Resources
	{
		internal static readonly Dictionary<string, Object> s_assets = new Dictionary<string, Object>();

		public static void Register(string path, Object asset) { s_assets[path] = asset; }

		public static T Load<T>(string path) where T : Object
		{
			if (s_assets.TryGetValue(path, out var asset))
			{
				if (asset is T t) return t;
				if (asset is GameObject go) return go.GetComponent<T>();
			}
			if (typeof(T) == typeof(TextAsset))
			{
				string file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".txt");
				if (File.Exists(file)) return (T)(Object)new TextAsset(File.ReadAllText(file)) { name = Path.GetFileName(path) };
			}
			return null;
		}

		/// <summary>
		/// This does nothing here, while Unity unloads the asset.
		/// </summary>
		public static void UnloadAsset(Object assetToUnload) { }
	}
}

namespace UnityEngine.SceneManagement
{
	public static partial class SceneManager
	{
		/// <summary>Builds a scene; the host registers it.</summary>
		public static Action sceneBuilder;

		/// <summary>At the end of the frame every object is destroyed and the scene built again.</summary>
		public static void LoadScene(int sceneBuildIndex) { PlayerLoop.s_loadScene = true; }
	}
}
