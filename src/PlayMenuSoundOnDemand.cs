/*
 * Exposes a parameterless Play for event wiring that plays the configured menu sound.
 */
using UnityEngine;

public class PlayMenuSoundOnDemand : MonoBehaviour
{
	public MenuSounds.Sound soundId;

	public void Play()
	{
		MenuSounds.Play(soundId);
	}
}
