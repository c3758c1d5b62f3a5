/*
 * Plays the main scene through mouse clicks, pad presses and keys, and checks the messages,
 * thoughts, menu states and saved options that result. Start gives each test a fresh data
 * directory, clears the saving flag, seeds Random with 5 and builds the scene. It then registers a
 * listener for every concrete IEvent class in the game's assembly, so m_events records each
 * event's name in the order it fires. Console output is captured so that calls printed there, such
 * as opening a link, can be asserted. Dispose restores the real output.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using DynamicText;
using InControl;
using UnityEngine;
using Xunit;

/// <summary>
/// The messages, thoughts and menus, driven through the scene as a player would.
/// </summary>
public class MenuTests : IDisposable
{
	const float Frame = 1f / 30f;

	string m_data;
	List<string> m_events = new List<string>();
	List<ThoughtType> m_thoughts = new List<ThoughtType>();
	StringWriter m_console = new StringWriter();
	/// <summary>
	/// This is read when the object is constructed, before Start redirects the console. xUnit makes
	/// a new instance for each test and disposes it afterwards, so every test gets the original
	/// writer back.
	/// </summary>
	TextWriter m_stdout = Console.Out;

	public void Dispose()
	{
		Console.SetOut(m_stdout);
	}

	void Start()
	{
		m_data = Directory.CreateTempSubdirectory().FullName;
		Environment.SetEnvironmentVariable("GAME_DATA_DIR", m_data);
		PlayerLoop.Reset();
		MenuMain.IsSaving = false;
		UnityEngine.Random.InitState(5);
		Scene.Build();
		foreach (Type type in typeof(EventManager).Assembly.GetTypes())
		{
			if (typeof(IEvent).IsAssignableFrom(type) && type.IsClass)
			{
				// Listen is private and generic, so it is found by reflection and closed over each
				// event type. AddListener needs its type argument at compile time.
				GetType().GetMethod(nameof(Listen), BindingFlags.NonPublic | BindingFlags.Instance).MakeGenericMethod(type).Invoke(this, null);
			}
		}
		// Thought types are kept apart from event names so the tests can check which kind of
		// thought came.
		EventManager.instance.AddListener<HadAThought>((evt) => m_thoughts.Add(evt.type));
		// The console is redirected last, so nothing written while the scene was built ends up in
		// the captured text.
		Console.SetOut(m_console);
	}

	void Listen<T>() where T : IEvent
	{
		EventManager.instance.AddListener<T>((evt) => m_events.Add(typeof(T).Name));
	}

	/// <summary>
	/// The condition is checked before each frame, so no frame runs if it already holds. The test
	/// fails once simulated time reaches the limit: 90 s by default, about 2700 frames.
	/// </summary>
	static void Until(Func<bool> done, float seconds = 90f)
	{
		for (float t = 0f; !done(); t += Frame)
		{
			Assert.True(t < seconds, "timed out");
			Program.Advance(Frame);
		}
	}

	void Welcome()
	{
		// The welcome sequence is over at the first MessageEnded. The main button stays disabled
		// while a message shows, so tests that use the menu wait for this first.
		Until(() => m_events.Contains("MessageEnded"));
	}

	static T Find<T>(string name)
	{
		return GameObject.Find(name).GetComponent<T>();
	}

	/// <summary>
	/// The press is followed by one frame so the game reads it.
	/// </summary>
	static void Pad(string control)
	{
		InputManager.ActiveDevice.GetControl(control).Press();
		Program.Advance(Frame);
	}

	static void Click(string name)
	{
		Click(GameObject.Find(name));
	}

	/// <summary>
	/// The left button is held for one frame between OnMouseDown and OnMouseUp, and one more frame
	/// runs after the release. A click therefore costs 2/30 s of game time.
	/// </summary>
	static void Click(GameObject target)
	{
		Input.SetMouseButton(0, true);
		target.SendMessage("OnMouseDown");
		Program.Advance(Frame);
		Input.SetMouseButton(0, false);
		target.SendMessage("OnMouseUp");
		Program.Advance(Frame);
	}

	[Fact]
	public void WelcomeSequenceTypesTheStatusesInOrder()
	{
		Start();
		ButtonMenu main = Find<ButtonMenu>("ButtonMain");
		MessageUI ui = MessageUI.instance;
		var statuses = new List<string>();
		ui.OnTypingComplete += () => statuses.Add(ui.text);

		Until(() => {
			// These checks run every frame. The main button must never be enabled while text
			// shows. The camera must be held while the first status types, and released once two
			// statuses have finished.
			Assert.False(ui.text.Length > 0 && main.enabled);
			if (ui.text.Length > 0 && statuses.Count == 0)
			{
				Assert.True(CameraControl.instance.overriden);
			}
			if (statuses.Count == 2)
			{
				Assert.False(CameraControl.instance.overriden);
			}
			return m_events.Contains("MessageEnded");
		});

		Assert.Equal(new[] { "YOU ARE bEING GENERATED", "WELCOME TO MOUNTAIN\nYOU ARE MOUNTAIN\nYOU ARE GOD",
			"PLEASE ENJOY YOUR TIME HERE" }, statuses);
		Assert.Equal("", ui.text);
		Assert.True(main.enabled);
	}

	[Fact]
	public void IdleThoughtsComeAsWeatherThenZen()
	{
		Start();
		// Equal bounds make the sequence exact: three weather thoughts, then a zen one, with
		// timers of 1.
		World.Settings.WeatherThoughtCountMin = World.Settings.WeatherThoughtCountMax = 3;
		World.Settings.ThoughtTimerMin = World.Settings.ThoughtTimerMax = 1f;
		var generation = UnityEngine.Object.FindObjectOfType<MountainGeneration>();

		Until(() => m_thoughts.Count == 4);
		Assert.Equal(new[] { ThoughtType.Weather, ThoughtType.Weather, ThoughtType.Weather, ThoughtType.Zen }, m_thoughts);
		Assert.True(MessageUI.instance.isThought);

		// Nothing comes while the menu is open, thoughts are off or an extinction runs.
		World.Settings.ThoughtTimerMin = World.Settings.ThoughtTimerMax = 1000f;
		Until(() => generation.m_state == MountainGeneration.State.Done);
		Click("ButtonMain");
		// With the panel open, a 0.05 s timer runs out within the second advanced, yet no thought
		// may come.
		generation.m_nextThoughtTimer = 0.05f;
		Program.Advance(1f);
		generation.m_nextThoughtTimer = 0f;
		Click("ButtonMain");
		Program.Advance(1f);
		// With thinking switched off, the same short timer must bring nothing either.
		SaveGame.ThinkingAllowed = false;
		generation.m_nextThoughtTimer = 0.05f;
		Program.Advance(1f);
		Assert.Equal(4, m_thoughts.Count);
		// The Period key turns thinking back on and asks for a thought.
		Input.PressKey(KeyCode.Period);
		// 0.2 s is enough for the one thought the key asks for, so the count goes from 4 to 5.
		Program.Advance(0.2f);
		Assert.Equal(5, m_thoughts.Count);

		// Past the playtime limit even an entreaty is zen.
		MountainMeshMangler.instance.TotalPlaytime = 3600f * (World.Settings.ForceZenAfterPlaytimeHours + 1f);
		EventManager.instance.TriggerEvent(new WeImploreYou());
		Program.Advance(Frame);
		Assert.Equal(ThoughtType.Zen, m_thoughts[5]);

		Until(() => generation.m_state == MountainGeneration.State.Done);
		// While the extinction runs, the timer brings no thought and the count stays at 6.
		SpaceDebrisManager.instance.BeginExtinction();
		generation.m_nextThoughtTimer = 0.05f;
		Program.Advance(1f);
		Assert.Equal(6, m_thoughts.Count);
	}

	[Fact]
	public void ControllerOpensMovesAndCloses()
	{
		Start();
		Welcome();
		MenuMain menu = UnityEngine.Object.FindObjectOfType<MenuMain>();

		// Menu focuses the main button. Action1 then opens the panel with the save button focused.
		Pad("Menu");
		Assert.Same(Find<ButtonMenu>("ButtonMain").item, MenuController.focusedItem);
		Pad("Action1");
		Assert.Same(menu.SaveButton.item, MenuController.focusedItem);
		// A panel still opening ignores the press.
		Click("ButtonMain");
		// The state is still Opening right after the click and reaches Open a second later.
		Assert.Equal(MenuState.Opening, menu.state);
		Program.Advance(1f);
		Assert.Equal(MenuState.Open, menu.state);

		Pad("Down");
		Assert.Same(menu.ThoughtsToggle.item, MenuController.focusedItem);
		// Action2 closes the panel. A second later it is Closed and no item has focus.
		Pad("Action2");
		Program.Advance(1f);
		Assert.Equal(MenuState.Closed, menu.state);
		Assert.Null(MenuController.focusedItem);
	}

	[Fact]
	public void MainPanelOptionsApply()
	{
		Start();
		Welcome();
		MenuMain menu = UnityEngine.Object.FindObjectOfType<MenuMain>();
		Click("ButtonMain");
		Program.Advance(1f);

		// In a fresh data directory one click each turns thinking off and auto camera on.
		Click("Thoughts");
		Click("AutoCamera");
		Assert.False(SaveGame.ThinkingAllowed);
		Assert.True(SaveGame.AutoCamera);

		Click(menu.CreditsButton.gameObject);
		Program.Advance(1f);
		// A panel that has slid into view sits at anchoredPosition zero. Opening the credits moves
		// focus to DORLink.
		Assert.Equal(Vector2.zero, menu.CreditsTransform.anchoredPosition);
		Assert.Same(menu.DORLink.item, MenuController.focusedItem);
		Click("DORLink");
		Click("CreditsBack");
		Program.Advance(1f);
		Assert.Equal(Vector2.zero, menu.MainTransform.anchoredPosition);
		// The link is printed to the console, which Start redirected into m_console.
		Assert.Contains("OpenURL http://author-site.example", m_console.ToString());

		QualityPreset quality = Quality.preset;
		Click("Quality");
		Assert.NotEqual(quality, Quality.preset);
		Assert.Equal(menu.QualityButton.preset, Quality.preset);

		var resolutions = new List<GameResolution>();
		// Three clicks must give three different resolutions, so the button cycles through at
		// least three values.
		for (int i = 0; i < 3; i++)
		{
			Click("Resolution");
			resolutions.Add(SaveGame.Resolution);
		}
		Assert.Equal(3, new HashSet<GameResolution>(resolutions).Count);
		// The resolution is set directly rather than through the button. Within two frames the
		// button must show QualityPreset.One for Small.
		SaveGame.Resolution = GameResolution.Small;
		Program.Advance(Frame * 2);
		Assert.Equal(QualityPreset.One, menu.ResolutionButton.preset);

		// The audio click leaves AudioListener.volume at 0 after the save. MainVolume is set back
		// to 1 afterwards.
		Click("Audio");
		// Saving shows a message, which closes the panel.
		Click("Save");
		Program.Advance(1f);
		Assert.True(MenuMain.IsClosed);
		Assert.Equal(0f, AudioListener.volume);
		MenuMain.MainVolume = 1f;

		// The store says the player owns Everything: its button is hidden.
		SteamManager.Initialized = true;
		Steamworks.SteamApps.Subscribed.Add(582270);
		// The second Start builds the scene in a new directory while the store flags are set. The
		// flags are cleared after its first frame so they do not carry into other tests.
		Start();
		Program.Advance(Frame);
		SteamManager.Initialized = false;
		Steamworks.SteamApps.Subscribed.Clear();
		Assert.Null(GameObject.Find("Everything"));
	}

	[Fact]
	public void SocialButtonTakesAScreenshot()
	{
		Start();
		Welcome();
		Click("ButtonMain");
		Program.Advance(1f);
		// The list is cleared so the order checked below holds only the events this click causes.
		m_events.Clear();

		Click("Twitter");
		// At most 10 s of game time is allowed for the menu to close after the screenshot.
		Until(() => m_events.Contains("MainMenuClosed"), 10f);

		Assert.True(File.Exists(Path.Combine(m_data, "Screenshot.png")));
		var order = m_events.FindAll((name) => name.Contains("Screenshot") || name == "MainMenuClosed");
		Assert.Equal(new[] { "CaptureScreenshot", "ScreenshotFlash", "ScreenshotCaptured", "MainMenuClosed" }, order);
		Assert.Contains("OpenURL https://twitter.com/intent/tweet", m_console.ToString());
		Assert.False(MenuController.IsOpen);
		Assert.True(MenuMain.IsClosed);
	}

	[Fact]
	public void DevsOnlyUnlocksTheSaecrets()
	{
		Start();
		Welcome();
		// Two frames let the key be read and the dev button be enabled.
		Input.PressKey(KeyCode.BackQuote);
		Program.Advance(Frame * 2);
		Assert.True(Find<ButtonMenu>("ButtonDevsOnly").enabled);

		Click("ButtonDevsOnly");
		Program.Advance(1f);
		// Unlocking plagues and then closing the dev panel enables ButtonSaecrets.
		Click("UnlockPlagues");
		Click("ButtonDevsOnly");
		Program.Advance(1f);
		Assert.True(Find<ButtonMenu>("ButtonSaecrets").enabled);

		Click("ButtonSaecrets");
		Program.Advance(1f);
		// Plagues[0] is the plague the frost toggle drives, and each click flips its isActive.
		Plague frost = Weather.instance.Plagues[0];
		Click("FrostPlagueToggle");
		Assert.True(frost.isActive);
		Click("FrostPlagueToggle");
		Assert.False(frost.isActive);
	}
}
