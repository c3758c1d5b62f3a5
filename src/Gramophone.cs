/*
 * Toggles a gramophone song on click. While a voice is held, it turns the record and crank at 50
 * degrees per second and keeps the sound at the debris position.
 */
using UnityEngine;

public class Gramophone : ThingBehavior
{
	private readonly SpaceDebris parent;
	private readonly Transform Record;
	private readonly Transform Crank;

	private SoundVoice voice;

	public Gramophone(SpaceDebris debris, Transform model)
	{
		parent = debris;
		Record = model.Find("turntable");
		Crank = model.Find("crank");
	}

	public void Update(float dt)
	{
		if (voice != null)
		{
			const float degreesPerSecond = 50;

			var amount = degreesPerSecond * dt;
			Record.Rotate(0, amount, 0);
			Crank.Rotate(-amount, 0, 0);

			voice.position = parent.position;
		}
	}

	public void OnClick()
	{
		// A voice that has finished is released before a new song starts. A playing voice is faded
		// out and dropped, which also stops the animation in Update.
		if (voice == null || !voice.isPlaying)
		{
			if (voice != null)
			{
				voice.Release();
			}

			voice = World.Sound.PlayGramophoneSong();
		}
		else
		{
			voice.Stop(VoiceStopMode.WithFadeOut);
			voice = null;
		}
	}
}
