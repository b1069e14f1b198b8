using System;
using UniRx;

/// <summary>
/// The gameplay's phrase events: the tab track tells when a phrase of the song starts or stops
/// playing (PlayingPhrase), the song's "/adaptive" annotations which adaptive mode a phrase asks
/// for (AdaptiveMode); the adaptive gameplay tells where the phrase loops (PhraseLooping, zero
/// when looping stops).
/// </summary>
public static class GPT_Events
{
    public class TabsPhraseMessage
    {
        public TimeRange Range;
        /// <summary>The text shown to the player over the phrase; null or empty for none.</summary>
        public string Message;
        public bool IsPhrasePlaying;
    }

    public class AdaptiveModeMessage
    {
        public readonly global::AdaptiveMode.AdaptivePlaybackType AdaptivePlaybackMode;
        /// <summary>Where the phrase that asks for the mode starts.</summary>
        public readonly TimeSpan StartTime;

        public AdaptiveModeMessage(global::AdaptiveMode.AdaptivePlaybackType adaptivePlaybackMode, TimeSpan startTime)
        {
            AdaptivePlaybackMode = adaptivePlaybackMode;
            StartTime = startTime;
        }
    }

    public static readonly Subject<AdaptiveModeMessage> AdaptiveMode = new Subject<AdaptiveModeMessage>();

    public static readonly Subject<TabsPhraseMessage> PlayingPhrase = new Subject<TabsPhraseMessage>();

    public static readonly Subject<TimeSpan> PhraseLooping = new Subject<TimeSpan>();

    public static void GameplayPhraseLooping(TimeSpan loopPosition)
    {
        PhraseLooping.OnNext(loopPosition);
    }
}
