using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One rock type: where it may lie and its models.
/// </summary>
[CreateAssetMenu]
public class SweetRockInfo : ScriptableObject
{
	public float PlacementSlopeMax = 0.5f;		// 0 flat .. 1 vertical
	public float PlacementHeightMin = 0.0f;		// heightmap grey 0..1
	public float PlacementHeightMax = 1.0f;

	public List<GameObject> Models = new List<GameObject>();
}
