/*
 * On Start, adds a click listener to this object's Button that plays the chosen menu sound;
 * without a Button, nothing is hooked.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlayMenuSoundOnClick : MonoBehaviour
{
  public PlayMenuSounds.ID soundId;

  void Start()
  {
    Button button = GetComponent<Button>();
    if (button != null)
    {
      button.onClick.AddListener(() =>
      {
        OnClick();
      });
    }
  }

  void OnClick()
  {
    PlayMenuSounds.Play(soundId);
  }
}
