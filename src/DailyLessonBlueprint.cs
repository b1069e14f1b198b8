using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Serializable class describing what to load and what to play in the daily lesson.
/// </summary>
public class DailyLessonBlueprint : IRateable
{
    /// <summary>
    /// Catalogue of possible options to deliver in the daily lesson.
    /// </summary>
    public static readonly List<DailyLessonExtent> ExtentCatalogue = new List<DailyLessonExtent>()
    {
        new DailyLessonExtent(10, "Quick", false),
        new DailyLessonExtent(20, "Casual", true),
        new DailyLessonExtent(30, "Intense", true)
    };

    /// <summary>
    /// Expected length for the play routine.
    /// </summary>
    public TimeSpan? ExpectedLength { get; private set; }

    /// <summary>
    /// Sum of the weights of the playable stages.
    /// </summary>
    public int LessonWeight => PlayableStageMap.Sum(stage => stage.Weight);
    /// <summary>
    /// No rateable id.
    /// </summary>
    string IRateable.RateableId { get; } = null;
    /// <summary>
    /// Gets the meta data of this object.
    /// </summary>
    public RatingMeta MetaData => RatingRepository.GetRatingForSingleRatingType(RateableType.DailyLesson).Meta;

    /// <summary>
    /// Stages of the lesson.
    /// </summary>
    public List<DailyLessonData> StageMap { get; private set; }
    /// <summary>
    /// Holds a reference to each of the default stages.
    /// </summary>
    /// <seealso cref="PlayableStageMap"/>
    private readonly Dictionary<DailyLessonKey, DailyLessonData> AccessorForPreDefinedStages = new Dictionary<DailyLessonKey, DailyLessonData>();
    /// <summary>
    /// List of stages actively playable.
    /// </summary>
    public List<DailyLessonData> PlayableStageMap => StageMap.Where(stage => stage.IsPlayable).ToList();

    /// <summary>
    /// Creates an empty daily lesson.
    /// </summary>
    public DailyLessonBlueprint()
    {
        // Weights 1, 4 and 3 sum to 8, so with every stage playable Learn gets half of the lesson.
        StageMap = new List<DailyLessonData>()
        {
            new DailyLessonData(DailyLessonKey.WarmUp, 1, "Warm up", Colors.Badges.Purple),
            new DailyLessonData(DailyLessonKey.Learn, 4, "Learn", Colors.Badges.Blue),
            new DailyLessonData(DailyLessonKey.Explore, 3, "Explore", Colors.Green)
        };

        // MapIndex is the stage's position in StageMap. Keys must be distinct, since
        // Dictionary.Add throws on a duplicate.
        for (int i = 0; i < StageMap.Count; i++)
        {
            StageMap[i].MapIndex = i;
            AccessorForPreDefinedStages.Add(StageMap[i].Key, StageMap[i]);
        }
    }
    /// <summary>
    /// Creates a new blueprint for a given length.
    /// </summary>
    /// <param name="length">Expected length of the lesson.</param>
    public DailyLessonBlueprint(TimeSpan length)
        : this()
    {
        ExpectedLength = length;
    }
    /// <summary>
    /// Creates a new blueprint for a given input.
    /// </summary>
    /// <param name="data">Data describing what to play in the lesson.</param>
    public DailyLessonBlueprint(DailyLessonExtent data) 
        : this()
    {
        // The label value is taken as whole minutes, so the "Quick" entry yields 10 minutes.
        ExpectedLength = TimeSpan.FromMinutes((int)data.Value);
    }
    /// <summary>
    /// A signature that must be passed by front-end to extract a suitable set of contents from back-end.
    /// </summary>
    public List<Dictionary<string,object>> DataSignature() => PlayableStageMap.Select(stage => stage.DataSignature).ToList();
    /// <summary>
    /// Access to a pre-defined section from the blueprint.
    /// </summary>
    public DailyLessonData this[DailyLessonKey locale]
    {
        get
        {
            DailyLessonData value;
            // Yields null for a locale that is not one of the predefined stages.
            AccessorForPreDefinedStages.TryGetValue(locale, out value);
            return value;
        }
    }

    /// <summary>
    /// Allows or denies playability for each particular stage in the lesson.
    /// </summary>
    /// <param name="source">Contents known to be ready for the allowance.</param>
    /// <param name="clear">True to restart all playability settings.</param>
    /// <seealso cref="PlayableStageMap"/>
    public void InitializePlayList(DailyLessonTaskRepository source, bool clear = true)
    {
        if(!source.IsLoaded)
        {
            Debug.LogError("[DailyLessonBlueprint] Cannot initialize from content with non-ready task repository.");
            return;
        }

        foreach (var kvp in StageMap)
        {
            // With clear, every stage is judged only by whether source has content for it. Without
            // it, a stage already turned off stays off.
            kvp.IsPlayable = (clear || kvp.IsPlayable) && source.DoesHaveTaskForToday(kvp.Key);
        }
    }
    /// <summary>
    /// Schedules the expected sub-routines in the lesson.
    /// </summary>
    /// <seealso cref="PlayableStageMap"/>
    public void ScheduleSpans()
    {
        if (!ExpectedLength.HasValue)
        {
            Debug.LogError("[DailyLessonBlueprint] Cannot schedule the lesson without an expected length.");
            return;
        }

        // Only playable stages share the length. For 30 minutes with all stages playable this
        // gives 3.75, 15 and 11.25 minutes. Without Warm up the weight is 7, giving about 17.14
        // and 12.86. Stages that are not playable keep their previous Length.
        var totalWeight = (double)LessonWeight;
        foreach (var kvp in PlayableStageMap)
        {
            kvp.Length = TimeSpan.FromMinutes(ExpectedLength.Value.TotalMinutes / totalWeight * kvp.Weight);
        }
    }
}
