using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Starts a run. When a complete save is there, SaveGame.IsLoading is set in Awake, before any
/// Start reads it, and cleared once every part of the save has loaded.
/// </summary>
public class LoadingScreen : MonoBehaviour
{
	public static LoadingScreen instance { get; private set; }

	void Awake()
	{
		instance = this;
		SaveGame.LoadOptions();
		SaveGame.IsLoading = SaveGame.HasCompleteSave;
	}

	void OnDestroy()
	{
		instance = null;
	}

	void Start()
	{
		if (SaveGame.IsLoading)
		{
			StartCoroutine(Load());
		}
	}

	IEnumerator Load()
	{
		// One frame on, every other Start has run, so the parts are set up for loading.
		yield return null;

		MountainMeshMangler mountain = MountainMeshMangler.instance;
		mountain.Load();
		// An incomplete static save was deleted and the scene is restarting.
		if (!mountain.generated)
		{
			yield break;
		}

		// The flora's grid sizes are read at once, before the debris on the mountain is added.
		FloraManager.instance.Load();

		SaveGame.ReadFromFile(SaveGame.DynamicFile, (reader) => {
			mountain.Deserialize(reader);
			Seasons.instance.time = reader.ReadSingle();
			Weather.instance.Deserialize(reader);
			SpaceDebrisManager.instance.Deserialize(reader);
		});

		while (FloraManager.instance.IsLoading || SpaceDebrisManager.instance.IsLoading)
		{
			yield return null;
		}
		SaveGame.IsLoading = false;
	}

	/// <summary>
	/// Reloads the scene, which starts a new mountain unless a complete save is there.
	/// </summary>
	public void Restart()
	{
		SceneManager.LoadScene(0);
	}
}
