// Stands in for the SilverLining cloud renderer's TOD bridge: a plain holder, no clouds are drawn.
using UnityEngine;

public class SilverLiningWithTOD : MonoBehaviour
{
	public bool hidden;
	public float cumulusCoverage;
	public Vector3 windVelocity;
}
