/*
 * Spins this transform about Y at DegreesPerSec, scaled by Music.timeScale, with the atmosphere
 * counter-rotating at half speed. It has no statics or sky handling.
 */
using UnityEngine;

public class WorldRotationBasic : MonoBehaviour
{
	public Transform Atmosphere;

	private Transform m_transform;

	public float DegreesPerSec = 2f;
	
	void Start ()
	{
		m_transform = transform;

		// Half of all runs rotate backwards.
		if (UnityEngine.Random.value < 0.5f) //go backwards
		{
			DegreesPerSec *= -1f;
		}
	}
	
	void Update ()
	{
		float deg = DegreesPerSec * Time.deltaTime;
		deg *= Music.timeScale;
		m_transform.Rotate(0, deg, 0);
		Atmosphere.Rotate(0, -deg * 0.5f, 0);
	}
}
