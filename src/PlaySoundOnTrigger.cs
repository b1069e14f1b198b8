/*
 * Plays the sound once each time trigger is set, then ignores further triggers for 60 frames.
 */
using UnityEngine;

public class PlaySoundOnTrigger : MonoBehaviour
{
	public MenuSounds.Sound sound;
	public bool trigger;
    private int replayCounter = 0;
    public float volume = 1.0f;
    private int replayTimeout = 60;

	void Update()
	{
		if(trigger && replayCounter == 0)
		{
            MenuSounds.Play(sound, volume, false);
			trigger = false;
            // The counter counts Update calls, not seconds, so the lockout time depends on the
            // frame rate.
            replayCounter = replayTimeout;
		} 

        if(replayCounter > 0)
        {
            replayCounter--;
        }
	}

}
