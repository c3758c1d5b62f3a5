using UnityEngine;

/// <summary>
/// A particle effect made by PFXFactory; mainSystem is the system on its root.
/// </summary>
public class PFXParticles : MonoBehaviour
{
	public ParticleSystem mainSystem;
	/// <summary>
	/// Seconds a Play emits before stopping by itself; 0 emits until Stop.
	/// </summary>
	public float Duration;

	private float m_stopTime = -1.0f;

	public void SetScale(float scale)
	{
		transform.localScale = Vector3.one * scale;
	}

	public void Play()
	{
		mainSystem.Play();
		if (Duration > 0.0f)
		{
			m_stopTime = Time.time + Duration;
		}
	}

	/// <summary>
	/// Stops emitting; particles already out live on.
	/// </summary>
	public void Stop()
	{
		mainSystem.Stop();
	}

	public bool IsAlive()
	{
		return mainSystem.IsAlive();
	}

	void Update()
	{
		if (m_stopTime >= 0.0f && Time.time >= m_stopTime)
		{
			m_stopTime = -1.0f;
			Stop();
		}
	}
}
