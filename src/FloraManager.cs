/*
 * Seeds, grows and saves the rocks, trees and plants on the generated mountain. Each kind lives in
 * its own 2D grid of cells that are GridSize units wide. Populate runs PlaceRocks, PlaceTrees and
 * PlacePlants one after another as coroutines, waiting on the shared m_bPlacing flag between them,
 * and then writes the static save. Save writes the living flora to a separate file. Each frame,
 * Update ticks every tree and plant and removes any whose Tick reports death; once per spring
 * cycle it also lets grown flora spread into empty neighbouring cells. Grid sizes must be set by
 * _Populate or LoadStatic before EnsureGrids allocates the arrays, and any rock cell, including a
 * DummyRock marker, blocks new flora.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class FloraManager : MonoBehaviour
{
	/// <summary>
	/// Set in Awake and cleared in OnDestroy, so it is null before the first Awake and after this
	/// object is destroyed.
	/// </summary>
	public static FloraManager instance { get; private set; }

	[SerializeField] FloraData Settings;

	[SerializeField] SweetFlora FloraPrefab;
	[SerializeField] SweetRock RockPrefab;
	[SerializeField] Animation GrowAnimation;
	/// <summary>
	/// Shared marker stored in m_rocks cells that hold debris or an impact, so that placement skips
	/// those cells. It is never counted in m_totalRocks, and SerializeStatic leaves it out.
	/// </summary>
	public SweetRock DummyRock;

	/// <summary>
	/// Names under the Resources "Rocks/" folder that CreateRock(string) loads. PlaceRocks spawns
	/// the first two FloatRocks after shuffling the array, so FloatRocks needs at least two
	/// entries.
	/// </summary>
	public string[] SubRocks;
	public string[] FloatRocks;

	/// <summary>
	/// Start and the flora quality listener copy the Low, Medium or High values of the desktop tree
	/// limits and the plant limits into m_maxTrees and m_maxPlants.
	/// </summary>
	public FloraSettings TreeMaxAllowedMobile;
	public FloraSettings TreeMaxAllowedDesktop;
	public FloraSettings PlantMaxAllowed;

	/// <summary>
	/// World units per grid cell along X and Z. _Populate divides the mountain bounds by this
	/// value, so a mountain 1500 units wide gives 100 cells at 15.
	/// </summary>
	public float GridSize = 15.0f;

	// came from flora data

	[SerializeField] List<string> TreeTypes = new List<string>();
	[SerializeField] List<string> PlantTypes = new List<string>();
	[SerializeField] List<string> RockTypes = new List<string>();

	Transform m_transform;

	/// <summary>
	/// Set by _Populate from the mountain bounds or by LoadStatic from the save. Both sizes must be
	/// set before EnsureGrids first allocates the arrays.
	/// </summary>
	int m_gridSizeX, m_gridSizeZ;

	/// <summary>
	/// All three grids are indexed [x cell, z cell]. A cell holds at most one rock, one tree and
	/// one plant, and a non-null rock cell stops new trees and plants from being placed there.
	/// </summary>
	SweetRock[,] m_rocks;
	SweetFlora[,] m_trees;
	SweetFlora[,] m_plants;

	int m_maxTrees;
	/// <summary>
	/// Live counts that track the grids: the Place and Add methods raise them, and Update lowers
	/// them when Tick reports a death.
	/// </summary>
	public int m_totalTrees;

	int m_maxPlants;
	public int m_totalPlants;
	public int m_totalRocks;

	/// <summary>
	/// Saturation noise must exceed this for a tree to be placed. PlaceRocks reuses the same 0.7 as
	/// a shrink factor for neighbouring rocks and as its sub-rock saturation test.
	/// </summary>
	const float kTreeSaturationThreshold = 0.7f;

	/// <summary>
	/// Orthographic size of the heightmap camera, which is half the world extent the heightmap
	/// covers. SampleHeightmap maps world X and Z through this range.
	/// </summary>
	float m_heightmapHalfDim;

	bool m_bPlacePlants = true;

	/// <summary>
	/// Shared by the three placement coroutines. _Populate polls it so that they run one at a time.
	/// </summary>
	bool m_bPlacing;

	/// <summary>
	/// Seasons cycle number that last spread seed. Update seeds only when the current spring cycle
	/// is newer than this, so spreading happens once per cycle.
	/// </summary>
	int m_lastSeedCycle;

	/// <summary>
	/// Seconds left until the next tree rustle.
	/// </summary>
	float m_rustleTimer;
	/// <summary>
	/// Rotating index into the trees' grid order that picks which tree plays the next rustle.
	/// </summary>
	int m_rustleIndex;

	/// <summary>
	/// True while either coroutine started by Load is still running.
	/// </summary>
	public bool IsLoading { get { return m_bStaticLoading || m_bDynamicLoading; } }

	const string kGrowAnimName = "grow";

	MountainMeshMangler Mountain { get { return MountainMeshMangler.instance; } }



	void Awake()
	{
		instance = this;
	}

	void OnDestroy()
	{
		instance = null;
	}

	
	void Start()
	{
		// Cached transform used as the parent for every rock and flora this manager creates.
		m_transform = transform;

		// Default caps, which stay in force until a flora quality change event arrives.
		m_maxTrees = TreeMaxAllowedDesktop.Medium;
		m_maxPlants = PlantMaxAllowed.Medium;

		// animation
		GrowAnimation.AddClip(GrowAnimation.clip, kGrowAnimName);

		// Random delay before the first rustle, drawn from the same range used to reset the timer
		// in Update.
		m_rustleTimer = UnityEngine.Random.Range(Settings.RustleSecondsMin, Settings.RustleSecondsMax);

		// Changing the caps does not remove existing flora. A lower cap only stops further
		// spreading and placement above it.
		EventManager.instance.AddListener<QualitySettingChanged>(delegate(QualitySettingChanged evt) {
			if(evt.setting == QualitySetting.Flora)
			{
				switch(Quality.flora)
				{
					case QualityLevel.Low:
					m_maxTrees = TreeMaxAllowedDesktop.Low;
					m_maxPlants = PlantMaxAllowed.Low;
					break;
					
					case QualityLevel.Medium:
					m_maxTrees = TreeMaxAllowedDesktop.Medium;
					m_maxPlants = PlantMaxAllowed.Medium;
					break;

					case QualityLevel.High:
					m_maxTrees = TreeMaxAllowedDesktop.High;
					m_maxPlants = PlantMaxAllowed.High;
					break;
				}
			}
		});

		EventManager.instance.AddListener<SpaceDebrisDestroyed>(delegate(SpaceDebrisDestroyed evt) {
			// Only top-level debris, with parentId 0, clears its cell marker.
			if(evt.debris.parentId != 0)
			{
				return;
			}
			RemoveDebris(evt.debris);
		});


		// When a save is loading, LoadStatic restores the heightmap size and the species lists, so
		// the random setup below is skipped.
		if(SaveGame.IsLoading)
		{
			return;
		}

		// load settings
		m_heightmapHalfDim = Mountain.HeightmapCamera.GetComponent<Camera>().orthographicSize;

		// Picks how many species of each kind this mountain uses and fills the lists; placement
		// later draws names from them at random.
		Settings.ChooseTreeTypes(UnityEngine.Random.Range(Settings.TreeSpeciesMin, Settings.TreeSpeciesMax), TreeTypes);
		Settings.ChoosePlantTypes(UnityEngine.Random.Range(Settings.PlantSpeciesMin, Settings.PlantSpeciesMax), PlantTypes);
		Settings.ChooseRockTypes(UnityEngine.Random.Range(Settings.RockTypesMin, Settings.RockTypesMax), RockTypes);
	}

	void EnsureGrids()
	{
		// Allocates only once. Changing the grid sizes later does not resize arrays that already
		// exist.
		if(m_trees == null)
		{
			Debug.Log("Building flora grids with dimensions " + m_gridSizeX + "x" + m_gridSizeZ);
			
			m_trees = new SweetFlora[m_gridSizeX, m_gridSizeZ];
			m_plants = new SweetFlora[m_gridSizeX, m_gridSizeZ];
			m_rocks = new SweetRock[m_gridSizeX, m_gridSizeZ];
		}
	}

	const string staticSaveFile = "dhfugqoeofig.sav";
	const uint staticSaveVersion = 1;

	const string dynamicSaveFile = "fhwerpposdfu.sav";
	const uint dynamicSaveVersion = 1;

	/// <summary>
	/// The dynamic file holds state that changes over time: the seed cycle and the living flora.
	/// The static file holds the layout chosen when the mountain was populated.
	/// </summary>
	public void Save()
	{
		SaveGame.WriteToFile(dynamicSaveFile, SerializeDynamic);
	}

	public void SaveStatic()
	{
		SaveGame.WriteToFile(staticSaveFile, SerializeStatic);
	}

	/// <summary>
	/// Both loaders run as parallel coroutines, so callers should poll IsLoading. StartCoroutine
	/// runs LoadStatic up to its first yield at once, so the grid sizes are read before
	/// LoadDynamic's AddFlora calls reach EnsureGrids.
	/// </summary>
	public void Load()
	{
		StartCoroutine(LoadStatic());
		StartCoroutine(LoadDynamic());
	}

	/// <summary>
	/// Writes in the same order LoadStatic reads: version, grid sizes, half dimension, the three
	/// lists, the rock count, then the rocks.
	/// </summary>
	void SerializeStatic(BinaryWriter writer)
	{
		writer.Write(staticSaveVersion);

		writer.Write(m_gridSizeX);
		writer.Write(m_gridSizeZ);
		writer.Write(m_heightmapHalfDim);

		WriteList(writer, TreeTypes);
		WriteList(writer, PlantTypes);
		WriteList(writer, RockTypes);

		var rocksOfMine = GetComponentsInChildren<SweetRock>();

		// The written count is one less than the number of child rocks, pairing with the DummyRock
		// skip in the loop below.
		writer.Write(rocksOfMine.Length-1);

		foreach(var r in rocksOfMine)
		{
			if(r == DummyRock)
			{
				continue;
			}
			SweetRock.Serialize(writer, r);
		}
	}

	bool m_bStaticLoading;

	/// <summary>
	/// A missing file gives a null reader and loads nothing. Only rocks that report onTopOfMountain
	/// go into the grid and are reparented.
	/// </summary>
	IEnumerator LoadStatic()
	{
		m_bStaticLoading = true;

		using(var reader = SaveGame.GetFileReader(staticSaveFile))
		{
			if(reader != null)
			{
				uint saveVersion = reader.ReadUInt32();

				m_gridSizeX = reader.ReadInt32();
				m_gridSizeZ = reader.ReadInt32();
				m_heightmapHalfDim = reader.ReadSingle();

				ReadList(reader, TreeTypes);
				ReadList(reader, PlantTypes);
				ReadList(reader, RockTypes);

				int rockCount = reader.ReadInt32();

				// Yields after every two objects that deserialize successfully; null results don't
				// count. For example, five valid rocks yield after the second and the fourth.
				int loadThisFrame = 2;
				for(int i = 0; i < rockCount; i++)
				{
					var rock = SweetRock.Deserialize(reader, saveVersion);
					if(rock)
					{
						if(rock.onTopOfMountain)
						{
							AddRock(rock);
						}

						loadThisFrame--;
					}

					if(loadThisFrame == 0)
					{
						loadThisFrame = 2;
						yield return null;
					}
				}
			}
		}

		m_bStaticLoading = false;
	}		

	/// <summary>
	/// Writes an int count, then each string with BinaryWriter's length-prefixed string format,
	/// which ReadList reverses.
	/// </summary>
	void WriteList(BinaryWriter writer, List<string> list)
	{
		writer.Write(list.Count);
		for(int i = 0; i < list.Count; i++)
		{
			writer.Write(list[i]);
		}
	}

	void ReadList(BinaryReader reader, List<string> toList)
	{
		// Clears the list first, so the loaded values replace the current ones instead of being
		// added to them.
		toList.Clear();
		int count = reader.ReadInt32();
		for(int i = 0; i < count; i++)
		{
			toList.Add(reader.ReadString());
		}
	}

	/// <summary>
	/// Collects trees before plants in each cell. Load order does not matter, because AddFlora
	/// places each flora by its own stored grid coordinates.
	/// </summary>
	void SerializeDynamic(BinaryWriter writer)
	{
		writer.Write(dynamicSaveVersion);

		writer.Write(m_lastSeedCycle);

		List<SweetFlora> floraList = new List<SweetFlora>();

		for(int i = 0; i < m_gridSizeX; i++)
		{
		    for(int j = 0; j < m_gridSizeZ; j++)
		    {
		    	if(m_trees[i,j] != null)
		    	{
		    		floraList.Add(m_trees[i,j]);
		    	}

				if(m_plants[i,j] != null)
		    	{
		    		floraList.Add(m_plants[i,j]);
		    	}
			}
		}

		writer.Write(floraList.Count);

		foreach(var f in floraList)
		{
			SweetFlora.Serialize(writer, f);
		}
	}

	bool m_bDynamicLoading;

	/// <summary>
	/// Uses the same two-per-frame pacing as LoadStatic.
	/// </summary>
	IEnumerator LoadDynamic()
	{
		m_bDynamicLoading = true;

		using(var reader = SaveGame.GetFileReader(dynamicSaveFile))
		{
			if(reader != null)
			{
				uint saveVersion = reader.ReadUInt32();

				m_lastSeedCycle = reader.ReadInt32();

				int floraCount = reader.ReadInt32();

				int loadThisFrame = 2;
				for(int i = 0; i < floraCount; i++)
				{
					var flora = SweetFlora.Deserialize(reader, saveVersion);

					if(flora)
					{
						AddFlora(flora);
						loadThisFrame--;
					}

					if(loadThisFrame == 0)
					{
						loadThisFrame = 2;
						yield return null;
					}
				}
			}
		}

		m_bDynamicLoading = false;
	}

	/// <summary>
	/// Stores the flora in the cell named by its own gridX and gridZ: Plant type goes in the plant
	/// grid, and every other type goes in the tree grid. An existing occupant is overwritten, but
	/// the count still rises.
	/// </summary>
	void AddFlora(SweetFlora flora)
	{
		EnsureGrids();

		int gridX = flora.gridX;
		int gridZ = flora.gridZ;

		if((gridX >= 0 && gridX < m_gridSizeX) && (gridZ >= 0 && gridZ < m_gridSizeZ))
		{
			if(flora.Info.Type == SweetFloraType.Plant)
			{
				m_plants[gridX, gridZ] = flora;
				m_totalPlants++;
			}
			else
			{
				m_trees[gridX, gridZ] = flora;
				m_totalTrees++;
			}
		}
		else
		{
			Debug.LogError("Flora " + flora.name + " tried to add with out of bounds grid location (" + gridX + "," + gridZ + ")");
		}
	}

	/// <summary>
	/// A rock with an out-of-bounds location is logged, but it is still reparented under this
	/// manager.
	/// </summary>
	void AddRock(SweetRock rock)
	{
		EnsureGrids();

		int rgx = (int)rock.gridLocation.x;
		int rgz = (int)rock.gridLocation.y;

		if((rgx >= 0 && rgx < m_gridSizeX) && (rgz >= 0 && rgz < m_gridSizeZ))
		{
			m_rocks[rgx, rgz] = rock;
			m_totalRocks++;
		}
		else
		{
			Debug.LogError("Tried to add rock " + rock.name + " at out of bounds grid location " + rock.gridLocation);
		}

		rock.transform.parent = m_transform;
	}


	/// <summary>
	/// Marks the debris cell with DummyRock only when the cell is empty, so a real rock is never
	/// replaced.
	/// </summary>
	public void AddDebris(SpaceDebris debris)
	{
		EnsureGrids();

		int rgx = (int)debris.gridLocation.x;
		int rgz = (int)debris.gridLocation.y;

		if((rgx >= 0 && rgx < m_gridSizeX) && (rgz >= 0 && rgz < m_gridSizeZ))
		{
			if(m_rocks[rgx, rgz] == null)
			{
				m_rocks[rgx, rgz] = DummyRock;
			}
		}
		else
		{
			Debug.LogError("Tried to add debris " + debris.info.name + " at out of bounds grid location " + debris.gridLocation);
		}
	}

	/// <summary>
	/// Clears the cell only if it still holds the DummyRock marker, so a real rock stays in place.
	/// </summary>
	void RemoveDebris(SpaceDebris debris)
	{
		EnsureGrids();

		int rgx = (int)debris.gridLocation.x;
		int rgz = (int)debris.gridLocation.y;

		if((rgx >= 0 && rgx < m_gridSizeX) && (rgz >= 0 && rgz < m_gridSizeZ))
		{
			if(m_rocks[rgx, rgz] == DummyRock)
			{
				m_rocks[rgx, rgz] = null;
			}
		}
		else
		{
			Debug.LogError("Tried to remove debris " + debris.info.name + " from out of bounds grid location " + debris.gridLocation);
		}
	}

	/// <summary>
	/// Samples the "grow" clip registered in Start at a normalized time (0 is the start, 1 the end)
	/// and returns the scale it produces. Sampling moves GrowAnimation's own transform as a side
	/// effect.
	/// </summary>
	public Vector3 GetGrowScale(float normTime)
	{
		var anim = GrowAnimation[kGrowAnimName];
		anim.enabled = true;
		anim.weight = 1.0f;
		anim.normalizedTime = normTime;
		GrowAnimation.Sample();
		anim.enabled = false;

		return GrowAnimation.transform.localScale;
	}

	public float ChooseGrowTwist()
	{
		return UnityEngine.Random.Range(Settings.GrowTwistAngleMin, Settings.GrowTwistAngleMax);
	}

	public float ChooseGrowVariation()
	{
		return UnityEngine.Random.Range(Settings.GrowScaleVaryMin, Settings.GrowScaleVaryMax);
	}

	public float ChooseTreeVariation()
	{
		return UnityEngine.Random.Range(Settings.TreeVaryMin, Settings.TreeVaryMax);
	}

	/// <summary>
	/// Evaluates the twist curve from Settings at the same normalized time used by GetGrowScale.
	/// </summary>
	public float GetGrowTwist(float normTime)
	{
		return Settings.GrowTwistAnimation.Evaluate(normTime);
	}

	void Update()
	{
		// Nothing ticks until the mountain has been generated.
		if(!Mountain.generated)
		{
			return;
		}

		// True for a single frame per spring cycle: the end of this method stores the cycle
		// number, which turns the flag off until the next cycle.
		bool seasonSeeding = !SaveGame.IsLoading && (Seasons.instance.current == Season.Spring && m_lastSeedCycle < Seasons.instance.cycles);

		int totalPlanted = 0;

		bool doRustle = false;

		if(World.Sound.ambience && m_totalTrees > 0)
		{
			m_rustleTimer -= Time.deltaTime;
			if(m_rustleTimer <= 0.0f)
			{
				doRustle = true;
				m_rustleTimer = UnityEngine.Random.Range(Settings.RustleSecondsMin, Settings.RustleSecondsMax);
				// Advances the index by 2 or 3 (the int overload of Random.Range excludes its
				// maximum), wrapped by the tree count. For example, index 5 with 7 trees advanced
				// by 3 gives 1.
				m_rustleIndex = (m_rustleIndex + UnityEngine.Random.Range(2, 4)) % m_totalTrees;
			}
		}

		// Growth runs on music-scaled time, so a timeScale of 0 stops all ticking.
		float dt = Time.deltaTime * Music.timeScale;

		float ct = Seasons.instance.time;
		bool raining = Weather.instance.isSnowing;
		bool growing = !(Seasons.instance.current == Season.Winter);
		float snowline = Mountain.snowLine;

		// Trees spread once they are at least half grown; plants spread at 0.4.
		const float spreadImpact = 0.5f;
		const float seedImpact = 0.4f;

		// Counts occupied tree cells in grid order. The rustle plays at the first eligible tree
		// whose count is at or past m_rustleIndex.
		int treeIndex = 0;

		for(int i = 0; i < m_gridSizeX; i++)
		{
		    for(int j = 0; j < m_gridSizeZ; j++)
		    {
		    	var tree = m_trees[i,j];

		    	if(tree)
		    	{
		    		if(tree.isAlive)
		    		{
						// if dead remove from tree
						if(tree.Tick(dt, ct, raining, growing, snowline))
						{
							// A true result from Tick means the tree died, so its object is
							// destroyed and its cell freed.
							Destroy(tree.gameObject);
							m_trees[i,j] = null;
							m_totalTrees--;
						}
						else
						{
							if(doRustle)
							{
								// Evergreens rustle all year; other trees rustle only outside
								// winter.
								if(growing || tree.Info.Type == SweetFloraType.EvergreenTree)
								{
									if(treeIndex >= m_rustleIndex)
									{
										World.Sound.PlayTreeRustle(tree.position);
										doRustle = false;
									}
								}
							}

							// Tries the right, left, up and down neighbours in that order and
							// stops at the first success, so each parent adds at most one tree per
							// seeding frame.
							if(seasonSeeding && m_totalTrees < m_maxTrees && tree.growthProgress >= spreadImpact)
							{
								// can we place trees around me?
								// position is based on local noise, slope, and model's disperse values
								var f = TryPlaceTree(i+1, j, tree);
								if(!f)
								{
									f = TryPlaceTree(i-1, j, tree);
								}

								if(!f)
								{
									f = TryPlaceTree(i, j+1, tree);
								}

								if(!f)
								{
									f = TryPlaceTree(i, j-1, tree);
								}

								if(f)
								{
									totalPlanted++;
								}
							}
						}
					}
					// Counts every tree present in a cell, including ones that are no longer
					// alive.
					treeIndex++;
				}

				// plant stuff

				if(m_bPlacePlants)
				{
					var plant = m_plants[i,j];

					if(plant)
					{
						if(plant.isAlive)
						{
							if(plant.Tick(dt, ct, raining, growing, snowline))
							{
								Destroy(plant.gameObject);
								m_plants[i,j] = null;
								m_totalPlants--;
								continue;
							}

							// Works like tree spreading but does not add to totalPlanted.
							if(seasonSeeding && m_totalPlants < m_maxPlants && plant.growthProgress >= seedImpact)
							{
								// can we place plants around me?
								// position is based on local noise, slope, and model's disperse values

								var f = TryPlacePlant(i+1, j, plant);
								if(!f)
								{
									f = TryPlacePlant(i-1, j, plant);
								}

								if(!f)
								{
									f = TryPlacePlant(i, j+1, plant);
								}

								if(!f)
								{
									f = TryPlacePlant(i, j-1, plant);
								}
							}
						}
					}
				}
			}
		}

		if(seasonSeeding)
		{
			Debug.Log("Planted " + totalPlanted + " for cycle " + Seasons.instance.cycles + ". Total trees now " + m_totalTrees + ".");

			// If the population has dropped below 10, a fresh batch is placed with ages from -0.1
			// to 0 and one placement per frame.
			if(m_totalTrees < 10)
			{
				Debug.Log("Total Trees fell to " + m_totalTrees + " so we are reseeding!");
				StartCoroutine(PlaceTrees(-0.1f, 0.0f, true));
			}

			if(m_bPlacePlants && m_totalPlants < 10)
			{
				Debug.Log("Total Plants fell to " + m_totalPlants + " so we are reseeding!");
				StartCoroutine(PlacePlants(-0.1f, 0.0f, true));
			}

			m_lastSeedCycle = Seasons.instance.cycles;
		}
	}


	/// <summary>
	/// The upper bound test only checks equality, because callers always step one cell away from a
	/// valid cell.
	/// </summary>
	SweetFlora TryPlaceTree(int gx, int gz, SweetFlora parent)
	{
		SweetFlora result = null;

		if(gx < 0 || gx == m_gridSizeX ||
			gz < 0 || gz == m_gridSizeZ)
		{
			return result;
		}

		if(m_rocks[gx, gz])
		{
			return result;
		}

		if(m_trees[gx, gz])
		{
			return result;
		}

		// find world position

		float hg = GridSize / 4.0f;

		// Cell corner in world space. The sample point is then jittered by up to GridSize/4 in
		// each axis, which is 3.75 units at 15.
		float x = Mountain.bounds.min.x + gx * GridSize;
		float z = Mountain.bounds.min.z + gz * GridSize;

		float tx = x - hg + hg * 2.0f * UnityEngine.Random.value;
		float tz = z - hg + hg * 2.0f * UnityEngine.Random.value;

		float height, slope;
		SampleHeightmap(tx, tz, out height, out slope);
		float saturation = Mountain.getSatNoise(new Vector3(tx, height, tz));

		if(saturation > kTreeSaturationThreshold)
		{
			// The child takes the parent's species; only the model is chosen at random.
			var treeInfo = parent.Info;
			if(slope <= treeInfo.PlacementSlopeMax && height >= treeInfo.PlacementHeightMin && height <= treeInfo.PlacementHeightMax)
			{
				int modelIndex = UnityEngine.Random.Range(0, treeInfo.Models.Count);
				result = PlaceTree(tx, tz, height, treeInfo, modelIndex);
			}
		}

		// Only a successful placement fills the cell; a failure leaves the neighbour free for the
		// next try.
		if(result)
		{
			SetupWithParent(result, parent, gx, gz);
			
			m_trees[gx, gz] = result;
		}

		return result;
	}

	/// <summary>
	/// Unlike trees, the sample point has no jitter; PlacePlant later offsets the plant by 5 units.
	/// An easep below 0.3 means saturation noise above 0.7.
	/// </summary>
	SweetFlora TryPlacePlant(int gx, int gz, SweetFlora parent)
	{
		SweetFlora result = null;

		if(gx < 0 || gx == m_gridSizeX ||
			gz < 0 || gz == m_gridSizeZ)
		{
			return result;
		}

		if(m_rocks[gx, gz])
		{
			return result;
		}

		if(m_plants[gx, gz])
		{
			return result;
		}

		float x = Mountain.bounds.min.x + gx * GridSize;
		float z = Mountain.bounds.min.z + gz * GridSize;

		float height, slope;
		SampleHeightmap(x,z, out height, out slope);
		float easep = 1.0f - Mountain.getSatNoise(new Vector3(x, height, z));

		if(easep < 0.3f)
		{
			var plantInfo = parent.Info;
			if(slope <= plantInfo.PlacementSlopeMax && height >= plantInfo.PlacementHeightMin && height <= plantInfo.PlacementHeightMax)
			{
				int modelIndex = UnityEngine.Random.Range(0, plantInfo.Models.Count);
				result = PlacePlant(x, z, height, plantInfo, modelIndex);
			}
		}

		if(result)
		{
			SetupWithParent(result, parent, gx, gz);

			m_plants[gx, gz] = result;
		}

		return result;
	}

	/// <summary>
	/// Blends 20% of the child's own sample with 80% of the parent's value. For example, an own
	/// lifespan of 10 and a parent lifespan of 20 give 2 + 16 = 18. Hue is divided by 360 to match
	/// the scale stored by the placement coroutines.
	/// </summary>
	void SetupWithParent(SweetFlora newFlora, SweetFlora parent, int gx, int gz)
	{
		// inherits traits from parents
		float age = UnityEngine.Random.Range(-0.1f, 0.0f);

		float lifeSpan = newFlora.Info.ChooseLifeSpan();
		lifeSpan = (lifeSpan * (1.0f - 0.8f)) + (parent.lifeSpan * 0.8f);

		float vv = Mountain.getValVariation(newFlora.position);
		vv = (vv * (1.0f - 0.8f)) + (parent.valueVariation * 0.8f);

		float hv = Mountain.getHueVariation(newFlora.position) / 360.0f;
		hv = (hv * (1.0f - 0.8f)) + (parent.hueVariation * 0.8f);

		float sv = Mountain.getSatVariation(newFlora.position);
		sv = (sv * (1.0f - 0.8f)) + (parent.saturationVariation * 0.8f);

		newFlora.Setup(gx, gz, lifeSpan, age, hv, vv, sv);
	}

	/// <summary>
	/// Kills every tree and plant whose position lies inside dbounds. It also finds the cell whose
	/// corner is nearest to wpos in XZ, marks that cell with DummyRock if it is empty, and returns
	/// its indices.
	/// </summary>
	public Vector2 ImpactOccurred(Vector3 wpos, Bounds dbounds)
	{
		float x = Mountain.bounds.min.x;
		float z = Mountain.bounds.min.z;

		// The start value is 1000 squared. If every corner is 1000 units or more away, the result
		// stays at cell (0,0).
		float minDiffsq = 1000000.0f;
		Vector2 nearestIndex = Vector2.zero;

		for(int i = 0; i < m_gridSizeX; i++)
		{
			z = Mountain.bounds.min.z;

			for(int j = 0; j < m_gridSizeZ; j++)
			{
				var tree = m_trees[i,j];
				var plant = m_plants[i,j];


				if(tree && dbounds.Contains(tree.position))
				{
					tree.Die();
				}

				if(plant && dbounds.Contains(plant.position))
				{
					plant.Die();
				}

				float dSq = ((wpos.x - x) * (wpos.x - x)) + ((wpos.z - z) * (wpos.z - z));

				if(dSq < minDiffsq)
				{
					minDiffsq = dSq;
					nearestIndex.x = i;
					nearestIndex.y = j;
				}

				z += GridSize;
			}
			x += GridSize;
		}

		int nx = (int)nearestIndex.x;
		int nz = (int)nearestIndex.y;

		if(m_rocks[nx,nz] == null)
		{
			m_rocks[nx,nz] = DummyRock;
		}

		return nearestIndex;
	}

	public List<SweetFlora> GetInternalTrees()
	{
		List<SweetFlora> internals = new List<SweetFlora>();

		// Skips the border cells so that all four neighbours are in range.
		for(int i = 1; i < m_gridSizeX-1; i++)
		{
			for(int j = 1; j < m_gridSizeZ-1; j++)
			{
				if(m_trees[i,j])
				{
					int surroundedCount = 0;
				
					if(m_trees[i-1, j])
						surroundedCount++;

					if(m_trees[i+1, j])
						surroundedCount++;

					if(m_trees[i, j-1])
						surroundedCount++;

					if(m_trees[i, j+1])
						surroundedCount++;
					
					// A tree counts as internal when at least three of its four direct neighbours
					// hold trees.
					if(surroundedCount >= 3)
					{
						internals.Add(m_trees[i,j]);
					}
				}
			}
		}

		return internals;
	}


	/// <summary>
	/// Asks CoolStuff.Map to take world X and Z from the range -half to +half onto texture
	/// coordinates 0 to 1, then reads the heightmap bilinearly. Height comes from the pixel's
	/// grayscale and slope from 1 minus its alpha.
	/// </summary>
	void SampleHeightmap(float x, float z, out float height, out float slope)
	{
		float u = CoolStuff.Map(x, -m_heightmapHalfDim, m_heightmapHalfDim, 0.0f, 1.0f);
		float v = CoolStuff.Map(z, -m_heightmapHalfDim, m_heightmapHalfDim, 0.0f, 1.0f);
		Color tpixel = Mountain.heightmap.GetPixelBilinear(u, v);
		slope = (1.0f - tpixel.a);
		height = tpixel.grayscale;
	}

	bool MountainPosition(float px, float pz, float height, Vector3 direction, out Vector3 position)
	{
		// The ray starts 50 units above height × the top of the bounds, in the mountain's local
		// space, and is converted to world space before being cast up to 500 units.
		float y = Mountain.bounds.max.y * height + 50.0f;
		Vector3 porigin = new Vector3(px, y, pz);
		porigin = Mountain.transform.TransformPoint(porigin);

		Ray pray = new Ray(porigin, direction);
		RaycastHit phit;

		if(Mountain.GetComponent<Collider>().Raycast(pray, out phit, 500.0f))
		{
			position = phit.point;
			return true;
		}

		else
		{
			position = Vector3.zero;
			return false;
		}
	}

	public SweetRock CreateRock(string infoName, int modelIndex, Vector3 position,
		Quaternion rotation, float hue, float sat, float val)
	{
		// Returns null when Settings has no rock info with that name.
		SweetRockInfo info = Settings.GetRockInfo(infoName);
		if(info)
		{
			return CreateRock(info, modelIndex, position, rotation, hue, sat, val);
		}

		return null;
	}

	public SweetRock CreateRock(SweetRockInfo info, int modelIndex, Vector3 position,
		Quaternion rotation, float hue, float sat, float val)
	{
		// Instantiated under this manager's transform, so SerializeStatic finds the rock among its
		// children.
		SweetRock rock = Instantiate(RockPrefab, position, rotation, m_transform);
		rock.Init(info, modelIndex, hue, sat, val);

		return rock;
	}

	/// <summary>
	/// Loads the prefab from Resources "Rocks/" by name, and returns null if it is not found.
	/// </summary>
	public SweetRock CreateRock(string prefabName)
	{
		SweetRock rock = null;

		string path = "Rocks/" + prefabName;

		SweetRock prefab = Resources.Load<SweetRock>(path);
		if(prefab)
		{
			rock = Instantiate(prefab, m_transform);
			rock.name = prefabName;
		}

		return rock;
	}

	/// <summary>
	/// Both tree types look up tree info and Plant looks up plant info; any other type, or an
	/// unknown name, returns null. The flora is created at the origin.
	/// </summary>
	public SweetFlora CreateFlora(SweetFloraType type, string infoName, int modelIndex)
	{
		SweetFloraInfo info = null; 
		switch(type)
		{
			case SweetFloraType.EvergreenTree:
			case SweetFloraType.LeafyTree:
				info = Settings.GetTreeInfo(infoName);
				break;

			case SweetFloraType.Plant:
				info = Settings.GetPlantInfo(infoName);
				break;
			
			default:
				break;
		}

		if(info)
		{
			return CreateFlora(info, modelIndex, Vector3.zero, Quaternion.identity);
		}

		return null;
	}

	public SweetFlora CreateFlora(SweetFloraInfo info, int modelIndex, Vector3 position, Quaternion rotation)
	{
		SweetFlora flora = null;

		if(info)
		{
			flora = Instantiate(FloraPrefab, position, rotation, m_transform);
			flora.Init(info, modelIndex);
		}

		return flora;
	}



	public void Populate(bool animated)
	{
		StartCoroutine(_Populate(animated));
	}

	/// <summary>
	/// Grid sizes round down, so a partial strip at the far edge of the bounds gets no cells.
	/// </summary>
	IEnumerator _Populate(bool animated)
	{
		m_gridSizeX = (int)(Mountain.bounds.size.x / GridSize);
		m_gridSizeZ = (int)(Mountain.bounds.size.z / GridSize);

		EnsureGrids();

		// Each placer sets m_bPlacing before its first yield, so every wait loop below sees it as
		// true until that placer finishes.
		StartCoroutine(PlaceRocks(animated));

		while(m_bPlacing)
		{
			yield return null;
		}

		// Initial flora gets random ages in the populate range from Settings.
		StartCoroutine(PlaceTrees(Settings.PopulateAgeMin, Settings.PopulateAgeMax, animated));
		
		while(m_bPlacing)
		{
			yield return null;
		}

		if(m_bPlacePlants)
		{
			StartCoroutine(PlacePlants(Settings.PopulateAgeMin, Settings.PopulateAgeMax, animated));
		}
		
		// The static save is written only after all placement has finished.
		while(m_bPlacing)
		{
			yield return null;
		}

		// now save result to a file
		SaveStatic();
	}

	// put values in rectangle grid
	IEnumerator PlaceRocks(bool animated)
	{
		m_bPlacing = true;

		float hg = GridSize / 2.0f;

		float x = Mountain.bounds.min.x;
		float z = Mountain.bounds.min.z;

		// Skips the border cells so that the neighbour reads at i±1 and j±1 below stay inside the
		// grid.
		for(int i = 1; i < m_gridSizeX-1; i++)
		{
		    z = Mountain.bounds.min.z;
			for(int j = 1; j < m_gridSizeZ-1; j++)
			{
				float tx = x - hg + hg * 2.0f * UnityEngine.Random.value;
				float tz = z - hg + hg * 2.0f * UnityEngine.Random.value;

				float height, slope;
				SampleHeightmap(tx, tz, out height, out slope);
				float saturation = Mountain.getSatNoise(new Vector3(tx, height, tz));


				string msg = "PlaceRocks at (" + i + ", " + j + "):\nHeight: " + height + ", Slope: " + slope + ", Saturation: " + saturation;

				// choose rock
				if(saturation < 0.2f)
				{
					// Rocks go only where saturation noise is below 0.2, using a random species
					// from RockTypes.
					var rockName = CoolStuff.Any(RockTypes);
					var rockInfo = Settings.GetRockInfo(rockName);

					if(slope <= rockInfo.PlacementSlopeMax && height >= rockInfo.PlacementHeightMin && height <= rockInfo.PlacementHeightMax)
					{
						Vector3 position;

						if(MountainPosition(tx, tz, height, Vector3.down, out position))
						{
							Quaternion rotation = Quaternion.AngleAxis(UnityEngine.Random.value * 360.0f, Vector3.up);

							int modelIndex = UnityEngine.Random.Range(0, rockInfo.Models.Count);

							var newRock = CreateRock(rockInfo, modelIndex, position, rotation, Mountain.getHueVariation(position) / 360.0f, Mountain.getSatVariation(position), Mountain.getValVariation(position));
							var scale = Vector3.one;

							// Takes the scale of the first neighbouring rock found, times 0.7, so
							// clusters of rocks shrink outward.
							if(m_rocks[i-1, j])
							{
								scale = m_rocks[i-1, j].scale * kTreeSaturationThreshold;
							}
							else if(m_rocks[i+1, j])
							{
								scale = m_rocks[i+1, j].scale * kTreeSaturationThreshold;
							}
							else if(m_rocks[i, j-1])
							{
								scale = m_rocks[i, j-1].scale * kTreeSaturationThreshold;
							}
							else if(m_rocks[i, j+1])
							{
								scale = m_rocks[i, j+1].scale * kTreeSaturationThreshold;
							}

							// Regrows very small rocks. Starting from one (magnitude about 1.73),
							// seven shrinks give about 0.14, and multiplying by 4 brings that to
							// about 0.57.
							if(scale.magnitude < 0.2f)
							{
								scale *= 4.0f;
							}

							newRock.scale = scale;

							// Moves the rock 4 × scale.x units along the unit direction from its
							// position toward the point CoolStuff.Lerp gives for this slope; a
							// scale of 0.7 moves it 2.8 units.
							Vector3 dir = CoolStuff.Lerp(new Vector3(position.x, 0.0f, position.z), new Vector3(0.0f, position.y, 0.0f), slope) - position;
							dir.Normalize();
							dir *= 4.0f * scale.x;

							newRock.transform.position += dir;

							newRock.gridLocation = new Vector2(i,j);
							m_rocks[i,j] = newRock;
							m_totalRocks++;

							msg += " => placed";

							// When animating, one rock is shown per frame.
							if(animated)
								yield return null;
						}
					}
				}

				// Every fourth cell in both axes may also get a sub-rock, which is cast upward
				// from below the mountain and lifted 10 units.
				if((i % 4) == 0 && (j % 4) == 0)
				{
					tx = x - hg + hg * 2.0f * UnityEngine.Random.value;
					tz = z - hg + hg * 2.0f * UnityEngine.Random.value;

					// find sub-ocean position to use for floating rocks
					Vector3 position;
					if(height > 0.2f && saturation > kTreeSaturationThreshold)
					{
						if(MountainPosition(tx, tz, -1.0f, Vector3.up, out position))
						{
							position.y += 10.0f;

							Quaternion rotation = UnityEngine.Random.rotation;

							var subRock = CreateRock(CoolStuff.Any(SubRocks));
							if(subRock)
							{
								subRock.transform.position = position;
								subRock.transform.rotation = rotation;
								subRock.scale = Vector3.one;
							}
						}
					}
				}

				z += GridSize;
			}
			x += GridSize;
		}

		// Shuffles the names, then creates the first two, which gives two random floating rocks.
		CoolStuff.Shuffle(FloatRocks);

		CreateRock(FloatRocks[0]);
		CreateRock(FloatRocks[1]);

		m_bPlacing = false;
	}

	/// <summary>
	/// Returns null when the downward ray misses the mountain collider; m_totalTrees rises only
	/// when a tree is created.
	/// </summary>
	SweetFlora PlaceTree(float tx, float tz, float height, SweetFloraInfo treeInfo, int modelIndex)
	{
		SweetFlora tree = null;

		Vector3 position;

		if(MountainPosition(tx, tz, height, Vector3.down, out position))
		{
			Quaternion rotation = Quaternion.AngleAxis(UnityEngine.Random.value * 360.0f, Vector3.up);

			tree = CreateFlora(treeInfo, modelIndex, position, rotation);

			if(tree)
			{
				m_totalTrees++;
			}
		}

		return tree;
	}

	IEnumerator PlaceTrees(float startAgeMin, float startAgeMax, bool animated)
	{
		m_bPlacing = true;

		Bounds mbounds = Mountain.bounds;

		float hg = GridSize / 4.0f;

		float x = mbounds.min.x;
		float z = mbounds.min.z;

		// Initial placement stops at 70% of the cap, so 200 allowed trees gives 140, which leaves
		// room for spreading.
		int maxTrees = (int)(m_maxTrees * 0.7f);

		int totalSkipped = 0;

		for(int i = 0; i < m_gridSizeX && m_totalTrees < maxTrees; i++)
		{
		    z = mbounds.min.z;
			for(int j = 0; j < m_gridSizeZ && m_totalTrees < maxTrees; j++, z += GridSize)
			{
				// skip places with rocks
				if(m_rocks[i,j])
				{
					totalSkipped++;
					continue;
				}

				if(m_trees[i,j])
				{
					continue;
				}

				float tx = x - hg + hg * 2.0f * UnityEngine.Random.value;
				float tz = z - hg + hg * 2.0f * UnityEngine.Random.value;

				float height, slope;
				SampleHeightmap(tx, tz, out height, out slope);
				float saturation = Mountain.getSatNoise(new Vector3(tx, height, tz));

				// choose tree
				if(saturation > kTreeSaturationThreshold)
				{
					var treeName = CoolStuff.Any(TreeTypes);
					var treeInfo = Settings.GetTreeInfo(treeName);

					if(slope <= treeInfo.PlacementSlopeMax && height >= treeInfo.PlacementHeightMin && height <= treeInfo.PlacementHeightMax)
					{
						int modelIndex = UnityEngine.Random.Range(0, treeInfo.Models.Count);
						var newTree = PlaceTree(tx, tz, height, treeInfo, modelIndex);
						if(newTree)
						{
							newTree.Setup(i, j, treeInfo.ChooseLifeSpan(), UnityEngine.Random.Range(startAgeMin, startAgeMax), Mountain.getHueVariation(newTree.position) / 360.0f, Mountain.getValVariation(newTree.position), Mountain.getSatVariation(newTree.position));
						}

						// Assigned even when PlaceTree returned null, which leaves the cell empty.
						m_trees[i,j] = newTree;

						if(animated)
							yield return null;
					}
				}
			}
			x += GridSize;
		}

		Debug.Log("Skipped " + totalSkipped + " possible locations because of rocks. Planted " + m_totalTrees + " trees.");

		m_bPlacing = false;
	}



	
	SweetFlora PlacePlant(float cx, float cz, float height, SweetFloraInfo plantInfo, int modelIndex)
	{
		SweetFlora plant = null;

		// Offsets the plant 5 units from the given point at a random angle, so plants sit around a
		// tree instead of inside it.
		float bth = UnityEngine.Random.value * Mathf.PI * 2.0f;

		float px = cx + Mathf.Sin(bth) * 5.0f;
		float pz = cz + Mathf.Cos(bth) * 5.0f;

		Vector3 position;

		if(MountainPosition(px, pz, height, Vector3.down, out position))
		{
			Quaternion rotation = Quaternion.AngleAxis(UnityEngine.Random.value * 360.0f, Vector3.up);

			plant = CreateFlora(plantInfo, modelIndex, position, rotation);

			if(plant)
			{
				m_totalPlants++;
			}
		}

		return plant;
	}

	/// <summary>
	/// Plants in cells that have a tree are placed around that tree's height and position. In other
	/// cells, the cell corner must have high saturation noise.
	/// </summary>
	IEnumerator PlacePlants(float startAgeMin, float startAgeMax, bool animated)
	{
		m_bPlacing = true;

		// do a position check around every tree
		// if no tree, choose randomly

		float px = Mountain.bounds.min.x;
		float pz = Mountain.bounds.min.z;

		for(int i = 0; i < m_gridSizeX && m_totalPlants < m_maxPlants; i++)
		{
		    pz = Mountain.bounds.min.z;
			for(int j = 0; j < m_gridSizeZ && m_totalPlants < m_maxPlants; j=j+1, pz += GridSize)
			{
				// skip places with rocks
				if(m_rocks[i,j])
				{
					continue;
				}

				if(m_plants[i,j])
				{
					continue;
				}

				// this time around do every tile with a 0.5 chance of planting something
				if(UnityEngine.Random.value < 0.5f)
				{
					// Each free cell has a 50% chance of being skipped.
					continue;
				}

				SweetFlora tree = m_trees[i,j];
				var plantName = CoolStuff.Any(PlantTypes);
				var plantInfo = Settings.GetPlantInfo(plantName);

				// Skips the cell if the chosen name has no plant info in Settings.
				if(plantInfo == null)
				{
					continue;
				}

				// if we have a tree, do around it
				if(tree)
				{
					float height, slope;
					SampleHeightmap(tree.position.x, tree.position.z, out height, out slope);

					if(slope <= plantInfo.PlacementSlopeMax && height >= plantInfo.PlacementHeightMin && height <= plantInfo.PlacementHeightMax)
					{
						int modelIndex = UnityEngine.Random.Range(0, plantInfo.Models.Count);
						var newPlant = PlacePlant(tree.position.x, tree.position.z, height, plantInfo, modelIndex);
						if(newPlant)
						{
							newPlant.Setup(i, j, plantInfo.ChooseLifeSpan(), UnityEngine.Random.Range(startAgeMin, startAgeMax), Mountain.getHueVariation(newPlant.position) / 360.0f, Mountain.getValVariation(newPlant.position), Mountain.getSatVariation(newPlant.position));

							m_plants[i,j] = newPlant;
						}

						if(animated)
							yield return null;
					}
				}
				else
				{
					float height, slope;
					// Samples at the cell corner with no jitter, using the same easep test as
					// TryPlacePlant.
					SampleHeightmap(px, pz, out height, out slope);
					float easep = 1.0f - Mountain.getSatNoise(new Vector3(px, height, pz));

					if(easep < 0.3f)
					{
						if(slope <= plantInfo.PlacementSlopeMax && height >= plantInfo.PlacementHeightMin && height <= plantInfo.PlacementHeightMax)
						{
							int modelIndex = UnityEngine.Random.Range(0, plantInfo.Models.Count);
							var newPlant = PlacePlant(px, pz, height, plantInfo, modelIndex);
							if(newPlant)
							{
								newPlant.Setup(i, j, plantInfo.ChooseLifeSpan(), UnityEngine.Random.Range(startAgeMin, startAgeMax), Mountain.getHueVariation(newPlant.position) / 360.0f, Mountain.getValVariation(newPlant.position), Mountain.getSatVariation(newPlant.position));

								m_plants[i,j] = newPlant;
							}

							if(animated)
								yield return null;
						}
					}
				}
			}
			px += GridSize;
		}

		m_bPlacing = false;
	}

}
