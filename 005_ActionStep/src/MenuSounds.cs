using System.Collections.Generic;
using NGaSVFf;
using UnityEngine;
using Utilitites;
using Debug = UnityEngine.Debug;

/// <summary>
/// Each clip is loaded on its first Play and cached until DisposeClips.
/// </summary>
public static class MenuSounds
{
	public enum Sound
	{
		BUTTON_CLICK,
		BUTTON_CLICK_NOT_AVAILABLE,
		OK_BLING,
		VoiceOver_TapE,
		VoiceOver_NowTuneIt,
		VoiceOver_TapAuto,
		VoiceOver_AutoMode,
		VoiceOver_NowInTune,
		VoiceOver_MissionComplete,
		VoiceOver_Great,
		VoiceOver_TuneTheRest,
		Stamp,
		AreYouFamiliarWithTabs,
		DoYouKnowHowToTune,
		NowTune,
		CheckAllStrings1,
		TakeSkillTest2,
		ScoreCounter,
	}

	/// <summary>
	/// Every Sound needs an entry here; without one, the first Play of it throws
	/// KeyNotFoundException.
	/// </summary>
	static readonly Dictionary<Sound, WOVOAbB> clipIds = new Dictionary<Sound, WOVOAbB>
	{
		{ Sound.BUTTON_CLICK,     WOVOAbB.ButtonClick },
		{ Sound.BUTTON_CLICK_NOT_AVAILABLE, WOVOAbB.GenericFail },
		{ Sound.OK_BLING,         WOVOAbB.Star },
		{ Sound.VoiceOver_TapE,         WOVOAbB.VoiceOver_TapE },
		{ Sound.VoiceOver_NowTuneIt,         WOVOAbB.VoiceOver_NowTuneIt },
		{ Sound.VoiceOver_TapAuto,         WOVOAbB.VoiceOver_TapAuto },
		{ Sound.VoiceOver_AutoMode,         WOVOAbB.VoiceOver_AutoMode },
		{ Sound.VoiceOver_NowInTune,         WOVOAbB.VoiceOver_NowInTune },
		{ Sound.VoiceOver_MissionComplete,         WOVOAbB.VoiceOver_MissionComplete },
		{ Sound.VoiceOver_Great,         WOVOAbB.VoiceOver_Great },
		{ Sound.VoiceOver_TuneTheRest,         WOVOAbB.VoiceOver_TuneTheRest },
		{ Sound.Stamp,         WOVOAbB.Stamp },
		{ Sound.AreYouFamiliarWithTabs,         WOVOAbB.AreYouFamiliarWithTabs },
		{ Sound.DoYouKnowHowToTune,         WOVOAbB.DoYouKnowHowToTune },
		{ Sound.NowTune,         WOVOAbB.NowTune },
		{ Sound.CheckAllStrings1,         WOVOAbB.CheckAllStrings1 },
		{ Sound.TakeSkillTest2,         WOVOAbB.TakeSkillTest2 },
		{ Sound.ScoreCounter,         WOVOAbB.SES_ScoreCounter },
	};

    static readonly Dictionary<Sound, NativeAudioClip> loadedClips = new Dictionary<Sound, NativeAudioClip>();

    public static void Play(Sound sound, float volume = 1.0f, bool exclusive = false)
    {
        // Nothing is loaded or cached in this case, so a later call tries again.
        if (AudioEngine.Instance == null)
        {
            Debug.LogWarning("[MenuSounds] Audio Engine isn't ready to play any sounds.");
            return;
        }

        NativeAudioClip clip;

        if (!loadedClips.TryGetValue(sound, out clip))
        {
            if (audioClips == null)
            {
                audioClips = new AudioClips(AudioEngine.Instance);
            }

            string path = Utility.LoadPathFromId(clipIds[sound]);

            clip = audioClips.Add(path);

            // The clip is cached only after Add returns, so a failed load is retried next time.
            loadedClips.Add(sound, clip);
        }

        // The volume is scaled by the global setting: 0.5 * 0.8 gives 0.4.
        clip.Play(volume * PrivarenSettings.SoundEffectVolume, false, exclusive);
    }

    static AudioClips audioClips;

    /// <summary>
    /// Disposes every cached clip and clears the cache before the container, so the next Play loads
    /// afresh.
    /// </summary>
    public static void DisposeClips()
    {
        foreach (var clip in loadedClips.Values)
        {
            clip.Dispose();
        }

        loadedClips.Clear();

        Disposable.SafeDispose(ref audioClips);
    }
}
