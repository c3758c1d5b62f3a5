using System.Collections;
using UnityEngine;

/// <summary>
/// One sound playing from its own AudioSource. Release frees it at once; Stop fades it out first.
/// </summary>
public class SoundVoice
{
	const float kFadeSeconds = 1.0f;

	readonly AudioSource m_source;

	public SoundVoice(AudioSource source)
	{
		m_source = source;
	}

	public Vector3 position
	{
		set { if(m_source) m_source.transform.position = value; }
	}

	public bool isPlaying { get { return m_source && m_source.isPlaying; } }

	public void Release()
	{
		if(m_source)
		{
			Object.Destroy(m_source.gameObject);
		}
	}

	public void Stop(VoiceStopMode mode)
	{
		if(m_source)
		{
			Fade(0.0f, kFadeSeconds);
		}
	}

	/// <summary>
	/// Fades the volume to the given level; a fade to 0 releases the voice at its end.
	/// </summary>
	public void Fade(float to, float seconds)
	{
		MountainSound.instance.StartCoroutine(FadeRoutine(to, seconds));
	}

	IEnumerator FadeRoutine(float to, float seconds)
	{
		float from = m_source.volume;
		for(float t = 0.0f; t < seconds && m_source; t += Time.deltaTime)
		{
			m_source.volume = Mathf.Lerp(from, to, t / seconds);
			yield return null;
		}

		if(to == 0.0f)
		{
			Release();
		}
		else if(m_source)
		{
			m_source.volume = to;
		}
	}
}
