using System.Collections;
using UnityEngine;

/// <summary>
/// The mountain's sounds: the ambience, rain and snow loops, and voices for rustling trees, singing
/// debris, explosions and the gramophone. Each voice plays from its own AudioSource.
/// </summary>
public class MountainSound : MonoBehaviour
{
	public static MountainSound instance { get; private set; }

	public bool ambience = true;

	public AudioClip AmbienceClip;
	public AudioClip RainClip;
	public AudioClip SnowClip;
	public AudioClip RustleClip;
	public AudioClip SingClip;
	public AudioClip ExplosionClip;
	public AudioClip GramophoneClip;

	SoundVoice m_rain;
	SoundVoice m_snow;

	public bool raining { get { return m_rain != null; } }
	public bool snowing { get { return m_snow != null; } }

	void Awake()
	{
		instance = this;
	}

	void OnDestroy()
	{
		instance = null;
	}

	void Start()
	{
		if(ambience)
		{
			Play(AmbienceClip, transform.position, true, 0.0f);
		}
	}

	public void RainStarted(float fadeSeconds)
	{
		m_rain = Play(RainClip, transform.position, true, fadeSeconds);
	}

	public void RainStopped(float fadeSeconds)
	{
		m_rain.Fade(0.0f, fadeSeconds);
		m_rain = null;
	}

	public void SnowStarted(float fadeSeconds)
	{
		m_snow = Play(SnowClip, transform.position, true, fadeSeconds);
	}

	public void SnowStopped(float fadeSeconds)
	{
		m_snow.Fade(0.0f, fadeSeconds);
		m_snow = null;
	}

	public void PlayTreeRustle(Vector3 pos)
	{
		Play(RustleClip, pos, false, 0.0f);
	}

	public SoundVoice PlaySingSound(SpaceDebris debris)
	{
		return Play(SingClip, debris.position, false, 0.0f);
	}

	public void PlayExplosion(Vector3 pos)
	{
		Play(ExplosionClip, pos, false, 0.0f);
	}

	public SoundVoice PlayGramophoneSong()
	{
		return Play(GramophoneClip, transform.position, false, 0.0f);
	}

	/// <summary>
	/// Starts a voice, fading it in over fadeSeconds when that is above 0. A voice that does not loop
	/// is released once it has finished.
	/// </summary>
	SoundVoice Play(AudioClip clip, Vector3 pos, bool loop, float fadeSeconds)
	{
		var source = new GameObject(clip.name).AddComponent<AudioSource>();
		source.transform.parent = transform;
		source.transform.position = pos;
		source.clip = clip;
		source.loop = loop;
		source.Play();

		var voice = new SoundVoice(source);
		if(fadeSeconds > 0.0f)
		{
			source.volume = 0.0f;
			voice.Fade(1.0f, fadeSeconds);
		}
		if(!loop)
		{
			StartCoroutine(ReleaseWhenDone(voice));
		}
		return voice;
	}

	IEnumerator ReleaseWhenDone(SoundVoice voice)
	{
		while(voice.isPlaying)
		{
			yield return null;
		}
		voice.Release();
	}
}
