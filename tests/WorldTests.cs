/*
 * Generates fresh mountains with Random seeded at 1 and checks the world over simulated time: the
 * mesh and its files, flora growth and death, the material swap by quality, the day clock, the
 * turn of the seasons, precipitation and plagues. Generate gives each test a new data directory,
 * builds the scene, records the template's index count in s_templateTriangles and advances the
 * given seconds, 25 by default. s_data keeps the directory for the file checks. Tests jump to a
 * season by setting Seasons.instance.time to whole multiples of SeasonSeconds.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using Xunit;

public class WorldTests
{
	static string s_data;
	static int s_templateTriangles;

	/// <summary>
	/// A new mountain, generated and populated.
	/// </summary>
	static MountainMeshMangler Generate(float seconds = 25f)
	{
		s_data = Directory.CreateTempSubdirectory().FullName;
		Environment.SetEnvironmentVariable("GAME_DATA_DIR", s_data);
		PlayerLoop.Reset();
		MenuMain.IsSaving = false;
		UnityEngine.Random.InitState(1);
		Scene.Build();
		s_templateTriangles = Resources.Load<Mesh>("Mountain/Template").triangles.Length;
		Program.Advance(seconds);
		return MountainMeshMangler.instance;
	}

	/// <summary>
	/// Seconds in one season: DaysPerSeason days of DayLengthInMinutes minutes each. For example,
	/// one day of one minute gives 60 s.
	/// </summary>
	static float SeasonSeconds { get { return Seasons.instance.DaysPerSeason * TimeSaver.instance.DayLengthInMinutes * 60f; } }

	static T Get<T>(object target, string field)
	{
		return (T)Scene.Field(target, field).GetValue(target);
	}

	static bool Near(Color a, Color b)
	{
		// The sum of the absolute channel differences, ignoring alpha, must be under 0.2.
		return Mathf.Abs(a.r - b.r) + Mathf.Abs(a.g - b.g) + Mathf.Abs(a.b - b.b) < 0.2f;
	}

	static bool OnMountain(Vector3 position)
	{
		RaycastHit hit;
		// The ray starts 50 units above and reaches 100 units down, against the mountain collider
		// only. The hit must lie within 0.1 of the given height.
		return World.Mountain.GetComponent<Collider>().Raycast(new Ray(position + Vector3.up * 50f, Vector3.down), out hit, 100f)
			&& Mathf.Abs(hit.point.y - position.y) < 0.1f;
	}

	[Fact]
	public void GenerationBuildsAPopulatedMountain()
	{
		MountainMeshMangler mountain = Generate();

		Mesh mesh = mountain.MountainTop.mesh;
		Assert.True(mountain.generated);
		// 16 times the template's index count: each of two subdivision passes turns every triangle
		// into four.
		Assert.Equal(16 * s_templateTriangles, mesh.triangles.Length);
		Assert.Equal(mesh.vertexCount, mesh.colors.Length);
		Assert.Contains(mesh.colors, (c) => c.r != 0.5f);
		// Both noise passes bring the land down: its mean height above the sea is about 84, 89 with either skipped.
		Assert.True(mesh.vertices.Where((v) => v.y > 0f).Average((v) => v.y) < 86f);
		// The collider shares the drawn mesh, so OnMountain raycasts against the surface that is
		// rendered.
		Assert.Same(mesh, mountain.GetComponent<MeshCollider>().sharedMesh);
		Assert.True(mountain.heightmap.GetPixelBilinear(0.5f, 0.5f).a > 0f);
		foreach (string file in new[] { "grmbusosdl.sav", "dhfugqoeofig.sav", "hmhdtzqwpmcv.sav" })
		{
			Assert.True(File.Exists(Path.Combine(s_data, file)), file);
		}
		FloraManager flora = FloraManager.instance;
		Assert.True(flora.m_totalTrees > 0 && flora.m_totalPlants > 0 && flora.m_totalRocks > 0);
		SweetFlora[] all = UnityEngine.Object.FindObjectsOfType<SweetFlora>();
		// Each tree and plant is one SweetFlora, so the two counters must add up to the objects
		// found.
		Assert.Equal(flora.m_totalTrees + flora.m_totalPlants, all.Length);
		Assert.All(all, (f) => Assert.True(OnMountain(f.position)));
		FloatRock[] floats = UnityEngine.Object.FindObjectsOfType<FloatRock>();
		Assert.Equal(2, floats.Length);
		// Each float rock's model has finished scaling in to its target scale, and that scale is
		// not zero.
		Assert.All(floats, (r) => Assert.Equal(r.scale, r.GetComponentInChildren<Renderer>().transform.localScale));
		Assert.All(floats, (r) => Assert.NotEqual(Vector3.zero, r.scale));

		// Unanimated, the mountain is made at its Start, in a few frames.
		PlayerLoop.Reset();
		Scene.Build();
		MountainMeshMangler.instance.AnimateMangling = false;
		UnityEngine.Object.FindObjectOfType<MountainGeneration>().enabled = false;
		// The second of frames runs on a background thread, so Join can fail the test after 60 s
		// of wall time instead of hanging it.
		var run = new Thread(() => Program.Advance(1f)) { IsBackground = true };
		run.Start();
		Assert.True(run.Join(60000));
		Assert.True(MountainMeshMangler.instance.generated);
		Assert.True(FloraManager.instance.m_totalTrees > 0);
	}

	[Fact]
	public void FloraDiesSpreadsAndFollowsTheFloraQuality()
	{
		Generate();
		FloraManager flora = FloraManager.instance;
		SweetFlora[,] trees = Get<SweetFlora[,]>(flora, "m_trees");

		SweetFlora old = trees.Cast<SweetFlora>().First((t) => t != null);
		old.Setup(old.gridX, old.gridZ, 1f, 0.99f, 0f, 0f, 0f);
		Program.Advance(3f);
		// With these arguments the tree is destroyed within 3 s. Unity's null check on it is true,
		// and its grid cell is cleared.
		Assert.True(old == null);
		Assert.Null(trees[old.gridX, old.gridZ]);

		foreach (SweetFlora tree in trees.Cast<SweetFlora>().Where((t) => t != null))
		{
			// Every tree gets the same long-lived arguments. Time then jumps to 4 seasons, the
			// spring after a full year, where spreading must raise the count within 0.1 s.
			tree.Setup(tree.gridX, tree.gridZ, 1e6f, 0.6f, 0f, 0f, 0f);
		}
		int before = flora.m_totalTrees;
		Seasons.instance.time = 4f * SeasonSeconds;
		Program.Advance(0.1f);
		int after = flora.m_totalTrees;
		Assert.True(after > before);
		Program.Advance(2f);
		// Two seconds later the count may have fallen but must not have grown past the spread.
		Assert.True(flora.m_totalTrees <= after);

		// A spring with fewer than ten trees left plants anew around the survivors.
		SweetFlora[] survivors = trees.Cast<SweetFlora>().Where((t) => t != null).Take(9).ToArray();
		foreach (SweetFlora tree in trees.Cast<SweetFlora>().Where((t) => t != null))
		{
			bool survives = survivors.Contains(tree);
			// The nine survivors get long-lived arguments; every other tree gets the arguments
			// that killed the first one.
			tree.Setup(tree.gridX, tree.gridZ, survives ? 1e6f : 1f, survives ? 0.1f : 0.99f, 0f, 0f, 0f);
		}
		Program.Advance(3f);
		// Eight seasons is the spring after the second year.
		Seasons.instance.time = 8f * SeasonSeconds;
		Program.Advance(10f);
		Assert.True(flora.m_totalTrees > 10);
		// Each survivor is still the object in its own grid cell.
		Assert.All(survivors, (t) => Assert.Same(t, trees[t.gridX, t.gridZ]));
		Assert.Equal(flora.m_totalTrees, trees.Cast<SweetFlora>().Count((t) => t != null));
		Assert.Equal(flora.m_totalTrees + flora.m_totalPlants, UnityEngine.Object.FindObjectsOfType<SweetFlora>().Length);

		// Three is set first so that the loop's first step, to One, is a real change.
		Quality.preset = QualityPreset.Three;
		foreach (QualityPreset preset in new[] { QualityPreset.One, QualityPreset.Three, QualityPreset.Two })
		{
			Quality.preset = preset;
			Program.Advance(0.1f);
			FloraSettings[] caps = { flora.TreeMaxAllowedDesktop, flora.PlantMaxAllowed };
			// One picks each cap's Low, Two its Medium and Three its High. The tree cap is the
			// desktop one.
			int[] expected = caps.Select((c) => preset == QualityPreset.One ? c.Low : preset == QualityPreset.Two ? c.Medium : c.High).ToArray();
			Assert.Equal(expected, new[] { Get<int>(flora, "m_maxTrees"), Get<int>(flora, "m_maxPlants") });
		}
	}

	[Fact]
	public void TexturePresetSwapsTheMountainMaterial()
	{
		Renderer renderer = Generate(10f).MountainRenderer;

		Quality.preset = QualityPreset.Two;
		// Two, then Three, makes sure the last assignment is a change.
		Quality.preset = QualityPreset.Three;
		Program.Advance(0.1f);
		Assert.StartsWith("Mountain_High", renderer.sharedMaterial.name);

		// With Mountain_Low registered as null, the One preset leaves the renderer on the High
		// material.
		Resources.Register("Mountain/Mountain_Low", null);
		Quality.preset = QualityPreset.One;
		Program.Advance(0.1f);
		Assert.StartsWith("Mountain_High", renderer.sharedMaterial.name);
	}

	[Fact]
	public void ADayPassesInDayLengthMinutes()
	{
		Generate(1f);
		TimeSaver time = TimeSaver.instance;
		// At 12 minutes a day, one game hour is 30 real seconds: 12 × 60 / 24.
		time.DayLengthInMinutes = 12f;
		time.Hour = 5.5f;
		Program.Advance(0.1f);
		Assert.True(World.IsNight);

		Program.Advance(30f);
		Assert.Equal(6.5f, time.Hour, 1);
		Assert.True(World.IsDay);

		time.Hour = 23.9f;
		// Six seconds is 0.2 hours, so 23.9 wraps past midnight to 0.1.
		Program.Advance(6f);
		Assert.Equal(0.1f, time.Hour, 1);
		Assert.True(World.IsNight);
	}

	[Fact]
	public void AYearTurnsTheSeasonsAndTheWeather()
	{
		Generate(10f);
		Seasons seasons = Seasons.instance;
		// One-minute days and one-day seasons make a 240 s year. The 7230 frames of 1/30 s cover
		// 241 s: the whole year and the first second of the next spring.
		TimeSaver.instance.DayLengthInMinutes = 1f;
		seasons.DaysPerSeason = 1f;
		seasons.time = 0f;
		int changes = 0;
		EventManager.instance.AddListener<WeatherChanged>((e) => changes++);

		var order = new System.Collections.Generic.List<Season> { seasons.current };
		for (int frame = 0; frame < 241 * 30; frame++)
		{
			Program.Advance(1f / 30f);
			if (seasons.current != order.Last())
			{
				order.Add(seasons.current);
			}
		}
		Assert.Equal(new[] { Season.Spring, Season.Summer, Season.Autumn, Season.Winter, Season.Spring }, order);
		// After one full year, cycles must read 1.
		Assert.Equal(1, seasons.cycles);
		Assert.InRange(changes, 10, 17);
	}

	[Fact]
	public void PrecipitationFollowsCoverAndSeason()
	{
		MountainMeshMangler mountain = Generate();
		Weather weather = Weather.instance;
		MountainSound sound = MountainSound.instance;
		foreach (WeatherSettings s in new[] { weather.SpringSettings, weather.SummerSettings, weather.AutumnSettings, weather.WinterSettings })
		{
			// A cover of 2 in every season keeps the sky raining or snowing. Setting one season's
			// bounds to 0 clears it.
			s.CloudCoverMin = s.CloudCoverMax = 2f;
		}

		// One season in is summer: rain and not snow, and MountainSound follows the weather.
		Seasons.instance.time = SeasonSeconds;
		Program.Advance(6f);
		Assert.True(weather.isRaining && sound.raining && !weather.isSnowing);

		weather.AutumnSettings.CloudCoverMin = weather.AutumnSettings.CloudCoverMax = 0f;
		// With autumn's cover at 0 the rain stops and a rainbow shows.
		Seasons.instance.time = 2f * SeasonSeconds;
		Program.Advance(1f);
		Assert.True(!weather.isRaining && !sound.raining && weather.Rainbow.enabled);

		// Winter turns the precipitation to snow, which raises snowAccum and brings snowLine below
		// HighestSnowLine.
		Seasons.instance.time = 3f * SeasonSeconds;
		Program.Advance(10f);
		Assert.True(weather.isSnowing && sound.snowing && !weather.isRaining);
		Assert.True(mountain.snowAccum > 0f);
		Assert.True(mountain.snowLine < mountain.HighestSnowLine);

		weather.SpringSettings.CloudCoverMin = weather.SpringSettings.CloudCoverMax = 0f;
		// Back in spring with no cover, no snow falls.
		Seasons.instance.time = 4f * SeasonSeconds;
		Program.Advance(1f);
		Assert.False(weather.isSnowing || sound.snowing);
	}

	[Fact]
	public void PlaguesTintTheSnowAndReplaceEachOther()
	{
		Generate(10f);
		Weather weather = Weather.instance;
		// Skies that always rain or snow and fogs that always show.
		foreach (WeatherSettings s in new[] { weather.SpringSettings, weather.SummerSettings, weather.AutumnSettings, weather.WinterSettings })
		{
			s.CloudCoverMin = s.CloudCoverMax = 2f;
			s.ChanceOfFog = 1f;
		}
		// Plagues are chosen by kind, not by index: the first snow-like one and the first with
		// particles.
		Plague frost = weather.Plagues.First((p) => p.IsSnowlike);
		Plague ash = weather.Plagues.First((p) => p.hasParticles);

		frost.Begin();
		Program.Advance(10f);
		Assert.True(weather.isSnowing);
		// Within 10 s the snow colour comes near the frost's SnowColor.
		Assert.True(Near(Get<Color>(weather, "m_snowColor"), frost.SnowColor));

		// Particles replace the frost, bring fog and hold off rain and, in winter, snow.
		ash.Begin();
		Program.Advance(10f);
		Assert.False(frost.isActive || weather.snowPlague);
		Assert.True(ash.isActive);
		Assert.True(Near(weather.fogTint, ash.FogTint));
		Assert.True(weather.isFoggy && !weather.isRaining);
		// Even in winter with full cover, no snow falls while the ash is active.
		Seasons.instance.time = 3f * SeasonSeconds;
		Program.Advance(6f);
		Assert.False(weather.isSnowing);
	}
}
