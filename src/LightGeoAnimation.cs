using UnityEngine;

/// <summary>
/// A glowing part of a debris model (tag ThingLight) that flashes when the debris is clicked.
/// </summary>
public class LightGeoAnimation
{
	private static readonly int Glow = Shader.PropertyToID("_Glow");

	private readonly Material m_material;
	private float m_flash;

	public LightGeoAnimation(MeshRenderer renderer)
	{
		m_material = renderer.material;
	}

	public void OnClick()
	{
		m_flash = 1.0f;
	}

	/// <summary>
	/// The flash fades out within a second.
	/// </summary>
	public void Update(float dt)
	{
		m_flash = Mathf.MoveTowards(m_flash, 0.0f, dt);
		m_material.SetFloat(Glow, m_flash);
	}
}
