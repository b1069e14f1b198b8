/*
 * Plays fixed menu sounds through the native AudioEngine. Each ID maps to a MenuAudioPlayer sound
 * ID, whose name is used to load a clip. The clip is loaded only on the first Play for that ID and
 * is cached afterwards. ClearResources disposes of the cached clips and the loader, so the next
 * Play starts over and loads again.
 */
using System.Collections.Generic;
using UnityEngine;

using MenuSounds = MenuAudioPlayer.SoundEffectIds;

/// <summary>
/// Loading and playing audio clips for common menu sounds with caching.
/// </summary>
public static class PlayMenuSounds
{
  /// <summary>
  /// Explicit values; every member has an entry in the map below.
  /// </summary>
  public enum ID
  {
    BUTTON_CLICK = 0,
    BUTTON_CLICK_NOT_AVAILABLE = 1,
    OK_BLING = 2,
    VoiceOver_TapE = 3,
    VoiceOver_NowTuneIt = 4,
    VoiceOver_TapAuto = 5,
    VoiceOver_AutoMode = 6,
    VoiceOver_NowInTune = 7,
    VoiceOver_MissionComplete = 8,
    VoiceOver_Great = 9,
    VoiceOver_TuneTheRest = 10,
    Stamp = 11,
    AreYouFamiliarWithTabs = 12,
    DoYouKnowHowToTune = 13,
    NowTune = 14,
    CheckAllStrings1 = 15,
    TakeSkillTest2 = 16,
    ScoreCounter = 17,
  }
  /// <summary>
  /// Created on the first cache miss, and reset by ClearResources.
  /// </summary>
  private static AudioClips clipLoader;
  /// <summary>
  /// Used only to find the container name; an ID with no entry would throw KeyNotFoundException.
  /// </summary>
  private static readonly Dictionary<ID, MenuSounds> idToAndroidMap =
    new Dictionary<ID, MenuSounds>
    {
      {ID.BUTTON_CLICK, MenuSounds.ButtonClick},
      {ID.BUTTON_CLICK_NOT_AVAILABLE, MenuSounds.GenericFail},
      {ID.OK_BLING, MenuSounds.Star},
      {ID.VoiceOver_TapE, MenuSounds.VoiceOver_TapE},
      {ID.VoiceOver_NowTuneIt, MenuSounds.VoiceOver_NowTuneIt},
      {ID.VoiceOver_TapAuto, MenuSounds.VoiceOver_TapAuto},
      {ID.VoiceOver_AutoMode, MenuSounds.VoiceOver_AutoMode},
      {ID.VoiceOver_NowInTune, MenuSounds.VoiceOver_NowInTune},
      {ID.VoiceOver_MissionComplete, MenuSounds.VoiceOver_MissionComplete},
      {ID.VoiceOver_Great, MenuSounds.VoiceOver_Great},
      {ID.VoiceOver_TuneTheRest, MenuSounds.VoiceOver_TuneTheRest},
      {ID.Stamp, MenuSounds.Stamp},
      {ID.AreYouFamiliarWithTabs, MenuSounds.AreYouFamiliarWithTabs},
      {ID.DoYouKnowHowToTune, MenuSounds.DoYouKnowHowToTune},
      {ID.NowTune, MenuSounds.NowTune},
      {ID.CheckAllStrings1, MenuSounds.CheckAllStrings1},
      {ID.TakeSkillTest2, MenuSounds.TakeSkillTest2},
      {ID.ScoreCounter, MenuSounds.SES_ScoreCounter},
    };
  /// <summary>
  /// Holds one loaded clip per ID, so repeated plays reuse it.
  /// </summary>
  private static readonly Dictionary<ID, NativeAudioClip> clipsCache = new Dictionary<ID, NativeAudioClip>();
  
  /// <summary>
  /// Plays audio clip.
  /// </summary>
  /// <param name="soundId">Predefined audio clip ID.</param>
  /// <param name="volume">Volume 0.0f (silent) to 1.0f (loudest).</param>
  /// <param name="looping">Should this clip restart from the start, when it reaches end?</param>
  public static void Play(ID soundId, float volume = 1.0f, bool looping = false)
  {
    // Without an engine, nothing is loaded or cached, so a later call can still load.
    if (AudioEngine.Instance == null)
    {
      Debug.LogWarning("[MenuSounds] Audio Engine isn't ready to play any sounds.");
      return;
    }

    NativeAudioClip clip;
    if (!clipsCache.TryGetValue(soundId, out clip))
    {
      if (clipLoader == null)
      {
        clipLoader = new AudioClips(AudioEngine.Instance);
      }

      // The mapped sound ID is turned into the name the loader expects.
      string container = MenuSoundNames.AndroidSoundNameFromId(idToAndroidMap[soundId]);
      clip = clipLoader.Add(container);
      clipsCache.Add(soundId, clip);
    }

    clip.Play(volume, false, looping);
  }

  /// <summary>
  /// Disposes every cached clip before clearing the cache, then releases the loader; a later Play
  /// creates a new loader and reloads clips.
  /// </summary>
  public static void ClearResources()
  {
    foreach (var clip in clipsCache.Values)
    {
      clip.Dispose();
    }

    clipsCache.Clear();
    Disposable.SafeDispose(ref clipLoader);
  }
}
