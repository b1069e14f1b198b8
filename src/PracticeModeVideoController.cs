/*
 * Decides whether to offer a first-time practice-mode video, and plays it. ShouldShow requires
 * practice mode, a song with a non-YouTube audio link, an account younger than 30 days, a Video
 * variant and the first-time flag. Variant depends only on a video link being configured for the
 * current instrument. ShowPracticeModeGuide pauses gameplay and opens that link, and clearing the
 * first-time flag is left to the prompt's callback.
 */
using System.Linq;
using Newtonsoft.Json;
using UnityEngine.Events;
using UnityEngine;

/// <summary>
/// Variant returns only None or Video.
/// </summary>
[System.Serializable]
public enum PracticeModeVideoPromptVariant
{
    None = 0,
    Popup = 1,
    Video = 2,
}

public static class PracticeModeVideoController
{
    public static bool ShouldShow
    {
        // The checks run in order, so each later one can dereference SongData and SongAudioLink
        // after their null checks have passed.
        get
        {
            // If not in practice mode, should not show
            if (!MainGameplayController.Instance.InPracticeMode)
            {
                return false;
            }

            // Require a song
            if (MainGameplayController.Instance.SongData == null)
            {
                return false;
            }

            // Require an audio
            if (MainGameplayController.Instance.SongData.SongAudioLink == null)
            {
                return false;
            }

            // Require an audio loaded from local path or url, not streaming
            if (MainGameplayController.Instance.SongData.SongAudioLink.AudioUrlType == ReferenceLinkJSON.LinkType.YouTube)
            {
                return false;
            }

            // Require that the user account has existed not longer than a month (GD-4945, 2020-05-25)
            if (System.DateTime.UtcNow - SingletonBehaviour<ProfileManager>.Instance.Current.SignupTime > System.TimeSpan.FromDays(30))
            {
                return false;
            }

            // Require some active instructional source
            if (Variant == PracticeModeVideoPromptVariant.None)
            {
                return false;
            }

            // ShowPracticeModeGuide's callback sets this flag to false, after which this returns
            // false.
            return Behaviour.IsFirstTimeEnterPractice;
        }
    }

    public static PracticeModeVideoPromptVariant Variant
    {
        get
        {
            if (!string.IsNullOrEmpty(CurrentVideoLink))
            {
                return PracticeModeVideoPromptVariant.Video;
            }
            return PracticeModeVideoPromptVariant.None;
        }
    }

    public static void ShowPracticeModeGuide()
    {
        var link = CurrentVideoLink;
        if (string.IsNullOrEmpty(link))
        {
            return;
        }
        // Gameplay is paused before the fullscreen video opens.
        MainGameplayController.Instance.Pause(true, true);
        // The flag is cleared inside the callback, not when the video opens.
        VideoPrompt.ShowFullscreenWatchVideo(link, () => Behaviour.IsFirstTimeEnterPractice = false);
    }

    static string CurrentVideoLink
    {
        get
        {
            string ret = null;
            // TryGetValue leaves ret null when the instrument has no entry, which makes Variant
            // None.
            RemoteKnobs.Karaoke.PracticeModeVideo.Value.TryGetValue(ProfileManager.CurrentInstrument.ApiString(), out ret);
            return ret;
        }
    }
}
