using UnityEngine;

/// <summary>
/// Sits on the pivot the camera hangs from, at the mountain. Turning the pivot orbits the camera.
/// </summary>
public class CameraControl : MonoBehaviour
{
	public static CameraControl instance { get; private set; }

	/// <summary>
	/// While set, neither the player nor the auto camera turns the view.
	/// </summary>
	public bool overriden;
	public float AutoOrbitDegreesPerSecond = 3.0f;
	/// <summary>
	/// The offset of a shake of amount a is up to a * ShakeScale, and a falls by ShakeDecay per
	/// second.
	/// </summary>
	public float ShakeScale = 0.1f;
	public float ShakeDecay = 20.0f;

	private Transform m_transform;
	private Vector3 m_basePosition;
	private float m_shake;

	void Awake()
	{
		instance = this;
		m_transform = transform;
		m_basePosition = m_transform.localPosition;
	}

	/// <summary>
	/// A stronger shake replaces a weaker one still running.
	/// </summary>
	public void Shake(float amount)
	{
		m_shake = Mathf.Max(m_shake, amount);
	}

	void Update()
	{
		if (SaveGame.AutoCamera && !overriden)
		{
			m_transform.Rotate(0, AutoOrbitDegreesPerSecond * Time.deltaTime, 0);
		}

		m_shake = Mathf.MoveTowards(m_shake, 0.0f, ShakeDecay * Time.deltaTime);
		CoolStuff.isShaking = m_shake > 0.0f;
		m_transform.localPosition = m_basePosition + Random.insideUnitSphere * m_shake * ShakeScale;
	}
}
