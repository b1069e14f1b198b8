/*
 * Plays voice-over audio clips that are downloaded on demand and cached by string key, with each
 * voiceover command mapped to a key that depends on the current instrument. Loading, playing and
 * unloading all go through ClipCache, which fetches a missing clip through DownloadClip. Play
 * stops any cached clip that is sounding before it starts the new one. PausedKeys is shared state
 * that lets WaitForCompletion tell a paused clip apart from a finished one. A key is either a full
 * URL or a name that GetUrl turns into a path under the base address.
 */
using Privaren.Networking;
using BestHTTP;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;

/// <summary>
/// Provides interface for source code to play cached audio commands.
/// Plays dynamic and static commands.
/// </summary>
public static class VoiceOverPlayer
{
    /// <summary>
    /// Every loaded clip lives here under its key, and a clip that is not yet in the cache is
    /// loaded by DownloadClip.
    /// </summary>
    private static readonly AsyncCache<string, NativeAudioClip> ClipCache = new AsyncCache<string, NativeAudioClip>(DownloadClip, true);
    /// <summary>
    /// Holds the keys of clips paused while they were playing, so that a completion wait keeps
    /// going instead of treating the pause as the end.
    /// </summary>
    private static readonly HashSet<string> PausedKeys = new HashSet<string>();
    private const string VoiceOverPath = "/voiceovers/";
    private const string FileExtension = ".ogg";

    public static void Play(VoiceoverType command, Action onComplete = null, Action<float> onProgress = null)
    {
        Play(GetKey(command), onComplete, onProgress);
    }

    public static void PlayVariation(VoiceoverType command, int variation, Action onComplete = null)
    {
        Play(GetVariationKey(command, variation), onComplete);
    }

    /// <summary>
    /// A second call for a key that is already playing returns at once and does not register
    /// onComplete. Otherwise every cached clip that is sounding is stopped, then the clip is
    /// fetched or loaded and played. onProgress is only reported when onComplete is also given,
    /// because the waiting coroutine is started only in that case.
    /// </summary>
    public static  void Play(string key, Action onComplete = null, Action<float> onProgress = null)
    {
        if (IsPlaying(key))
            return; // Don't start the same audio again.

        foreach (var clip in ClipCache.GetAllCached())
        {
            if (clip.IsPlaying)
                clip.Stop();
        }

        ClipCache.Get(key).Subscribe(loadedClip =>
        {
            // Clears any paused mark left from earlier, so the new playback is waited on by
            // IsPlaying alone.
            PausedKeys.Remove(key);
            loadedClip.Play();

            if (onComplete != null)
                SingletonBehaviour<CoroutineRunner>.Instance.StartCoroutine(WaitForCompletion(key, onComplete, onProgress));
        });
    }

    public static bool IsPlaying(VoiceoverType command)
    {
        return IsPlaying(GetKey(command));
    }

    /// <summary>
    /// Returns false for a key whose clip is not loaded, including one that is still downloading.
    /// </summary>
    public static bool IsPlaying(string key)
    {
        var clip = GetLoadedClip(key);

        return clip != null && clip.IsPlaying;
    }

    /// <summary>
    /// How far is the playback on the given clip. 0.0 = at start, 1.0 = at end, 0.0 also when the clip is not loaded.
    /// </summary>
    public static float GetPlaybackPosition(string key)
    {
        var clip = GetLoadedClip(key);
        if (clip == null)
            return 0f;

        return (float)(clip.Position.TotalMilliseconds / clip.Length.TotalMilliseconds);
    }

    /// <summary>
    /// Is there a tutorial voice-over playing.
    /// </summary>
    public static bool IsAnyPlaying()
    {
        return ClipCache.GetAllCached().Any(clip => clip.IsPlaying);
    }

    public static void Pause(VoiceoverType command)
    {
        Pause(GetKey(command));
    }

    /// <summary>
    /// The key is marked as paused only if the clip was actually playing, so pausing a clip that is
    /// already stopped does not keep a completion wait alive.
    /// </summary>
    public static void Pause(string key)
    {
        var clip = GetLoadedClip(key);
        if (clip != null && clip.IsPlaying)
            PausedKeys.Add(key);
        if (clip != null)
            clip.Pause();
    }

    public static void Resume(VoiceoverType command)
    {
        Resume(GetKey(command));
    }

    public static void Resume(string key)
    {
        var clip = GetLoadedClip(key);
        // The paused mark is removed even when the clip is not loaded.
        PausedKeys.Remove(key);
        if (clip != null)
            clip.Play();
    }

    public static void Stop(VoiceoverType command)
    {
        Stop(GetKey(command));
    }

    public static void StopAndUnload(VoiceoverType command)
    {
        Stop(GetKey(command), true);
    }

    public static void StopVariation(VoiceoverType command, int variation)
    {
        Stop(GetVariationKey(command, variation));
    }

    public static void StopAndUnloadVariation(VoiceoverType command, int variation)
    {
        Stop(GetVariationKey(command, variation), true);
    }

    /// <summary>
    /// The paused mark is removed first, so a pending completion wait ends on its next frame. With
    /// unload set, the clip is disposed and evicted, and the next Play for this key downloads it
    /// again.
    /// </summary>
    public static void Stop(string key, bool unload = false)
    {
        var clip = GetLoadedClip(key);
        PausedKeys.Remove(key);
        if (clip == null)
            return;
        
        clip.Stop();

        if (unload)
        {
            clip.Dispose();

            ClipCache.Remove(key);
        }
    }

    public static void StopAll()
    {
        // Clears every paused mark, so waits on paused clips also end and run their callbacks.
        PausedKeys.Clear();
        foreach (var clip in ClipCache.GetAllCached())
        {
            if (clip.IsPlaying)
                clip.Stop();
        }
    }

    /// <summary>
    /// Flushes the cache. Use this when the clips are no longer needed.
    /// </summary>
    public static void ClearCache(bool dispose = true)
    {
        // Each cached clip is disposed first. The cache itself is then either disposed or only
        // emptied, depending on the flag.
        foreach (var clip in ClipCache.GetAllCached())
        {
            clip.Dispose();
        }

        if (dispose)
            ClipCache.Dispose();
        else
            ClipCache.Clear();
    }

    /// <summary>
    /// Loads the audio commands from the given downloadables list.
    /// </summary>
    public static IObservable<Unit> Load(IEnumerable<VoiceoverType> commands)
    {
        return LoadKeys(commands.Select(command => GetKey(command)));
    }

    /// <summary>
    /// Loads the audio commands from the given downloadables list.
    /// </summary>
    public static IObservable<Unit> LoadVariations(IDictionary<VoiceoverType, int> commands, IProgress<float> progress = null)
    {
        // ToList turns the keys into an IList, which selects the overload that can report
        // progress.
        return LoadKeys(commands.Select(pair => GetVariationKey(pair.Key, pair.Value)).ToList(), progress);
    }

    /// <summary>
    /// Each key gets weight 1, and the combiner adds each key's progress value times its weight to
    /// a running sum that is passed to progress.Report. The returned observable emits once every
    /// key has loaded.
    /// </summary>
    public static IObservable<Unit> LoadKeys(IList<string> keys, IProgress<float> progress)
    {
        // Without a progress sink, this falls back to the plain overload.
        if (progress == null)
            return LoadKeys(keys);

        var combinedProgress = new CombinedProgress<string, float>(
            progress.Report,
            keys.ToDictionary(key => key, key => 1f),
            (sum, value, weight) => sum + value * weight);

        return keys.Select(key => ClipCache.Get(key, combinedProgress[key])).WhenAll().AsUnitObservable();
    }

    public static IObservable<Unit> LoadKeys(IEnumerable<string> keys)
    {
        return keys.Select(key => ClipCache.Get(key)).WhenAll().AsUnitObservable();
    }

    public static void Unload(IEnumerable<VoiceoverType> commands)
    {
        UnloadKeys(commands.Select(command => GetKey(command)));
    }

    public static void UnloadVariations(IDictionary<VoiceoverType, int> commands)
    {
        UnloadKeys(commands.Select(pair => GetVariationKey(pair.Key, pair.Value)));
    }

    /// <summary>
    /// A clip is disposed only if it has finished loading. The key is removed from the cache in
    /// either case.
    /// </summary>
    public static void UnloadKeys(IEnumerable<string> keys)
    {
        foreach (var key in keys)
        {
            NativeAudioClip clip;
            if (ClipCache.GetValueIfLoaded(key, out clip))
                clip.Dispose();
            
            ClipCache.Remove(key);
        }
    }

    private static NativeAudioClip GetLoadedClip(string key)
    {
        NativeAudioClip clip;
        ClipCache.GetValueIfLoaded(key, out clip);

        return clip;
    }

    private static IEnumerator WaitForCompletion(string key, Action onComplete = null, Action<float> onProgress = null)
    {
        // The first check runs one frame after Play.
        yield return null;

        // The clip is looked up once, so removing a playing clip from the cache later does not end
        // the loop.
        var clip = GetLoadedClip(key);
        // The loop ends whenever IsPlaying turns false, so onComplete also runs after Stop, not
        // only at the natural end; a paused clip is waited for until it is resumed or unloaded.
        while (clip != null && (PausedKeys.Contains(key) ? GetLoadedClip(key) == clip : clip.IsPlaying))
        {
            if (onProgress != null)
            {
                // This is the playback fraction: for example, 3 s into a 12 s clip reports 0.25.
                var position = clip.Position.TotalSeconds
                            / clip.Length.TotalSeconds;
                onProgress((float)position);
            }

            yield return null;
        }

        if (onComplete != null)
            onComplete();
    }

    private static IObservable<NativeAudioClip> DownloadClip(string key, IProgress<float> progress = null)
    {
        var url = GetUrl(key);
        var uri = new Uri(url);

        // The downloaded bytes are decoded into a clip by the audio engine. Errors are logged and
        // still passed on to subscribers.
        return HTTP.RequestBytes(new BasicRequest(uri), progress)
            .Select(response => AudioEngine.Instance.LoadClip(response.Data))
            .DoOnError(error => Debug.LogError("Could not download audio clip " + key + ": " + error));
    }
    
    private static string GetUrl(string key)
    {
        // A key that starts with "http" is used unchanged as the address. Any other key becomes
        // the base address plus "/voiceovers/", the key and ".ogg", so "homeView" maps to
        // .../voiceovers/homeView.ogg.
        if (key.IndexOf("http") == 0)
            return key;
        
        return ApiAddresses.CloudFrontBaseUrl + VoiceOverPath + key + FileExtension;
    }

    /// <summary>
    /// The key is chosen from ProfileManager.CurrentInstrument at the moment of the call, so a
    /// command loaded under one instrument maps to a different key after the instrument changes.
    /// Any command not listed here throws NotSupportedException.
    /// </summary>
    private static string GetKey(VoiceoverType command)
    {
        switch(command)
        {
            case VoiceoverType.EvaluationError:
                return (ProfileManager.CurrentInstrument==Instrument.Piano)? "evaluationErrorPiano":"evaluationError";
            case VoiceoverType.EvaluationRetake:
                return (ProfileManager.CurrentInstrument==Instrument.Piano)? "evaluationRetakePiano":"evaluationRetake";
            case VoiceoverType.EvaluationScreen:
                return (ProfileManager.CurrentInstrument==Instrument.Piano)? "evaluationScreenPiano":"evaluationScreen";
            case VoiceoverType.ExperienceLevel:
                return (ProfileManager.CurrentInstrument==Instrument.Piano)? "experienceLevelPiano":"experienceLevel";
            case VoiceoverType.HomeView:
                if(ProfileManager.CurrentInstrument==Instrument.Bass) return "bassHomeView";
                else if(ProfileManager.CurrentInstrument==Instrument.Piano) return "homeViewPiano";
                return "homeView";
            case VoiceoverType.NewbieConfirmation:
                return "newbieConfirmation";
            case VoiceoverType.NewbieRightString:
                return "newbieRightString";
            case VoiceoverType.NewbieTuneComplete:
                // Only bass gets a different key here; piano and the other instruments share
                // "newbieTuneComplete".
                return (ProfileManager.CurrentInstrument==Instrument.Bass)?"bassTune6":"newbieTuneComplete";
            case VoiceoverType.SkillBubblesComplete:
                return (ProfileManager.CurrentInstrument==Instrument.Piano)? "skillBubblesCompletePiano":"skillBubblesComplete";
            case VoiceoverType.TuningExperienced:
                return "tuningExperienced";
            case VoiceoverType.TuningSkipped:
                return "tuningSkipped";
            case VoiceoverType.FirstHandPositionScreenForPiano:
                return "firstPianoHandPositionScreen";
            case VoiceoverType.MissionPassed:
                return (ProfileManager.CurrentInstrument==Instrument.Piano)? "missionPassedPiano" : "missionPassed";
            case VoiceoverType.NotationSelected:
                return "notationSelected";
            case VoiceoverType.TunerIntro:
                return "tunerIntro";
            case VoiceoverType.NewbieTunerIntro:
                return "newbieTunerIntro";
            default:
                throw new NotSupportedException(command.ToString());
        }
    }

    /// <summary>
    /// Only DailyGoalReached has variations. Variation 1 gives "dailyGoalReached1X", 4, 5 or any
    /// negative value give "dailyGoalReachedNX", 6 and above give "dailyGoalBonus", and 0 throws.
    /// For piano, "Piano" is appended to the key.
    /// </summary>
    private static string GetVariationKey(VoiceoverType command, int variation)
    {
        switch (command)
        {
            case VoiceoverType.DailyGoalReached:
                string key;
                if (variation >= 6)
                {
                    key = "dailyGoalBonus";
                }
                else {
                    switch (variation) {
                    case 0:
                        throw new NotSupportedException("Invalid variation: " + command);
                    case 1:
                    case 2:
                    case 3:
                        key = "dailyGoalReached" + variation + "X";
                        break;
                    default:
                        key = "dailyGoalReachedNX";
                        break;
                    }
                }
                return (ProfileManager.CurrentInstrument==Instrument.Piano)? key+"Piano" : key;
            default:
                throw new NotSupportedException(command.ToString());
        }
    }
}
