using UnityEngine;

/// <summary>
/// A sphere around the mountain that destroys debris and the sun. It is off until switched on
/// through collision.enabled.
/// </summary>
public class Forcefield : MonoBehaviour
{
	public static Collider collision { get; private set; }

	void Awake()
	{
		collision = GetComponent<SphereCollider>();
		collision.enabled = false;
	}
}
