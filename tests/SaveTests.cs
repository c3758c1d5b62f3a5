/*
 * Saves a played world, rebuilds the scene from the same data directory and compares what loads
 * with what was saved. It also checks the save button and how an incomplete save is handled. Start
 * builds the scene on a given or new directory with Random seeded at 7, and Until advances 1/30 s
 * frames up to a frame limit. The helpers turn state into comparable values: World and Options
 * join settings into strings, Places and Debris list local positions under a text key, and Near
 * compares such lists.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using DynamicText;
using Xunit;

public class SaveTests
{
	const float Frame = 1f / 30f;

	static string Start(string dir = null)
	{
		// Passing a directory back in reuses it, so a second Start loads what the first one saved.
		dir = dir ?? Directory.CreateTempSubdirectory().FullName;
		Environment.SetEnvironmentVariable("GAME_DATA_DIR", dir);
		PlayerLoop.Reset();
		MenuMain.IsSaving = false;
		UnityEngine.Random.InitState(7);
		Scene.Build();
		return dir;
	}

	static void Until(Func<bool> done, int maxFrames)
	{
		for (int i = 0; !done(); i++)
		{
			Assert.True(i < maxFrames, "timed out");
			Program.Advance(Frame);
		}
	}

	/// <summary>
	/// A save whose static mountain file holds no arrays; the other files only have to be there.
	/// </summary>
	static void WriteIncompleteSave(string dir)
	{
		SaveGame.WriteToFile("grmbusosdl.sav", (writer) => {
			// The 1u, two zero vectors and seven -1 values make up the whole file. The load must
			// treat it as incomplete.
			writer.Write(1u);
			writer.Write(Vector3.zero);
			writer.Write(Vector3.zero);
			for (int i = 0; i < 7; i++)
			{
				writer.Write(-1);
			}
		});
		foreach (string file in new[] { "dhfugqoeofig.sav", "fhwerpposdfu.sav", SaveGame.DynamicFile })
		{
			File.WriteAllBytes(Path.Combine(dir, file), new byte[0]);
		}
	}

	/// <summary>
	/// Local positions by a key, in key and x order.
	/// </summary>
	static List<KeyValuePair<string, Vector3>> Places<T>(Func<T, string> key) where T : Component
	{
		// Sorting by key and then by x gives both runs the same order, whatever order
		// FindObjectsOfType returns. Ties keep their found order, because OrderBy is stable.
		return UnityEngine.Object.FindObjectsOfType<T>().Select((c) => new KeyValuePair<string, Vector3>(key(c), c.transform.localPosition))
			.OrderBy((p) => p.Key).ThenBy((p) => p.Value.x).ToList();
	}

	static List<KeyValuePair<string, Vector3>> Debris()
	{
		// The key joins the id, the parentId and the id of the debris this piece is nested under,
		// or 0 at the top level. The search starts at the parent transform so it cannot find the
		// piece itself.
		return Places<SpaceDebris>((d) => d.id + "/" + d.parentId + "/" + (d.parentId > 0 ? d.transform.parent.GetComponentInParent<SpaceDebris>().id : 0));
	}

	static void Near(List<KeyValuePair<string, Vector3>> expected, List<KeyValuePair<string, Vector3>> actual)
	{
		// Keys must match exactly and in order. Only positions get the 0.01 tolerance, and a
		// failure names the key.
		Assert.Equal(expected.Select((p) => p.Key), actual.Select((p) => p.Key));
		for (int i = 0; i < expected.Count; i++)
		{
			Assert.True(Vector3.Distance(expected[i].Value, actual[i].Value) < 0.01f, expected[i].Key);
		}
	}

	static string World()
	{
		var mountain = MountainMeshMangler.instance;
		var snow = (Color)Scene.Field(Weather.instance, "m_snowColor").GetValue(Weather.instance);
		// The floats pass through their text form, so a loaded world must match to the printed
		// digits, not within a tolerance.
		return TimeSaver.instance.Hour + " " + Seasons.instance.time + " " + Seasons.instance.current + " " + mountain.snowLine + " "
			+ mountain.snowAccum + " " + mountain.TotalPlaytime + " " + Weather.instance.Clouds.cumulusCoverage + " " + snow.r + " " + snow.g;
	}

	static string Options()
	{
		return SaveGame.ThinkingAllowed + " " + SaveGame.AutoCamera + " " + SaveGame.DevMenu + " " + SaveGame.Resolution + " " + Quality.preset;
	}

	/// <summary>
	/// The hue, saturation and value on the first renderer of a rock, tree or plant.
	/// </summary>
	static string Colour(Component c)
	{
		var properties = new MaterialPropertyBlock();
		c.GetComponentInChildren<Renderer>().GetPropertyBlock(properties);
		// A property that was never set reads 0, so the string " 0 0 0" means no colour was
		// assigned. The checks after saving rely on this.
		return " " + properties.GetFloat(MaterialProperties.Hue) + " " + properties.GetFloat(MaterialProperties.Saturation) + " " + properties.GetFloat(MaterialProperties.Value);
	}

	[Fact]
	public void SavedWorldLoadsAsItWasSaved()
	{
		string dir = Start();
		// Generation and the first planting; the flora's static file is written last.
		Until(() => File.Exists(Path.Combine(dir, "dhfugqoeofig.sav")), 60000);
		// Two top-level pieces are needed so one can be nested under the other and the nesting
		// checked after loading.
		Until(() => UnityEngine.Object.FindObjectsOfType<SpaceDebris>().Count((d) => d.parentId == 0) >= 2, 3000);
		SpaceDebris[] landed = UnityEngine.Object.FindObjectsOfType<SpaceDebris>().Where((d) => d.parentId == 0).ToArray();
		landed[1].SetParent(landed[0], false);
		// 3.5 seasons in seconds lands in the middle of the fourth season, winter, which is
		// asserted below.
		Seasons.instance.time = 3.5f * Seasons.instance.DaysPerSeason * TimeSaver.instance.DayLengthInMinutes * 60f;
		Program.Advance(2f);
		// A frost's snow builds up on the mountain and tints it.
		Weather.instance.Plagues.First((p) => p.IsSnowlike).Begin();
		Until(() => MountainMeshMangler.instance.snowAccum > 0.1f, 600);
		// These options are changed again after the save, so a match after the reload shows they
		// came from the save.
		SaveGame.ThinkingAllowed = false;
		SaveGame.AutoCamera = true;
		SaveGame.DevMenu = true;
		SaveGame.Resolution = GameResolution.Wide;
		Quality.preset = QualityPreset.Three;

		// An autosave still running would leave MenuMain.IsSaving set past the rebuild.
		Until(() => !MenuMain.IsSaving, 200);
		SaveGame.Save();
		// Everything read from here on is the reference the reloaded world must match.
		Mesh mesh = MountainMeshMangler.instance.MountainTop.mesh;
		Vector3[] vertices = mesh.vertices;
		int[] triangles = mesh.triangles;
		Color[] colors = mesh.colors;
		Color[] heightmap = MountainMeshMangler.instance.heightmap.GetPixels();
		string world = World(), options = Options();
		var debris = Debris();
		var flora = Places<SweetFlora>((f) => f.transform.parent.name + Colour(f));
		// Only rocks on top of the mountain are compared by colour; the others are keyed by their
		// parent's name alone.
		var rocks = Places<SweetRock>((r) => r.transform.parent.name + (r.onTopOfMountain ? Colour(r) : ""));
		Assert.NotEqual(" 0 0 0", Colour(UnityEngine.Object.FindObjectOfType<SweetFlora>()));
		Assert.NotEqual(" 0 0 0", Colour(UnityEngine.Object.FindObjectsOfType<SweetRock>().First((r) => r.onTopOfMountain)));
		Assert.Contains(Season.Winter.ToString(), world);
		// SaveGame.Init and the Small and One values change the static options, so the load has to
		// restore them.
		SaveGame.Init();
		SaveGame.Resolution = GameResolution.Small;
		Quality.preset = QualityPreset.One;

		Start(dir);
		Assert.True(SaveGame.IsLoading);
		Assert.Equal(options, Options());
		// The mountain, the time, the weather and the debris come in one frame; then the flora.
		Until(() => MountainMeshMangler.instance.generated, 3);
		Assert.Equal(world, World());
		Near(debris, Debris());
		mesh = MountainMeshMangler.instance.MountainTop.mesh;
		// The arrays are compared element by element with exact equality, so the mesh and
		// heightmap must round-trip unchanged.
		Assert.Equal(vertices, mesh.vertices);
		Assert.Equal(triangles, mesh.triangles);
		Assert.Equal(colors, mesh.colors);
		Assert.Equal(heightmap, MountainMeshMangler.instance.heightmap.GetPixels());
		// The flora comes after the mountain, so its positions are compared only once IsLoading
		// clears.
		Until(() => !SaveGame.IsLoading, 1000);
		Near(flora, Places<SweetFlora>((f) => f.transform.parent.name + Colour(f)));
		Near(rocks, Places<SweetRock>((r) => r.transform.parent.name + (r.onTopOfMountain ? Colour(r) : "")));

		Program.Advance(Frame);
		Assert.Equal(MountainGeneration.State.Thinking, UnityEngine.Object.FindObjectOfType<MountainGeneration>().m_state);
		Assert.True(MessageUI.instance.isThought);
	}

	[Fact]
	public void SaveButtonSavesOnceAndNotWhileLoadingOrInAnExtinction()
	{
		string dir = Directory.CreateTempSubdirectory().FullName;
		Environment.SetEnvironmentVariable("GAME_DATA_DIR", dir);
		WriteIncompleteSave(dir);
		Start(dir);
		Program.Advance(Frame);
		var menu = UnityEngine.Object.FindObjectOfType<MenuMain>();
		Assert.True(SaveGame.IsLoading);
		// A press during loading starts nothing, and the button's font does not turn bold.
		menu.SaveButton.Pressed();
		Assert.NotSame(menu.BoldFont, menu.SaveButton.font);

		// The incomplete save restarts the scene with a new mountain.
		Program.Advance(Frame);
		Program.Advance(Frame);
		menu = UnityEngine.Object.FindObjectOfType<MenuMain>();
		int began = 0;
		// Counting SavingBegan shows whether a second press during the save, or a press during an
		// extinction, starts another save.
		EventManager.instance.AddListener<SavingBegan>((evt) => began++);
		menu.SaveButton.Pressed();
		// Bold marks a save that was pressed or is running. It is still bold about 2 s after the
		// press and back to NormalFont by about 3.5 s.
		Assert.Same(menu.BoldFont, menu.SaveButton.font);
		Program.Advance(Frame);
		Assert.True(MenuMain.IsSaving);
		menu.SaveButton.Pressed();
		Program.Advance(2f);
		Assert.Equal(1, began);
		Assert.Same(menu.BoldFont, menu.SaveButton.font);
		Program.Advance(1.5f);
		Assert.Same(menu.NormalFont, menu.SaveButton.font);
		Assert.True(File.Exists(Path.Combine(dir, SaveGame.DynamicFile)));
		Program.Advance(1f);
		// IsSaving stays set after the font returns to normal and clears within one more second.
		Assert.False(MenuMain.IsSaving);

		// During an extinction a press begins no save, so the count stays at 1.
		SpaceDebrisManager.instance.BeginExtinction();
		menu.SaveButton.Pressed();
		Program.Advance(Frame);
		Assert.Equal(1, began);
	}

	[Fact]
	public void IncompleteStaticSaveIsDeletedForANewMountain()
	{
		string dir = Directory.CreateTempSubdirectory().FullName;
		Environment.SetEnvironmentVariable("GAME_DATA_DIR", dir);
		WriteIncompleteSave(dir);
		Start(dir);
		Assert.True(SaveGame.IsLoading);

		Program.Advance(Frame);
		Program.Advance(Frame);
		// Within two frames every .sav file in dir is gone, including the three written empty, and
		// loading has ended.
		Assert.Empty(Directory.GetFiles(dir, "*.sav"));
		Assert.False(SaveGame.IsLoading);
		Program.Advance(1f);
		// A second later the new mountain's generation has reached the Thanks state.
		Assert.Equal(MountainGeneration.State.Thanks, UnityEngine.Object.FindObjectOfType<MountainGeneration>().m_state);
	}
}
