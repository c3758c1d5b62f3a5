using UnityEngine;

/// <summary>
/// A strange weather that Weather takes over while it lasts. Begin and End queue PlagueBegan and
/// PlagueEnded; its particles, if it has any, play in between.
/// </summary>
public class Plague : MonoBehaviour
{
	public bool IsSnowlike;
	public Color SnowColor = Color.white;
	public bool InfluencesFog;
	public Color FogTint = Color.white;
	public bool unlocked;

	public bool hasParticles { get { return GetComponent<ParticleSystem>() != null; } }

	/// <summary>
	/// True from Begin until End, which Weather also calls when another plague replaces it.
	/// </summary>
	public bool isActive { get; private set; }

	public void Begin()
	{
		isActive = true;
		if(hasParticles)
		{
			GetComponent<ParticleSystem>().Play();
		}
		EventManager.instance.QueueEvent(new PlagueBegan(this));
	}

	public void End()
	{
		isActive = false;
		if(hasParticles)
		{
			GetComponent<ParticleSystem>().Stop();
		}
		EventManager.instance.QueueEvent(new PlagueEnded(this));
	}
}
