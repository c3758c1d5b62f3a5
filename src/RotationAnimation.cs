using UnityEngine;

/// <summary>
/// Spins a model part by its amount, in degrees per second about each local axis.
/// </summary>
public class RotationAnimation
{
	private readonly Transform m_transform;
	private readonly Vector3 m_amount;

	public RotationAnimation(Transform transform, Vector3 amount)
	{
		m_transform = transform;
		m_amount = amount;
	}

	public void Update(float dt)
	{
		m_transform.Rotate(m_amount * dt);
	}
}
