using UnityEngine;

/// <summary>
/// A particle system with a light: full strength at night, dimmer by day, flaring after a burst.
/// </summary>
public class ParticleAnimationLight : ParticleAnimation
{
	private const float DayStrength = 0.25f;

	private readonly Light m_light;
	private readonly float m_intensity;

	public ParticleAnimationLight(ParticleSystem system) : base(system)
	{
		m_light = system.GetComponentInChildren<Light>();
		if (m_light)
		{
			m_intensity = m_light.intensity;
		}
	}

	/// <summary>
	/// Null when the system has no light.
	/// </summary>
	public Transform GetLightTransform()
	{
		return m_light ? m_light.transform : null;
	}

	public override void Update(float dt)
	{
		base.Update(dt);
		if (m_light)
		{
			m_light.intensity = m_intensity * ((World.IsNight ? 1.0f : DayStrength) + m_burst);
		}
	}
}
