using UnityEngine;

/// <summary>
/// Eases a value from one number to another over a number of seconds. A fresh Lerper is done
/// with value 0; once done the value is exactly the target and updates change nothing.
/// </summary>
public class Lerper
{
	private EasingType m_easing;
	private float m_from;
	private float m_to;
	private float m_duration;
	private float m_time;

	public float value { get; private set; }
	public bool done { get; private set; } = true;

	public Lerper() : this(EasingType.Linear)
	{
	}

	public Lerper(EasingType easing)
	{
		m_easing = easing;
	}

	/// <summary>
	/// Restarts from time 0 at from.
	/// </summary>
	public void Begin(float from, float to, float seconds)
	{
		m_from = from;
		m_to = to;
		m_duration = seconds;
		m_time = 0f;
		value = from;
		done = false;
	}

	public void Update()
	{
		Advance(Time.deltaTime);
	}

	public void UpdateUnscaled()
	{
		Advance(Time.unscaledDeltaTime);
	}

	private void Advance(float seconds)
	{
		if (done)
		{
			return;
		}
		m_time += seconds;
		if (m_time >= m_duration)
		{
			value = m_to;
			done = true;
		}
		else if (m_easing == EasingType.ExpoEaseOut)
		{
			value = Easing.Expo.easeOut(m_time, m_from, m_to - m_from, m_duration);
		}
		else
		{
			value = Easing.Linear.easeNone(m_time, m_from, m_to - m_from, m_duration);
		}
	}

	public static implicit operator float(Lerper lerper)
	{
		return lerper.value;
	}
}
