using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One kind of debris. Its name is the save key and picks the behaviour (Clock, Bomb, Gramophone).
/// </summary>
public class SpaceDebrisInfo : ScriptableObject
{
	public List<GameObject> Models = new List<GameObject>();
	public float ScaleMin = 1.0f;
	public float ScaleMax = 1.0f;
	public float RateOfTravelMin = 50.0f;
	public float RateOfTravelMax = 100.0f;
	public SpaceDebrisEntryType EntryType;
	/// <summary>
	/// Parallel to RotationAmounts: a model part of this name spins by that many degrees per second.
	/// </summary>
	public List<string> RotationNames = new List<string>();
	public List<Vector3> RotationAmounts = new List<Vector3>();

	/// <summary>
	/// Null when there is no model at idx.
	/// </summary>
	public GameObject GetModel(int idx)
	{
		if (idx < 0 || idx >= Models.Count)
		{
			return null;
		}
		return Models[idx];
	}
}
