/*
 * On platforms where PlatformDefines.Mobile is false, Update checks keys each frame and raises
 * KeyboardEvent: Space sends TogglePause and Return sends SkipToBeginning. If both go down in the
 * same frame, only the Space event is sent.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

[Serializable]
public class KeyboardInputEvent : UnityEvent<MusicPlaybackCallback.PlaybackEvent>
{
}

public class EditorKeyboardControls : MonoBehaviour
{
    public KeyboardInputEvent KeyboardEvent;

    void Update()
    {
        if (PlatformDefines.Mobile == false)
        {
            if (Input.GetKeyDown(KeyCode.Space))
            {
                KeyboardEvent.Invoke(MusicPlaybackCallback.PlaybackEvent.TogglePause);
            }
            else if (Input.GetKeyDown(KeyCode.Return))
            {
                KeyboardEvent.Invoke(MusicPlaybackCallback.PlaybackEvent.SkipToBeginning);
            }
        }
    }
}
