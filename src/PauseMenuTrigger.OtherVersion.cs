/*
 * Toggles pause when the background is clicked, but ignores clicks for half a second after the
 * trigger is enabled. Disabling resets the guard, so every enable starts the delay again.
 */
using LanleTor;
using UnityEngine;
using UnityEngine.EventSystems;

public class PauseMenuTrigger : MonoBehaviour
{
  private bool acceptClicks;

  private void OnEnable()
  {
    MonoBehaviourCoroutineExtensions.DelayedCall( this, 0.5f, () => acceptClicks = true );
  }

  private void OnDisable()
  {
    acceptClicks = false;
  }

  public void OnBackgroundClicked()
  {
    if ( !acceptClicks )
      return;

    MainGameplayController.Instance.TogglePause();
    SoundEffectController.PlaySoundOneShot( SoundEffectController.IntroOutroSounds.BUTTON_CLICK, 1f, false );
  }
}
