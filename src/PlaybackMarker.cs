/*
 * Shows a playback time as a zero-padded mm:ss label that starts hidden at 00:00, and rewrites the
 * text only when the shown minute or second changes.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class PlaybackMarker 
  : MonoBehaviour
{
  [SerializeField]
  private Text playbackTimeText;

  int _shownMinutes, _shownSeconds;

  void Awake()
  {
    Hide();
    SetPlaybackTimeText(0, 0);
  }

  public void Show()
  {
    // Making it the last sibling draws the marker above its siblings.
    gameObject.transform.SetAsLastSibling();
    gameObject.SetActive(true);
  }

  public void Hide()
  {
    gameObject.SetActive(false);
  }

  public void SetPlaybackTime(float totalSeconds)
  {
    TimeSpan playbackTimeSpan = TimeExtensions.SecondsToTimeSpan(totalSeconds);

    // Changes smaller than a second leave the text alone, because only minutes and seconds are
    // compared.
    if (!IsTimeShown(playbackTimeSpan.Minutes, playbackTimeSpan.Seconds))
    {
      SetPlaybackTimeText(playbackTimeSpan.Minutes, playbackTimeSpan.Seconds);
    }
  }

  bool IsTimeShown(int minutes, int seconds)
  {
    return _shownMinutes == minutes && _shownSeconds == seconds;
  }

  void SetPlaybackTimeText(int minutes, int seconds)
  {
    playbackTimeText.text = string.Format("{0:D2}:{1:D2}", minutes, seconds);
    _shownMinutes = minutes;
    _shownSeconds = seconds;
  }
}
