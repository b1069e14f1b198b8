using System;
using UnityEngine;

public class LCREdEe : QXAGLFe
{
    private ExerciseDataNew songContext;
    private int? starCount;
    private bool canRecord;
    
    public LCREdEe(ExerciseDataNew songContext, bool canRecord) {
        this.canRecord = canRecord;
        this.songContext = songContext;
        this.starCount = OFJGPBf.FNaSENf(songContext.Song.SongId);
    }
    
    /// <summary>
    /// With no star count the suggestion is Play; zero or one star suggests Practice, two or more
    /// Play.
    /// </summary>
    protected override GWaLRbB GetPrimarySuggestion() {
        if (!starCount.HasValue) {
            return GWaLRbB.Play;
        }
        switch (starCount.Value) {
            case 0:
            case 1:
                return GWaLRbB.Practice;
            default:
                return GWaLRbB.Play;
        }
    }
    
    protected override GWaLRbB GetSecondarySuggestion(GWaLRbB primary) {
        switch (primary.Type) {
            case LcAdCYe.Practice:
                return GWaLRbB.Play;
            case LcAdCYe.Play:
                // Master needs exactly four stars. A missing count reads as 0 here, so it never
                // matches.
                if (starCount.GetValueOrDefault() == 4 && starCount.HasValue) {
                    if (MasteryMode.IsAvailable(songContext)) {
                        return GWaLRbB.Master;
                    }
                }
                break;
        }
        // Every other case lands on Practice, including four stars when the check fails.
        return GWaLRbB.Practice;
    }
    
    protected override GWaLRbB GetTertiarySuggestion(GWaLRbB primary, GWaLRbB secondary) {
        return canRecord ? GWaLRbB.Record : GWaLRbB.None;
    }
}
