/*
 * Builds a daily lesson plan of three weighted stages (warm up 1, learn 4, explore 3) and shares
 * its expected length among them. A length-based constructor sets the target duration.
 * ApplyPreferences then marks stages playable, and AllocateStageTime splits the time by weight
 * across the playable stages. ToFlexRateable exports the playable stages' data signatures.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evaluation;
using ExpressMaker;
using P31.Rateable;
using UnityEngine;

public class DailyLessonBlueprint : IRateable
{
    public static readonly List<TimeSpanExtent> ExtentCatalogue = new List<TimeSpanExtent>
    {
        new TimeSpanExtent(10, "Quick", false),
        new TimeSpanExtent(20, "Casual", true),
        new TimeSpanExtent(30, "Intense", true)
    };

    public List<LessonStageMapItem> StageMap { get; private set; }
    public TimeSpan? ExpectedLength { get; private set; }

    /// <summary>
    /// Counts only playable stages, so the total changes whenever ApplyPreferences runs.
    /// </summary>
    public int LessonWeight => PlayableStageMap.Sum(stage => stage.Weight);

    public List<LessonStageMapItem> PlayableStageMap => StageMap.Where(stage => stage.IsPlayable).ToList();

    /// <summary>
    /// Returns the type's default value when the key has no stage, since the TryGetValue result is
    /// ignored.
    /// </summary>
    public LessonStageMapItem this[StageKey key]
    {
        get
        {
            StageMapByKey.TryGetValue(key, out var stage);
            return stage;
        }
    }

    string IRateable.RateableId => null;

    public Meta MetaData => MetaRequest.GetMetadata(MetaListAsset.DailyLesson).Meta;

    public DailyLessonBlueprint(TimeSpanExtent extent) : this()
    {
        ExpectedLength = TimeSpan.FromMinutes(extent.Value);
    }

    public DailyLessonBlueprint(TimeSpan length) : this()
    {
        ExpectedLength = length;
    }

    private readonly Dictionary<StageKey, LessonStageMapItem> StageMapByKey = new Dictionary<StageKey, LessonStageMapItem>();
    public DailyLessonBlueprint()
    {
        StageMap = new List<LessonStageMapItem>
        {
            new LessonStageMapItem(StageKey.WarmUp, 1, "Warm up", WarmUpMenu.Pastel.Purple),
            new LessonStageMapItem(StageKey.Learn, 4, "Learn", WarmUpMenu.Pastel.Blue),
            new LessonStageMapItem(StageKey.Explore, 3, "Explore", WarmUpMenu.Green),
        };

        // Each stage learns its position in StageMap and is indexed by key for the indexer; Add
        // throws if two stages share a key.
        for (var i = 0; i < StageMap.Count; i++)
        {
            StageMap[i].MapIndex = i;
            StageMapByKey.Add(StageMap[i].Key, StageMap[i]);
        }
    }

    /// <summary>
    /// With strict set, the filter alone decides playability. Otherwise a stage stays playable only
    /// if it already was and the filter accepts it, so stages can be switched off but never back
    /// on.
    /// </summary>
    public void ApplyPreferences(Func<StageKey, bool> futureFilter, bool strict = true)
    {
        foreach (var stage in StageMap)
        {
            stage.IsPlayable = (strict || stage.IsPlayable) && futureFilter.Invoke(stage.Key);
        }
    }

    /// <summary>
    /// Example: 20 minutes with all stages playable gives weight 8, so warm up gets 2.5, learn 10
    /// and explore 7.5 minutes. Stages that are not playable keep their previous Length.
    /// </summary>
    public void AllocateStageTime()
    {
        if (ExpectedLength == null)
        {
            Debug.LogError("[DailyLessonBlueprint] Cannot schedule the lesson without an expected length.");
            return;
        }

        var weightSum = (double)LessonWeight;
        foreach (var stage in PlayableStageMap)
        {
            stage.Length = TimeSpan.FromMinutes(ExpectedLength.Value.TotalMinutes / weightSum * stage.Weight);
        }
    }

    public List<Dictionary<string, object>> ToFlexRateable()
    {
        return PlayableStageMap.Select(stage => stage.DataSignature).ToList();
    }
}
