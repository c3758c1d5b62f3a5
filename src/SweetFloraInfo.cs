using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One tree or plant species: where it may grow, its models and how long it lives.
/// </summary>
[CreateAssetMenu]
public class SweetFloraInfo : ScriptableObject
{
	public SweetFloraType Type;

	public float PlacementSlopeMax = 0.5f;		// 0 flat .. 1 vertical
	public float PlacementHeightMin = 0.0f;		// heightmap grey 0..1
	public float PlacementHeightMax = 1.0f;

	public List<GameObject> Models = new List<GameObject>();

	public float LifeSpanMin = 20000.0f;			// scaled seconds
	public float LifeSpanMax = 40000.0f;

	public float ChooseLifeSpan()
	{
		return Random.Range(LifeSpanMin, LifeSpanMax);
	}
}
