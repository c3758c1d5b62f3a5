using UnityEngine;

/// <summary>
/// Animates a debris' particle system while it lies landed.
/// </summary>
public class ParticleAnimation
{
	private const int BurstCount = 20;

	protected readonly ParticleSystem m_system;
	/// <summary>
	/// 1 right after a burst, falling to 0 within a second.
	/// </summary>
	protected float m_burst;

	public ParticleAnimation(ParticleSystem system)
	{
		m_system = system;
	}

	public void Burst()
	{
		m_system.Emit(BurstCount);
		m_burst = 1.0f;
	}

	public virtual void Update(float dt)
	{
		m_burst = Mathf.MoveTowards(m_burst, 0.0f, dt);
	}
}
