using System.Collections.Generic;

/// <summary>
/// Collects the metrics of one app session. Events may be queued from any thread (the audio
/// engine reports latency metrics from its own); they are handed to the analytics tracker on the
/// main thread, in order, at the next frame.
/// </summary>
public partial class SessionMetrics : SingletonBehaviour<SessionMetrics>
{
    private static readonly Queue<KeyValuePair<string, EventParameters>> queuedEvents = new Queue<KeyValuePair<string, EventParameters>>();

    public static void QueueEvent(string eventName, EventParameters parameters = null)
    {
        lock (queuedEvents)
        {
            queuedEvents.Enqueue(new KeyValuePair<string, EventParameters>(eventName, parameters));
        }
    }

    /// <summary>
    /// Records how the song being played ended ("succeeded", "failed", "quit", "restarted") as a
    /// session event.
    /// </summary>
    public static void AddCurrentSong(string outcome)
    {
        QueueEvent("SongPlayed", new EventParameters(new Dictionary<string, object> { { "outcome", outcome } }));
    }

    /// <summary>
    /// Records that a song was loaded for play, with the number of its exercise events, as a
    /// session event.
    /// </summary>
    public void OnNewSongLoaded(int exerciseEventCount)
    {
        QueueEvent("SongLoaded", new EventParameters(new Dictionary<string, object> { { "events", exerciseEventCount } }));
    }

    /// <summary>
    /// Counts of one song session's evaluated events (notes and chords) and of those played
    /// right, the right chords also by chord name, for the session's practice metrics.
    /// </summary>
    public class SongSessionEventStats
    {
        public int EvaluatedEvents;
        public int SuccessfulEvents;
        public int EvaluatedChords;
        public int SuccessfulChords;
        public readonly Dictionary<string, int> SuccessfulChordsPerKind = new Dictionary<string, int>();

        public void AddSuccessfulChord(string chordName)
        {
            SuccessfulChords++;
            string kind = chordName ?? string.Empty;
            int count;
            SuccessfulChordsPerKind.TryGetValue(kind, out count);
            SuccessfulChordsPerKind[kind] = count + 1;
        }
    }

    private void Awake()
    {
        RegisterSingleton();
    }

    private void Update()
    {
        while (true)
        {
            KeyValuePair<string, EventParameters> queued;
            lock (queuedEvents)
            {
                if (queuedEvents.Count == 0)
                {
                    return;
                }
                queued = queuedEvents.Dequeue();
            }
            AnalyticsTracker.TrackEvent(queued.Key, queued.Value != null ? queued.Value.ToDictionary() : null, isPartOfSession: true, eventRestricted: false);
        }
    }

    private void OnDestroy()
    {
        UnregisterSingleton();
    }
}
