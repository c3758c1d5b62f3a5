using UnityEngine;
using System.Collections.Generic;



/// <summary>
/// Data that controls overall scenery generation
/// </summary>
[CreateAssetMenu]
public class FloraData : ScriptableObject {

	[SerializeField]
	private List<SweetFloraInfo> Trees = new List<SweetFloraInfo>();		// Prefab references to all forest trees

	[SerializeField]
	private List<SweetFloraInfo> Plants = new List<SweetFloraInfo>();		// Prefab references to all forest plant materials

	[SerializeField]
	private List<SweetRockInfo> Rocks = new List<SweetRockInfo>();			// Prefab references to all forest rock types



	public AnimationCurve GrowTwistAnimation;		// Vartical speed curve of tree rotation aplied after spawn

	public float PopulateAgeMin = 0;				// Defines what age / height  they can can spawn/grow at
	
	public int TreeSpeciesMin = 3;					// This defines how many different tree types will be shown. Motivated by performence costs
	public int TreeSpeciesMax = 5;					// This defines how many different tree types will be shown. Motivated by performence costs
	
	public int PlantSpeciesMin = 3;					// This defines how many different plants types will be shown. Motivated by performence costs
	public int PlantSpeciesMax = 5;					// This defines how many different plants types will be shown. Motivated by performence costs
	
	public int RockTypesMin = 3;					// This defines how many different rock types will be shown. Motivated by performence costs
	public int RockTypesMax = 5;					// This defines how many different rock rock types will be shown. Motivated by performence costs

	public float GrowTwistAngleMin = -90;			// Amount of extra rotation each tree has on birth
	public float GrowTwistAngleMax = 90;			// Amount of extra rotation each tree has on birth
	
	public float GrowScaleVaryMin = 0.8f;			// Each forest object recived a random scale multiplier between these numbers
	public float GrowScaleVaryMax = 1f;				// Each forest object recived a random scale multiplier between these numbers
	
	public float TreeVaryMin = -0.05f;				// Defines how far trees are allowed to vary randomly in both X & Z position
	public float TreeVaryMax = 0.05f;				// Defines how far trees are allowed to vary randomly in both X & Z position

	public float PopulateAgeMax = 0.3f;				// Defines max age/height of any forest plants

	public float RustleSecondsMin = 15;				// Defines how long before a tree should shake
	public float RustleSecondsMax = 120;			// Defines how long before a tree should shake

	
	public SweetFloraInfo GetTreeInfo(string name){
		return GetInfo(Trees, name);
	}
	public void ChooseTreeTypes(int howMany, List<string> names){
		ChooseTypes(Trees, howMany, names);
	}

	public SweetFloraInfo GetPlantInfo(string name){
		return GetInfo(Plants, name);
	}
	public void ChoosePlantTypes(int howMany, List<string> names){
		ChooseTypes(Plants, howMany, names);
	}


	public SweetRockInfo GetRockInfo(string name){
		return GetInfo(Rocks, name);
	}
	public void ChooseRockTypes(int howMany, List<string> names){
		ChooseTypes(Rocks, howMany, names);
	}


	/// <summary>
	/// Matches by asset name and returns the first match, or null when nothing matches.
	/// </summary>
	private T GetInfo<T>(List<T> list, string name) where T : ScriptableObject {
		for (int i = 0; i < list.Count; i++) {
			if (list[i].name == name) return list[i];
		}
		return null;
	}

	/// <summary>
	/// Lists every name, then removes random entries until howMany remain, keeping list order. If
	/// howMany is at least the count, all are kept. If it is zero or less, names ends empty.
	/// Duplicate asset names can appear more than once.
	/// </summary>
	private void ChooseTypes<T>(List<T> list, int howMany, List<string> names) where T : ScriptableObject {
		names.Clear();
		for (int i = 0; i < list.Count; i++) {
			names.Add(list[i].name);
		}
		while (names.Count > howMany) {
			// The int overload of Random.Range excludes the max, so the index is always valid.
			names.RemoveAt(Random.Range(0, names.Count));
		}
	}
}
