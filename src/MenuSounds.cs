/*
 * Plays menu sound effects by name. Each clip is loaded the first time it is requested and cached
 * for later plays. A Sound value maps through clipIds to a clip id, and that id's load path is
 * added to a shared AudioClips collection, which is created from the audio engine when it is first
 * needed. DisposeClips releases every cached clip and the collection, so the next Play loads
 * everything again.
 */
using System.Collections.Generic;
using UnityEngine;
using Debug = UnityEngine.Debug;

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
	/// Each of the 18 Sound values has an entry here. If a value is added to the enum without an
	/// entry, the clipIds lookup in Play throws KeyNotFoundException.
	/// </summary>
	static readonly Dictionary<Sound, SoundClips.ClipId> clipIds = new Dictionary<Sound, SoundClips.ClipId>
	{
		{ Sound.BUTTON_CLICK,     SoundClips.ClipId.ButtonClick },
		{ Sound.BUTTON_CLICK_NOT_AVAILABLE, SoundClips.ClipId.GenericFail },
		{ Sound.OK_BLING,         SoundClips.ClipId.Star },
		{ Sound.VoiceOver_TapE,         SoundClips.ClipId.VoiceOver_TapE },
		{ Sound.VoiceOver_NowTuneIt,         SoundClips.ClipId.VoiceOver_NowTuneIt },
		{ Sound.VoiceOver_TapAuto,         SoundClips.ClipId.VoiceOver_TapAuto },
		{ Sound.VoiceOver_AutoMode,         SoundClips.ClipId.VoiceOver_AutoMode },
		{ Sound.VoiceOver_NowInTune,         SoundClips.ClipId.VoiceOver_NowInTune },
		{ Sound.VoiceOver_MissionComplete,         SoundClips.ClipId.VoiceOver_MissionComplete },
		{ Sound.VoiceOver_Great,         SoundClips.ClipId.VoiceOver_Great },
		{ Sound.VoiceOver_TuneTheRest,         SoundClips.ClipId.VoiceOver_TuneTheRest },
		{ Sound.Stamp,         SoundClips.ClipId.Stamp },
		{ Sound.AreYouFamiliarWithTabs,         SoundClips.ClipId.AreYouFamiliarWithTabs },
		{ Sound.DoYouKnowHowToTune,         SoundClips.ClipId.DoYouKnowHowToTune },
		{ Sound.NowTune,         SoundClips.ClipId.NowTune },
		{ Sound.CheckAllStrings1,         SoundClips.ClipId.CheckAllStrings1 },
		{ Sound.TakeSkillTest2,         SoundClips.ClipId.TakeSkillTest2 },
		{ Sound.ScoreCounter,         SoundClips.ClipId.SES_ScoreCounter },
	};

    static readonly Dictionary<Sound, NativeAudioClip> loadedClips = new Dictionary<Sound, NativeAudioClip>();

    public static void Play(Sound sound, float volume = 1.0f, bool exclusive = false)
    {
        // Nothing is loaded or cached on this path, so a later call tries again once the engine
        // exists.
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

            string path = SoundClips.Utility.LoadPathFromId(clipIds[sound]);

            clip = audioClips.Add(path);

            loadedClips.Add(sound, clip);
        }

        // The volume is multiplied by PrivarenSettings.SoundEffectVolume; for example, 0.5 with a
        // setting of 0.8 plays at 0.4.
        clip.Play(volume * PrivarenSettings.SoundEffectVolume, false, exclusive);
    }

    static AudioClips audioClips;

    public static void DisposeClips()
    {
        foreach (var clip in loadedClips.Values)
        {
            clip.Dispose();
        }

        // The cache has to be cleared, because otherwise Play would return clips that were already
        // disposed.
        loadedClips.Clear();

        Disposable.SafeDispose(ref audioClips);
    }
}
