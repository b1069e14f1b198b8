/*
 * Plays a sound when trigger is set, then waits 60 Update frames. A trigger set during the wait
 * stays pending and plays once the counter reaches zero.
 */
using UnityEngine;

public class PlaySoundOnTrigger : MonoBehaviour {
    public SoundManager.Sound sound;
    public bool trigger;
    public float volume = 1f;

    private int replayTimeout = 60;
    private int replayCounter = 0;

    void Update()
    {
        if (trigger && replayCounter == 0)
        {
            SoundManager.PlaySoundEffect(sound, volume);
            trigger = false;
            replayCounter = replayTimeout;
        }

        if (replayCounter > 0)
            replayCounter--;
    }
}
