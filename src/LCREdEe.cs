/*
 * Chooses the primary, secondary and tertiary actions to suggest for a song, from the star count
 * read once in the constructor and a record flag given at construction. A song with no star count
 * or with two or more stars gets Play first, and zero or one star gets Practice. The secondary
 * choice complements the primary, and Master appears only at four stars when mastery mode is
 * available. The tertiary choice is Record when recording is allowed and None otherwise.
 */
using System;
using UnityEngine;

public class LCREdEe : SongActionSuggester
{
    private ExerciseDataNew songContext;
    private int? starCount;
    private bool canRecord;
    
    public LCREdEe(ExerciseDataNew songContext, bool canRecord) {
        this.canRecord = canRecord;
        this.songContext = songContext;
        // Read only here, so progress made after construction does not change the suggestions.
        this.starCount = SongProgress.GetStarCount(songContext.Song.SongId);
    }
    
    protected override SongActionSuggestion GetPrimarySuggestion() {
        if (!starCount.HasValue) {
            return SongActionSuggestion.Play;
        }
        switch (starCount.Value) {
            case 0:
            case 1:
                return SongActionSuggestion.Practice;
            default:
                return SongActionSuggestion.Play;
        }
    }
    
    protected override SongActionSuggestion GetSecondarySuggestion(SongActionSuggestion primary) {
        switch (primary.Type) {
            case SongActionType.Practice:
                return SongActionSuggestion.Play;
            case SongActionType.Play:
                // Only exactly four stars can lead to Master; three, five or no stars fall through
                // to Practice, as does four when mastery mode is unavailable.
                if (starCount.GetValueOrDefault() == 4 && starCount.HasValue) {
                    if (MasteryMode.IsAvailable(songContext)) {
                        return SongActionSuggestion.Master;
                    }
                }
                break;
        }
        // Reached for Play without mastery and for any primary type other than Practice or Play.
        return SongActionSuggestion.Practice;
    }
    
    protected override SongActionSuggestion GetTertiarySuggestion(SongActionSuggestion primary, SongActionSuggestion secondary) {
        return canRecord ? SongActionSuggestion.Record : SongActionSuggestion.None;
    }
}
