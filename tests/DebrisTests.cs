/*
 * An xUnit fixture that runs the game's debris feature headlessly, frame by frame, and checks the
 * outcomes. Start resets the player loop, points save data at a fresh temporary folder, seeds the
 * random generator and builds the scene. It then stops the world turning, pushes the next spawn
 * far off and fixes the fall speed, and waits for the one spawned piece. Drop, Click, Mouse and
 * Press drive pieces and panel buttons. Stat, Block, DeathTimer and Scene.Field read private or
 * renderer state through reflection and property blocks. Every wait goes through Until, which
 * advances one Frame at a time and fails after a frame limit.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using DynamicText;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

public class DebrisTests
{
	/// <summary>
	/// Until advances by this step, so a limit of 600 frames is 20 seconds of game time and 1800 is
	/// 60.
	/// </summary>
	const float Frame = 1f / 30f;
	static readonly int SingAdd = Shader.PropertyToID("_SingAdd");
	/// <summary>
	/// Hand-dropped pieces take ids from 100 upward, well clear of the id 1 the first spawned piece
	/// gets. The counter is static, so it keeps growing across tests.
	/// </summary>
	static int s_id = 100;

	/// <summary>
	/// A generated mountain and the first piece spawned, the only one; debris falls at 60 a second
	/// (a step of 2, inside its bounds).
	/// </summary>
	static SpaceDebrisManager Start()
	{
		// Each Start gets its own empty data folder, so no earlier save is found and the save-file
		// wait in the last test sees only this run's file.
		Environment.SetEnvironmentVariable("GAME_DATA_DIR", Directory.CreateTempSubdirectory().FullName);
		// Clears the previous test's objects, input, clock and registered resources before the
		// scene is built again.
		PlayerLoop.Reset();
		MenuMain.IsSaving = false;
		UnityEngine.Random.InitState(11);
		Scene.Build();
		// The world is held still: a turning mountain can swallow a piece a hair short of landing.
		World world = Object.FindObjectOfType<World>();
		Scene.Field(world, "DegreesPerSec").SetValue(world, 0f);
		SpaceDebrisManager manager = SpaceDebrisManager.instance;
		// With a million seconds between spawns, no second piece arrives during a test.
		manager.SpawnIntervalMin = manager.SpawnIntervalMax = 1e6f;
		foreach (SpaceDebrisInfo info in manager.Infos)
		{
			info.RateOfTravelMin = info.RateOfTravelMax = 60f;
		}
		Until(() => Object.FindObjectOfType<SpaceDebris>() != null, 60000);
		return manager;
	}

	/// <summary>
	/// Start without the spawned piece.
	/// </summary>
	static void StartEmpty()
	{
		Start();
		Object.Destroy(Object.FindObjectOfType<SpaceDebris>().gameObject);
	}

	static void Until(Func<bool> done, int maxFrames)
	{
		// The condition is checked before each frame, so no frame runs when it already holds. The
		// assertion fails on reaching maxFrames.
		for (int i = 0; !done(); i++)
		{
			Assert.True(i < maxFrames, "timed out");
			Program.Advance(Frame);
		}
	}

	/// <summary>
	/// A piece dropped straight down at x, landed.
	/// </summary>
	static SpaceDebris Drop(string name, float x = 0f, int parentId = 0)
	{
		SpaceDebrisManager manager = SpaceDebrisManager.instance;
		// The piece starts 600 above x and aims at a point 150 below the origin on the same x, so
		// its path is vertical.
		SpaceDebris debris = Object.Instantiate(manager.DebrisPrefab, new Vector3(x, 600f, 0f), Quaternion.identity);
		debris.target = new Vector3(x, -150f, 0f);
		debris.id = s_id++;
		debris.Init(manager.Infos.Find((i) => i.name == name), 0);
		// A parentId of 0 means it rests on the mountain, and another piece's id means it rests on
		// that piece. At 2 units a frame, the 750-unit path takes 375 frames, inside the limit of
		// 600.
		Until(() => debris.parentId == parentId, 600);
		return debris;
	}

	static void Mouse(SpaceDebris debris, bool down)
	{
		// The message goes to the collider's object, and one frame is run so that the handler's
		// effects show.
		debris.collider.gameObject.SendMessage(down ? "OnMouseDown" : "OnMouseUp");
		Program.Advance(Frame);
	}

	static void Click(SpaceDebris debris)
	{
		Mouse(debris, true);
		Mouse(debris, false);
	}

	/// <summary>
	/// A click on a button of the developers' panel.
	/// </summary>
	static void Press(string button)
	{
		// No frame is advanced here, so callers that need the result must advance one.
		GameObject.Find(button).SendMessage("OnMouseUp");
	}

	static int Stat(AchievementStat stat)
	{
		var stats = (Dictionary<AchievementStat, int>)typeof(SaveGame).GetField("s_stats", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
		// A stat that was never recorded leaves count at its default of 0.
		stats.TryGetValue(stat, out int count);
		return count;
	}

	static float Block(SpaceDebris debris, int id)
	{
		var block = new MaterialPropertyBlock();
		debris.collider.GetComponent<Renderer>().GetPropertyBlock(block);
		return block.GetFloat(id);
	}

	static float DeathTimer(SpaceDebris debris)
	{
		return (float)Scene.Field(debris, "m_deathTimer").GetValue(debris);
	}

	/// <summary>
	/// a - b in degrees, -180..180.
	/// </summary>
	static float Off(float a, float b)
	{
		// For example, Off(350, 10) is Repeat(520, 360) - 180, which is 160 - 180 = -20.
		return Mathf.Repeat(a - b + 180f, 360f) - 180f;
	}

	[Fact]
	public void SpawnedDebrisLandsOnTheMountain()
	{
		Start();
		SpaceDebris debris = Object.FindObjectOfType<SpaceDebris>();
		Assert.Equal(1, debris.id);
		// Moved onto the parallel path through the mountain's centre, it cannot miss.
		Vector3 path = debris.target - debris.position;
		debris.position = -path;
		var impacts = new List<SpaceDebris>();
		EventManager.instance.AddListener<SpaceDebrisImpact>((e) => impacts.Add(e.debris));
		FloraManager flora = FloraManager.instance;
		var rocks = (SweetRock[,])Scene.Field(flora, "m_rocks").GetValue(flora);
		// No rock where it lands, so the landing marks its cell.
		Array.Clear(rocks);
		// A tree is moved to where the piece strikes, a few frames before.
		RaycastHit hit = default(RaycastHit);
		// A hit within 6 units along the path means the piece is about three frames of 2 units
		// from striking.
		Until(() => Physics.Raycast(new Ray(debris.position, path.normalized), out hit, 6f), 1800);
		SweetFlora tree = Object.FindObjectOfType<SweetFlora>();
		tree.transform.position = hit.point;

		Until(() => debris.parentId == 0, 30);
		Program.Advance(3f);
		Assert.Equal(new[] { debris }, impacts);
		Assert.Equal(MountainMeshMangler.instance.transform, debris.transform.parent);
		// A destroyed Unity object compares as false, so this checks that the impact removed the
		// tree.
		Assert.False(tree);
		// The landing writes the placeholder rock into the emptied grid cell under the piece.
		Assert.Equal(flora.DummyRock, rocks[(int)debris.gridLocation.x, (int)debris.gridLocation.y]);
		Assert.Equal(1, Stat(AchievementStat.ObjectLanded));
	}

	[Fact]
	public void DebrisLandsOnDebrisAndFallsAgainWhenItExplodes()
	{
		StartEmpty();
		SpaceDebris lower = Drop("Bomb");
		SpaceDebris upper = Drop("Clock", 0f, lower.id);
		Assert.Equal(lower.transform, upper.transform.parent);

		lower.Explode();
		// With its support gone, the upper piece falls again until it rests on the mountain.
		Until(() => upper.parentId == 0, 600);
		Assert.Equal(MountainMeshMangler.instance.transform, upper.transform.parent);
		Program.Advance(2f);
		Assert.False(lower);

		// A piece dying, or lifted off, leaves its parent's list.
		SpaceDebris bottom = Drop("Bomb", 60f);
		var children = (List<SpaceDebris>)Scene.Field(bottom, "m_children").GetValue(bottom);
		Drop("Clock", 60f, bottom.id).Die();
		// No frame has run, so Die removes the child from its parent's list at once.
		Assert.Empty(children);
		Program.Advance(2f);
		SpaceDebris lifted = Drop("Clock", 60f, bottom.id);
		Mouse(lifted, true);
		Program.Advance(1.5f);
		// After 1.5 seconds held, the piece is lifted, and -1 marks it as off any parent.
		Assert.Equal(-1, lifted.parentId);
		Assert.Empty(children);
	}

	[Fact]
	public void OldDebrisFadesOutAndReleasesItsParticles()
	{
		StartEmpty();
		SpaceDebris debris = Drop("Satellite");
		PFXParticles glow = debris.GetComponentInChildren<PFXParticles>();
		Assert.NotNull(glow);
		// With half a second left to live, one second later the piece is mid-fade and the next
		// second destroys it.
		Scene.Field(debris, "m_deathTimer").SetValue(debris, 0.5f);
		Program.Advance(1f);
		Assert.InRange(Block(debris, MaterialProperties.AlphaClip), 0.2f, 0.9f);
		Program.Advance(1f);
		Assert.False(debris);
		Assert.False(glow);
	}

	[Fact]
	public void ClickedDebrisSingsAndABombExplodes()
	{
		StartEmpty();
		SpaceDebris satellite = Drop("Satellite", -60f);
		SpaceDebris bomb = Drop("Bomb", 60f);
		Transform model = satellite.collider.transform;
		// Upright, so the wobble about z turns its up by the curve's degrees.
		model.localRotation = Quaternion.identity;

		Click(satellite);
		Program.Advance(0.1f);
		Assert.Equal(1, Stat(AchievementStat.ObjectSings));
		Assert.True(Block(satellite, SingAdd) > 0.3f);
		// 0.13 s into the wobble curve: 10 degrees.
		Assert.InRange(Vector3.Angle(Vector3.up, model.localRotation * Vector3.up), 8f, 12f);
		Program.Advance(1f);
		Assert.True(Vector3.Angle(Vector3.up, model.localRotation * Vector3.up) < 0.1f);

		Click(bomb);
		// Shaking has begun within the frame that Click advances.
		Assert.True(CoolStuff.isShaking);
		Assert.Equal(1, Stat(AchievementStat.BombExploded));
		Program.Advance(3f);
		Assert.False(bomb);
		Assert.False(CoolStuff.isShaking);
	}

	[Fact]
	public void GramophonePlaysUntilClickedAgainAndTheClockTellsTheTime()
	{
		StartEmpty();
		SpaceDebris gramophone = Drop("Gramophone", -60f);
		SpaceDebris clock = Drop("Clock", 60f);
		Transform record = gramophone.collider.transform.Find("turntable");

		Click(gramophone);
		Vector3 playing = record.localRotation * Vector3.forward;
		Program.Advance(1f);
		// After one second, the turntable has turned about 50 degrees while playing.
		Assert.InRange(Vector3.Angle(playing, record.localRotation * Vector3.forward), 45f, 55f);
		Click(gramophone);
		Quaternion stopped = record.localRotation;
		Program.Advance(1f);
		Assert.Equal(stopped, record.localRotation);

		DateTime now = DateTime.Now;
		// At 10:30:30, minute = 180 + 3 = 183 and the hour hand should read 300 + 183 / 12 =
		// 315.25.
		float minute = 6f * now.Minute + 0.1f * now.Second;
		Transform model = clock.collider.transform;
		Assert.InRange(Off(minute, model.Find("minuteHand_geo").localEulerAngles.y), -1f, 1f);
		Assert.InRange(Off(30f * (now.Hour % 12) + minute / 12f, model.Find("hourHand_geo").localEulerAngles.y), -1f, 1f);
	}

	[Fact]
	public void HeldDebrisHoversAndFallsWhenLetGo()
	{
		StartEmpty();
		SpaceDebris debris = Drop("Bomb");
		float landed = debris.position.y;

		Mouse(debris, true);
		Program.Advance(1.5f);
		float timer = DeathTimer(debris);
		Program.Advance(1.5f);
		Assert.Equal(-1, debris.parentId);
		Assert.True(debris.position.y > landed + 10f);
		// While the piece is held, its death timer does not count down.
		Assert.Equal(timer, DeathTimer(debris));

		Mouse(debris, false);
		Until(() => debris.parentId == 0, 300);
		Assert.InRange(debris.position.y, landed - 2f, landed + 2f);
		// Holding and releasing a piece does not count as making it sing.
		Assert.Equal(0, Stat(AchievementStat.ObjectSings));
		// Once the piece lands again, the timer counts down again.
		Assert.True(DeathTimer(debris) < timer);
	}

	[Fact]
	public void SnowGathersOnLandedDebrisAndMeltsInTenSeconds()
	{
		StartEmpty();
		SpaceDebris debris = Drop("Bomb");
		Plague frost = Array.Find(Weather.instance.Plagues, (p) => p.IsSnowlike);
		// A clear winter whose snow line comes down below the piece while the frost snows: its snow stays.
		Weather.instance.WinterSettings.CloudCoverMin = Weather.instance.WinterSettings.CloudCoverMax = 0f;
		MountainMeshMangler.instance.m_targetSnowline = 0f;
		// A season's length in seconds is days per season × minutes per day × 60, so these
		// multiples set the clock to season boundaries.
		float season = Seasons.instance.DaysPerSeason * TimeSaver.instance.DayLengthInMinutes * 60f;
		Seasons.instance.time = 3f * season;

		frost.Begin();
		// Waits up to 1500 frames, or 50 seconds, for full snow cover.
		Until(() => Block(debris, MaterialProperties.SnowClip) >= 1f, 1500);
		frost.End();
		Program.Advance(2f);
		Assert.Equal(1f, Block(debris, MaterialProperties.SnowClip));
		Seasons.instance.time = 4f * season;
		// Moving to the next season starts the melt: after 8 of the 10 seconds some snow is left,
		// and by 11 seconds none is.
		Program.Advance(8f);
		Assert.InRange(Block(debris, MaterialProperties.SnowClip), 0.1f, 0.4f);
		Program.Advance(3f);
		Assert.Equal(0f, Block(debris, MaterialProperties.SnowClip));
	}

	[Fact]
	public void ForcefieldSavesTheMountainElseASunConsumesIt()
	{
		SpaceDebrisManager manager = Start();
		var heard = new List<string>();
		EventManager.instance.AddListener<ExtinctionBegan>((e) => heard.Add("began"));
		EventManager.instance.AddListener<MountainSaved>((e) => heard.Add("saved"));
		// The test waits until the game has written its save file into the temporary folder before
		// using the panel.
		Until(() => File.Exists(Path.Combine(Application.persistentDataPath, "dhfugqoeofig.sav")), 3000);

		// The first press turns the forcefield on, and the press before the second extinction
		// turns it off again.
		Press("ForcefieldSwitch");
		Press("Extinction");
		Assert.True(manager.extinctionInProgress);
		Until(() => !manager.extinctionInProgress, 600);
		Program.Advance(Frame);
		Assert.Equal(new[] { "began", "saved" }, heard);
		Assert.Null(Object.FindObjectOfType<DeathPlanet>());

		Press("ForcefieldSwitch");
		SaveGame.Save();
		Assert.True(SaveGame.HasCompleteSave);
		MessageUI ui = MessageUI.instance;
		Press("Extinction");
		// A different manager instance shows that the scene has been built anew.
		Until(() => SpaceDebrisManager.instance != manager, 600);
		Assert.False(manager.extinctionInProgress);
		// The message is read from the MessageUI instance captured before the rebuild.
		Assert.Equal("You have been consumed by a sun.", Scene.Field(ui, "m_message").GetValue(ui));
		Assert.False(SaveGame.IsLoading);
	}
}
