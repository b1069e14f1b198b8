/*
 * Plays voiceover clips and keeps them in a static cache keyed by name. Each VoiceOver value maps
 * to a name that depends on the instrument. Playing a name that is not cached first downloads the
 * clip, then plays it, and starting any clip stops every other loaded clip. PausedNames records
 * clips that were paused mid-play, so WaitForFinish keeps waiting through a pause. WaitForFinish
 * fires onFinished only once the clip is neither playing nor paused, or once it has been unloaded.
 * A failed download calls onFinished at once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BestHTTP;
using UnityEngine;
using Object = UnityEngine.Object;
 
/// <summary>
/// Voiceover loading, playback control, downloading, and caching.
/// </summary>
public static class VoiceOverPlayer
{
  private const string VoiceOverFolder = "/voiceovers/";
  private const string FileExtension = ".ogg";

  /// <summary>
  /// Filled only by OnDownloaded, and the keys are resolved names such as "homeViewPiano".
  /// </summary>
  private static Dictionary< string, NativeAudioClip > LoadedClips = new Dictionary< string, NativeAudioClip >();

  /// <summary>
  /// Names paused while they were playing, which keeps their WaitForFinish coroutine waiting.
  /// </summary>
  private static HashSet< string > PausedNames = new HashSet< string >();

  /// <summary>
  /// Unlike ClearCache, UnloadByName and StopByName with unload, this disposes each clip before
  /// clearing the cache.
  /// </summary>
  public static void DisposeAll()
  {
    foreach ( var kv in LoadedClips.Values )
      kv.Dispose();

    LoadedClips.Clear();
  }

  public static void Play( VoiceOver voiceOver, Action onFinished = null )
  {
    string aName = GetName( voiceOver );
    PlayByName( aName, onFinished );
  }

  public static void PlayVariation( VoiceOver voiceOver, int variation, Action onFinished = null )
  {
    string aName = GetVariationName( voiceOver, variation );
    PlayByName( aName, onFinished );
  }

  public static void PlayByName( string name, Action onFinished = null )
  {
    NativeAudioClip gClip = GetClip( name );

    // A clip that is not cached is downloaded with playWhenLoaded set. OnDownloaded then calls
    // PlayByName again once the clip is cached, passing onFinished along.
    if ( gClip == null )
    {
      Download( name, true, onFinished );
      return;
    }

    // Stop other voiceovers when new one needs to be played.
    foreach ( NativeAudioClip aClip in LoadedClips.Values )
    {
      if ( aClip.IsPlaying )
        aClip.Stop();
    }

    // Clears any earlier pause mark so that this playback is not treated as paused.
    PausedNames.Remove( name );
    gClip.Play( 1f, false, false );

    if ( onFinished != null )
    {
      // The coroutine polls every frame until the clip stops.
      CoroutineRunner.Instance.StartCoroutine( WaitForFinish( name, onFinished ) );
    }
  }

  public static bool IsPlaying( VoiceOver voiceOver )
  {
    return IsPlayingByName( GetName( voiceOver ) );
  }

  public static bool IsPlayingByName( string name )
  {
    NativeAudioClip gClip = GetClip( name );
    // An uncached name counts as not playing.
    return gClip?.IsPlaying ?? false;
  }

  public static bool IsAnyPlaying()
  {
    return LoadedClips.Values.Any( clip => clip.IsPlaying );
  }

  public static void Pause( VoiceOver voiceOver )
  {
    PauseByName( GetName( voiceOver ) );
  }

  public static void PauseByName( string name )
  {
    NativeAudioClip gClip = GetClip( name );
    // Only a clip that is actually playing gets marked as paused, so pausing a stopped clip adds
    // no mark.
    if ( gClip != null && gClip.IsPlaying )
      PausedNames.Add( name );
    gClip?.Pause();
  }

  public static void Resume( VoiceOver voiceOver )
  {
    ResumeByName( GetName( voiceOver ) );
  }

  public static void ResumeByName( string name )
  {
    NativeAudioClip gClip = GetClip( name );
    PausedNames.Remove( name );
    // Unlike PlayByName, this neither stops other clips nor downloads a missing clip.
    gClip?.Play( 1f, false, false );
  }

  public static void Stop( VoiceOver voiceOver )
  {
    string aName = GetName( voiceOver );
    StopByName( aName );
  }

  public static void StopAndUnload( VoiceOver voiceOver )
  {
    string aName = GetName( voiceOver );
    StopByName( aName, true );
  }

  public static void StopVariation( VoiceOver voiceOver, int variation )
  {
    string aName = GetVariationName( voiceOver, variation );
    StopByName( aName );
  }

  public static void StopAndUnloadVariation( VoiceOver voiceOver, int variation )
  {
    string aName = GetVariationName( voiceOver, variation );
    StopByName( aName, true );
  }

  public static void StopByName( string name, bool unload = false )
  {
    NativeAudioClip gClip = GetClip( name );

    if ( gClip != null )
      gClip.Stop();

    // Clearing the pause mark, or removing the clip with unload, lets a pending WaitForFinish end
    // on its next check and fire onFinished.
    PausedNames.Remove( name );

    if ( unload )
      LoadedClips.Remove( name );
  }

  public static void StopAll()
  {
    // Clearing every pause mark lets all pending WaitForFinish coroutines finish once their clips
    // stop.
    PausedNames.Clear();
    foreach ( NativeAudioClip aClip in LoadedClips.Values )
    {
      if ( aClip.IsPlaying )
        aClip.Stop();
    }
  }

  public static void ClearCache()
  {
    LoadedClips.Clear();
  }

  public static void Preload( IEnumerable< VoiceOver > voiceOvers )
  {
    // Names are resolved at call time, so the current instrument decides which files are fetched.
    PreloadByName( voiceOvers.Select( GetName ) );
  }

  public static void PreloadVariations( IDictionary< VoiceOver, int > voiceOvers )
  {
    PreloadByName( voiceOvers.Select( pair => GetVariationName( pair.Key, pair.Value ) ) );
  }

  public static void PreloadByName( IEnumerable< string > voiceOvers )
  {
    // Download does not check the cache, so a name that is already cached is fetched again and its
    // entry replaced.
    foreach ( string aName in voiceOvers )
      Download( aName );
  }

  public static void Unload( IEnumerable< VoiceOver > voiceOvers )
  {
    UnloadByName( voiceOvers.Select( GetName ) );
  }

  public static void UnloadVariations( IDictionary< VoiceOver, int > voiceOvers )
  {
    UnloadByName( voiceOvers.Select( pair => GetVariationName( pair.Key, pair.Value ) ) );
  }

  public static void UnloadByName( IEnumerable< string > voiceOvers )
  {
    foreach ( string aName in voiceOvers )
      LoadedClips.Remove( aName );
  }

  private static string GetName( VoiceOver voiceOver )
  {
    // Several values get a "Piano" suffix on Piano128, HomeView also has a bass name, and unmapped
    // values throw NotSupportedException.
    switch ( voiceOver )
    {
      case VoiceOver.EvaluationError:
        return ProfileManager.CurrentInstrument == Instrument.Piano128 ? "evaluationErrorPiano" : "evaluationError";
      case VoiceOver.EvaluationRetake:
        return ProfileManager.CurrentInstrument == Instrument.Piano128 ? "evaluationRetakePiano" : "evaluationRetake";
      case VoiceOver.EvaluationScreen:
        return ProfileManager.CurrentInstrument == Instrument.Piano128 ? "evaluationScreenPiano" : "evaluationScreen";
      case VoiceOver.ExperienceLevel:
        return ProfileManager.CurrentInstrument == Instrument.Piano128 ? "experienceLevelPiano" : "experienceLevel";
      case VoiceOver.HomeView:
        if ( ProfileManager.CurrentInstrument == Instrument.Bass )
          return "bassHomeView";
        if ( ProfileManager.CurrentInstrument == Instrument.Piano128 )
          return "homeViewPiano";
        return "homeView";
      case VoiceOver.NewbieConfirmation:
        return "newbieConfirmation";
      case VoiceOver.NewbieRightString:
        return "newbieRightString";
      case VoiceOver.NewbieTuneComplete:
        return ProfileManager.CurrentInstrument == Instrument.Bass ? "bassTune6" : "newbieTuneComplete";
      case VoiceOver.SkillBubblesComplete:
        return ProfileManager.CurrentInstrument == Instrument.Piano128 ? "skillBubblesCompletePiano" : "skillBubblesComplete";
      case VoiceOver.TuningExperienced:
        return "tuningExperienced";
      case VoiceOver.TuningSkipped:
        return "tuningSkipped";
      case VoiceOver.FirstHandPositionScreenForPiano:
        return "firstPianoHandPositionScreen";
      // Missions.
      case VoiceOver.MissionPassed:
        return ProfileManager.CurrentInstrument == Instrument.Piano128 ? "missionPassedPiano" : "missionPassed";
      // HUD.
      case VoiceOver.NotationSelected:
        return "notationSelected";
      default:
        throw new NotSupportedException( voiceOver.ToString() );
    }
  }

  private static string GetVariationName( VoiceOver voiceOver, int variation )
  {
    string aName;

    // Variation 0 throws. Variations 1 to 3 become "dailyGoalReached1X" to "dailyGoalReached3X",
    // while 4, 5 and negative values become "dailyGoalReachedNX". Any value of 6 or more becomes
    // "dailyGoalBonus". For example, variation 2 on Piano128 gives "dailyGoalReached2XPiano".
    switch ( voiceOver )
    {
      case VoiceOver.DailyGoalReached:
        if ( variation < 6 )
        {
          switch ( variation )
          {
            case 0:
              throw new NotSupportedException( "Invalid variation: " + voiceOver );
            case 1:
            case 2:
            case 3:
              aName = "dailyGoalReached" + variation + "X";
              break;
            default:
              aName = "dailyGoalReachedNX";
              break;
          }
        }
        else
          aName = "dailyGoalBonus";
        return ProfileManager.CurrentInstrument == Instrument.Piano128 ? aName + "Piano" : aName;
      default:
        throw new NotSupportedException( voiceOver.ToString() );
    }
  }

  private static NativeAudioClip GetClip( string name )
  {
    NativeAudioClip clip;
    // A missing name leaves clip null, which callers treat as "not loaded".
    LoadedClips.TryGetValue( name, out clip );
    return clip;
  }

  private static string GetPath( string name )
  {
    // For example, "homeView" becomes "/voiceovers/homeView.ogg".
    return VoiceOverFolder + name + FileExtension;
  }

  private static void Download( string name, bool playWhenLoaded = false, Action onFinished = null )
  {
    string aPath = GetPath( name );
    ServerRequest aDownload = new ServerRequest( aPath, HTTPMethods.Get, ServerSettings.CloudFrontBaseUrl, true );
    aDownload.Execute( response => OnDownloaded( response, name, playWhenLoaded, onFinished ) );
  }

  private static void OnDownloaded( ServerResponse response, string name, bool playWhenLoaded = false, Action onFinished = null )
  {
    // On failure nothing is cached, and onFinished still runs so that callers waiting on it are
    // not left hanging.
    if ( !response.IsSuccess )
    {
      Debug.LogError( "Could not download audio clip " + name + ": " + response );
      onFinished?.Invoke();
      return;
    }

    NativeAudioClip aClip = AudioEngine.Instance.LoadClip( response.RawResponse );
    // The indexer replaces any clip already cached under this name.
    LoadedClips[ name ] = aClip;

    if ( playWhenLoaded )
    {
      PlayByName( name, onFinished );
    }
  }

  private static IEnumerator WaitForFinish( string name, Action onFinished = null )
  {
    // Keeps waiting while the clip plays, or while it is paused and still cached. StopByName or
    // StopAll clears the pause mark, and unloading makes GetClip return null, and either one ends
    // the loop on the next frame.
    while ( IsPlayingByName( name ) || ( PausedNames.Contains( name ) && GetClip( name ) != null ) )
      yield return null;

    // This also runs when the clip is stopped early, not only when it ends on its own.
    onFinished?.Invoke();
  }
}
