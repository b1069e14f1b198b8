/*
 * Component whose public Play method plays its inspector-set menu sound.
 */
using UnityEngine;

public class PlayMenuSoundOnDemand : MonoBehaviour
{
  public PlayMenuSounds.ID soundId;

  public void Play()
  {
    PlayMenuSounds.Play(soundId);
  }
}
