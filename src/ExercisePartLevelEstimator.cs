/*
 * Raises Level during an exercise from timed hits, and pauses play with a hint suggestion when
 * most of a part was missed. The base class routes hits and misses here. Each part change, which
 * Reset also replays, checks the part just left, clears its miss count and loads the new part's
 * event count.
 */
using System;
using OPAcXae;
using LanleTor;
using Drasaren.WelEvaluator;

public class ExercisePartLevelEstimator : LevelEstimator
{
    private const float MaximumPartRate = 0.6f;
    private const float PartIgnoreRatioThreshold = 0.5f;
    private const int MaximumNumberOfIgnoredPartsAtExerciseStart = 3;
    /// <summary>
    /// Misses counted in the current part, cleared on each part change.
    /// </summary>
    private int eventInPartCount;
    /// <summary>
    /// Non-meta event count of the current part. Each hit's level increment divides by it, and the
    /// half-missed check compares against it.
    /// </summary>
    private int partEventCount;

    public ExercisePartLevelEstimator(int exerciseLevel)
    {
        ExerciseLevel = exerciseLevel;
        Global.Subscribe(Global.GlobalEvent.ExercisePartChanged, new Global.GlobalEventHandler(OnExercisePartChanged));
    }

    private int ExerciseLevel { get; set; }

    public override void Dispose()
    {
        Global.Unsubscribe(Global.GlobalEvent.ExercisePartChanged, new Global.GlobalEventHandler(OnExercisePartChanged));
        base.Dispose();
    }

    protected override void Reset(UnityEngine.Object sender, string reason)
    {
        base.Reset(sender, reason);
        Level = 0f;
        Skipped = false;
        OnExercisePartChanged(sender, reason);
    }

    private void OnExercisePartChanged(UnityEngine.Object sender, string reason)
    {
        ExerciseSong exerciseSong = SongPlayer.GetExerciseSong();
        int? currentSection = exerciseSong.GetCurrentSection();
        int sectionsCount = exerciseSong.GetSectionsCount();
        // Both counts still describe the part just left, since they are replaced below. For
        // example, 11 misses in a 20-event part is more than 10 and pauses play.
        if (currentSection.HasValue && !IsExerciseBeginning(currentSection.Value, sectionsCount) && currentSection.Value < sectionsCount && eventInPartCount > partEventCount * 0.5f)
        {
            MainGameplayController.Instance.Pause(false, true);
            OnboardingSongs.EnableHintSuggestion();
        }
        eventInPartCount = 0;
        if (!currentSection.HasValue || MainGameplayController.Instance.SongData == null)
        {
            partEventCount = 0;
            return;
        }
        partEventCount = LanleTor.Instance.GetExerciseSong().Exercise.PartInfoById(currentSection.Value).NonMetaEventCount;
    }

    protected override void OnNoteHit(ExerciseSong song, EventSuccessAndTiming successAndTiming)
    {
        base.OnNoteHit(song, successAndTiming);
        int? currentSection = song.GetCurrentSection();
        if (!currentSection.HasValue)
        {
            return;
        }
        int num;
        if (IsExerciseBeginning(currentSection.Value, song.GetSectionsCount()))
        {
            num = 0;
        }
        else
        {
            // Target level for this section. With ExerciseLevel 5 and 10 sections, section 8 gives
            // 5-10+8+1 = 4 and the last section, 9, gives 5.
            num = ExerciseLevel - song.GetSectionsCount() + currentSection.Value + 1;
        }
        TEDTimingEnum timingByTimingOffset = song.GetTiming(successAndTiming.TimingOffset.Value, successAndTiming.Event.Type);
        float ratingForTimingEnum = GetRatingForTimingEnum(timingByTimingOffset);
        int num2 = (int) level;
        // Hits stop adding once the truncated level reaches the target, so beginning sections,
        // with target 0, add nothing.
        if (num2 >= num)
        {
            return;
        }
        int? num3 = song.GetCurrentSection();
        if (num3.GetValueOrDefault() == 0 && num3.HasValue)
        {
            return;
        }
        int num4 = num - num2;
        // A wider gap between the truncated level and the target gives a larger step. With 20 part
        // events, a Perfect hit and a gap of 1 adds 1/20/0.6 ≈ 0.083.
        Level += 1f / partEventCount * ratingForTimingEnum / 0.6f * num4;
    }

    protected override void OnNoteMissed(ExerciseSong song, EventSuccessAndTiming successAndTiming)
    {
        int? currentSection = song.GetCurrentSection();
        if (currentSection.HasValue && IsExerciseBeginning(currentSection.Value, song.GetSectionsCount()))
        {
            return;
        }
        eventInPartCount++;
    }

    private bool IsExerciseBeginning(int sectionIndex, int exerciseLength)
    {
        if (sectionIndex == 0)
        {
            return true;
        }
        // True for section 0 and for every section before the last min(3, ExerciseLevel). With 10
        // sections and level 5, sections 0 to 6 count as the beginning.
        int num = Math.Min(3, ExerciseLevel);
        return sectionIndex < exerciseLength - num;
    }
}
