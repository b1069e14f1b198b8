using System.Collections.Generic;

/// <summary>
/// The instrument mixer's analytics events: the mixer opened, the effect preset or its audibility
/// changed, a feedback loop muted the mixer, and which effects were on when a song started or ended.
/// </summary>
public class InstrumentMixerAnalytics
{
    public void InstrumentMixerOpened()
    {
        Analytics.TrackUIEvent("Instrument Mixer Opened", null, true, false);
    }

    public void EffectStateChanged(string preset, bool audible)
    {
        Analytics.TrackEvent("Effect State Changed", EffectsData(preset, audible), true, false);
    }

    public void FeedbackLoopDetected()
    {
        Analytics.TrackEvent("Feedback Loop Detected", null, true, false);
    }

    public void SongStartedEffectsState(string preset, bool audible)
    {
        Analytics.TrackEvent("Song Started Effects State", EffectsData(preset, audible), true, false);
    }

    public void SongEndedEffectsState(string preset, bool audible)
    {
        Analytics.TrackEvent("Song Ended Effects State", EffectsData(preset, audible), true, false);
    }

    private static Dictionary<string, object> EffectsData(string preset, bool audible)
    {
        return new Dictionary<string, object>
        {
            { "Preset", preset },
            { "Audible", audible }
        };
    }
}
