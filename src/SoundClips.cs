/*
 * Names a set of sound clips and maps each one to a resource path, so callers load clips by id
 * instead of by path. The ids and paths go into a FileDictionary rooted at "../../media", which,
 * together with a path built from Application.dataPath and ending in third_party/oggenc, forms the
 * static SoundClipsUtility. LoadSoundClip extends AudioEngine: it asks Utility for the load path
 * of an id and passes that path to LoadClip.
 */
using UnityEngine;

public static class SoundClips
{
    /// <summary>
    /// Every member has exactly one entry in the dictionary given to Utility, which is where
    /// LoadSoundClip gets its path.
    /// </summary>
    public enum ClipId
    {
        /// <summary>
        /// Maps to menuclick1 under Sounds/MenuAudioClips.
        /// </summary>
        ButtonClick,

        /// <summary>
        /// Intro voice-overs; declaration order differs from the file numbering, as
        /// VoiceOver_TuneTheRest maps to Intro-5 and VoiceOver_Great to Intro-x.
        /// </summary>
        VoiceOver_TapE,
        VoiceOver_NowTuneIt,
        VoiceOver_TapAuto,
        VoiceOver_AutoMode,
        VoiceOver_NowInTune,
        VoiceOver_MissionComplete,
        VoiceOver_Great,
        VoiceOver_TuneTheRest,

        Stamp,

        /// <summary>
        /// Further voice prompts under Audio/VoiceOver, stored without the Intro prefix.
        /// </summary>
        AreYouFamiliarWithTabs,
        DoYouKnowHowToTune,
        NowTune,
        CheckAllStrings1,
        TakeSkillTest2,

        /// <summary>
        /// Jingles and background loops under SongEndScreenSounds: one success jingle, one fail
        /// jingle and three loops.
        /// </summary>
        SES_SuccessSound,
        SES_SuccessLoop,
        SES_NormalLoop,
        SES_FailSound,
        SES_FailLoop,

        /// <summary>
        /// Voice-overs stored as numbered SES files; SES_PlayParticeMode uses SES-06b, no member
        /// maps to SES-14, and the three out-of-tune members share SES-18 with Bass and Ukulele
        /// suffixes on the last two.
        /// </summary>
        SES_NextStar,
        SES_AlmostTopTen,
        SES_BeatFriends,
        SES_PlayFull,
        SES_TooEasy,
        SES_PlayParticeMode,
        SES_AnotherTest,
        SES_TestComplete,
        SES_UnlockContent,
        SES_DoBetter,
        SES_TryAgain,
        SES_AlmostPass,
        SES_AlmostPerfect,
        SES_Fail3x,
        SES_WellDone,
        SES_NoMic,
        SES_OutOfTune,
        SES_OutOfTuneBass,
        SES_OutOfTuneUkulele,
        SES_PartByPart,
        SES_Perfect,
        SES_Timing,
        SES_TooHard,
        SES_TooLoud,
        SES_KeepOnPracticing,

        /// <summary>
        /// Stored directly under SongEndScreenSounds rather than in its VoiceOvers folder.
        /// </summary>
        SES_Highscore,
        SES_ScoreCounter,

        /// <summary>
        /// StartJingle is the only dictionary entry given a third argument, 5.
        /// </summary>
        StartJingle,
        GenericSuccess,
        GenericFail,

        /// <summary>
        /// Both live under Sounds/MenuAudioClips, as do ButtonClick and GenericFail.
        /// </summary>
        Star,
        TunerBlink
    }

    /// <summary>
    /// Built once when the class initializes; keys are ClipId values and the paths carry no file
    /// extension.
    /// </summary>
    public static readonly SoundClipsUtility<ClipId> Utility = new SoundClipsUtility<ClipId>(new SoundClipsUtility<ClipId>.FileDictionary("../../media")
    {
        { ClipId.ButtonClick, "Sounds/MenuAudioClips/menuclick1" },
        { ClipId.VoiceOver_TapE, "Audio/VoiceOver/Intro-1-TapE" },
        { ClipId.VoiceOver_NowTuneIt, "Audio/VoiceOver/Intro-2-NowTuneIt" },
        { ClipId.VoiceOver_TapAuto, "Audio/VoiceOver/Intro-3-TapAuto" },
        { ClipId.VoiceOver_AutoMode, "Audio/VoiceOver/Intro-4-AutoMode" },
        { ClipId.VoiceOver_NowInTune, "Audio/VoiceOver/Intro-6-NowInTune" },
        { ClipId.VoiceOver_MissionComplete, "Audio/VoiceOver/Intro-7-MissionComplete" },
        { ClipId.VoiceOver_Great, "Audio/VoiceOver/Intro-x-great" },
        { ClipId.VoiceOver_TuneTheRest, "Audio/VoiceOver/Intro-5-TuneTheRest" },

        { ClipId.Stamp,  "Audio/GameSounds/stamp" },

        { ClipId.AreYouFamiliarWithTabs,  "Audio/VoiceOver/AreYouFamiliarWithTabs" },
        { ClipId.DoYouKnowHowToTune,  "Audio/VoiceOver/DoYouKnowHowToTune" },
        { ClipId.NowTune,  "Audio/VoiceOver/NowTune" },
        { ClipId.CheckAllStrings1,  "Audio/VoiceOver/CheckAllStrings1" },
        { ClipId.TakeSkillTest2,  "Audio/VoiceOver/TakeSkillTest2" },

        { ClipId.SES_SuccessSound,  "Audio/GameSounds/SongEndScreenSounds/rockjingle1-v1" },
        { ClipId.SES_SuccessLoop,  "Audio/GameSounds/SongEndScreenSounds/statsmusicloop3lesliegtr-v2" },
        { ClipId.SES_NormalLoop,  "Audio/GameSounds/SongEndScreenSounds/statsmusicloop1happy-v2" },
        { ClipId.SES_FailSound,  "Audio/GameSounds/SongEndScreenSounds/rockjinglefailure1-v1" },
        { ClipId.SES_FailLoop,  "Audio/GameSounds/SongEndScreenSounds/statsmusicloop4blues-v1" },

        { ClipId.SES_NextStar,  "Audio/GameSounds/SongEndScreenSounds/VoiceOvers/SES-01" },
        { ClipId.SES_AlmostTopTen,  "Audio/GameSounds/SongEndScreenSounds/VoiceOvers/SES-02" },
        { ClipId.SES_BeatFriends,  "Audio/GameSounds/SongEndScreenSounds/VoiceOvers/SES-03" },
        { ClipId.SES_PlayFull,  "Audio/GameSounds/SongEndScreenSounds/VoiceOvers/SES-04" },
        { ClipId.SES_TooEasy,  "Audio/GameSounds/SongEndScreenSounds/VoiceOvers/SES-05" },
        { ClipId.SES_PlayParticeMode,  "Audio/GameSounds/SongEndScreenSounds/VoiceOvers/SES-06b" },
        { ClipId.SES_AnotherTest,  "Audio/GameSounds/SongEndScreenSounds/VoiceOvers/SES-07" },
        { ClipId.SES_TestComplete,  "Audio/GameSounds/SongEndScreenSounds/VoiceOvers/SES-08" },
        { ClipId.SES_UnlockContent,  "Audio/GameSounds/SongEndScreenSounds/VoiceOvers/SES-09" },
        { ClipId.SES_DoBetter,  "Audio/GameSounds/SongEndScreenSounds/VoiceOvers/SES-10" },
        { ClipId.SES_TryAgain,  "Audio/GameSounds/SongEndScreenSounds/VoiceOvers/SES-11" },
        { ClipId.SES_AlmostPass,  "Audio/GameSounds/SongEndScreenSounds/VoiceOvers/SES-12" },
        { ClipId.SES_AlmostPerfect,  "Audio/GameSounds/SongEndScreenSounds/VoiceOvers/SES-13" },
        { ClipId.SES_Fail3x,  "Audio/GameSounds/SongEndScreenSounds/VoiceOvers/SES-15" },
        { ClipId.SES_WellDone,  "Audio/GameSounds/SongEndScreenSounds/VoiceOvers/SES-16" },
        { ClipId.SES_NoMic,  "Audio/GameSounds/SongEndScreenSounds/VoiceOvers/SES-17" },
        { ClipId.SES_OutOfTune,  "Audio/GameSounds/SongEndScreenSounds/VoiceOvers/SES-18" },
        { ClipId.SES_OutOfTuneBass,  "Audio/GameSounds/SongEndScreenSounds/VoiceOvers/SES-18-Bass" },
        { ClipId.SES_OutOfTuneUkulele,  "Audio/GameSounds/SongEndScreenSounds/VoiceOvers/SES-18-Ukulele" },
        { ClipId.SES_PartByPart,  "Audio/GameSounds/SongEndScreenSounds/VoiceOvers/SES-19" },
        { ClipId.SES_Perfect,  "Audio/GameSounds/SongEndScreenSounds/VoiceOvers/SES-20" },
        { ClipId.SES_Timing,  "Audio/GameSounds/SongEndScreenSounds/VoiceOvers/SES-21" },
        { ClipId.SES_TooHard,  "Audio/GameSounds/SongEndScreenSounds/VoiceOvers/SES-22" },
        { ClipId.SES_TooLoud,  "Audio/GameSounds/SongEndScreenSounds/VoiceOvers/SES-23" },
        { ClipId.SES_KeepOnPracticing,  "Audio/GameSounds/SongEndScreenSounds/VoiceOvers/SES-24" },

        { ClipId.SES_Highscore, "Audio/GameSounds/SongEndScreenSounds/highscores" },
        { ClipId.SES_ScoreCounter, "Audio/GameSounds/SongEndScreenSounds/counters" },

        { ClipId.StartJingle , "Audio/GameSounds/start/ysstartjingle-universal", 5 } ,

        { ClipId.GenericSuccess, "Audio/GameSounds/correct5kalimba" },
        { ClipId.GenericFail, "Sounds/MenuAudioClips/error2" },

        { ClipId.Star,  "Sounds/MenuAudioClips/1star" },
        { ClipId.TunerBlink, "Sounds/MenuAudioClips/TunerBlinkSound"},
    },
    UnityEngine.Application.dataPath + "/../../third_party/oggenc");

    /// <summary>
    /// Extension method, so callers write audioEngine.LoadSoundClip(id); the path comes from
    /// Utility and the clip from AudioEngine.LoadClip.
    /// </summary>
    public static NativeAudioClip LoadSoundClip(this AudioEngine audioEngine, ClipId clipId)
    {
        return audioEngine.LoadClip(Utility.LoadPathFromId(clipId));
    }
}
