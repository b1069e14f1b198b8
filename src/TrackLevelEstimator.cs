/*
 * Moves Level up or down one whole step at a time from running streaks of hits and misses outside
 * section 0. A counter rises on hits and falls on misses. Reaching the upper threshold adds a
 * level, reaching the negative lower one removes a level, and each change widens both thresholds.
 */
using OPAcXae;
using Drasaren.WelEvaluator;

public class TrackLevelEstimator : LevelEstimator
{
    private int hitTrackResult;
    private int nextLevelTracks;
    private int previousLevelTracks;

    private int suggestionTrackIndex;
    public TrackLevelEstimator()
    {
    }

    protected override void OnNoteHit(ExerciseSong song, EventSuccessAndTiming successAndTiming)
    {
        int? currentSection = song.GetCurrentSection();
        if (!currentSection.HasValue || currentSection.Value <= 0)
        {
            return;
        }
        
        base.OnNoteHit(song, successAndTiming);
        
        hitTrackResult++;
        if (hitTrackResult >= nextLevelTracks)
        {
            // At the top level, TrackCount - 1, the counter is pinned at the threshold, so the
            // next hit tests again.
            if (Level < MainGameplayController.Instance.SongAndScore.OriginalScore.TrackCount - 1)
            {
                AddLevel(1);
                hitTrackResult = 0;
            }
            else
            {
                hitTrackResult = nextLevelTracks;
            }
        }
    }

    protected override void OnNoteMissed(ExerciseSong song, EventSuccessAndTiming successAndTiming)
    {
        int? currentSection = song.GetCurrentSection();
        if (!currentSection.HasValue || currentSection.Value <= 0)
        {
            return;
        }
        
        hitTrackResult--;
        if (hitTrackResult <= -previousLevelTracks)
        {
            // Misses never take Level below 1; at that floor the counter is held at the lower
            // bound instead.
            if (Level > 1)
            {
                AddLevel(-1);
                hitTrackResult = 0;
            }
            else
            {
                hitTrackResult = -previousLevelTracks;
            }
        }
    }

    protected override void Reset(UnityEngine.Object sender = null, string reason = null)
    {
        base.Reset(sender, reason);

        hitTrackResult = 0;
        suggestionTrackIndex = 0;
        UpdateTrackTresholds();

        Level = 0.0f;
        Skipped = false;
    }

    private void AddLevel(int ratingDelta)
    {
        Level += ratingDelta;
        // Counts every change, up or down, so the thresholds grow either way.
        suggestionTrackIndex++;
        UpdateTrackTresholds();
        OnboardingSongs.AddLevelForClosestMatch((int) Level);
    }

    private void UpdateTrackTresholds()
    {
        // Starts at 5 hits up and 3 misses down; after two changes these are 9 and 5.
        nextLevelTracks = 5 + 2 * suggestionTrackIndex;
        previousLevelTracks = 3 + suggestionTrackIndex;
    }
}
