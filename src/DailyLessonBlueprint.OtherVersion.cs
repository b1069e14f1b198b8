using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Models a composite Daily Lesson which is balanced in terms of length and difficulty,
/// since the lesson "stage map" is derived from multiple sequenced, partial base lessons.
/// </summary>
public class DailyLessonBlueprint : ITransactable
{
#region // Extent Map

    /// <summary>
    /// Canonical source for the extent map.
    /// </summary>
    public static readonly List<Extent> ExtentCatalogue = new List<Extent>()
    {
        new Extent(10, "Quick", false),
        new Extent(20, "Casual", true),
        new Extent(30, "Intense", true)
    };
#endregion
#region // Fields

    /// <summary>
    /// Lookup of the stage mappings by their key.
    /// </summary>
    private readonly Dictionary<DailyLessonPartName, StageMapInfo> taskTypeMap = new Dictionary<DailyLessonPartName, StageMapInfo>();
#endregion
#region Properties

    /// <summary>
    /// Always null for daily lessons.
    /// </summary>
    string ITransactable.RateableId { get { return null; } }
    /// <summary>
    /// Order and occurrence of task categories. This list can be mutated, which causes
    /// weight and progress percentage to become updated dynamically.
    /// </summary>
    public List<StageMapInfo> StageMap { get; private set; }

    /// <summary>
    /// How long the blueprint's lesson should take to play.
    /// </summary>
    public TimeSpan? ExpectedLength { get; private set; }

    /// <summary>
    /// The total combined weight of all stages in the lesson's stage map.
    /// </summary>
    public int LessonWeight { get { return PlayableStageMap.Sum(info => info.Weight); } }

    /// <summary>
    /// A subset of the <see cref="StageMap"/> containing only the <see cref="StageMapInfo"/>
    /// with <see cref="StageMapInfo.IsPlayable"/> set to true.
    /// </summary>
    public List<StageMapInfo> PlayableStageMap { get { return StageMap.Where(info => info.IsPlayable).ToList(); } }

    /// <summary>
    /// A quick accessor to quickly reference a stage mapping by its key.
    /// </summary>
    /// <param name="id">The key of the stage mapping to access.</param>
    public StageMapInfo this[DailyLessonPartName id]
    {
        get
        {
            StageMapInfo info = null;
            // Returns null for a key not in the map.
            taskTypeMap.TryGetValue(id, out info);
            return info;
        }
    }

    /// <summary>
    /// Metadata for this content creation transactable.
    /// </summary>
    public ContentCreationData MetaData
    {
        get
        {
            return ContentCreationManager.GetContentCreationData(ContentCreationRequestType.DailyLesson).Meta;
        }
    }
#endregion
#region // Implementation

    /// <summary>
    /// An overloaded constructor for Daily Lessons which use the old scroll time mechanism.
    /// Maps time directly to minutes.
    /// </summary>
    /// <param name="extent">The extent of the lesson.</param>
    public DailyLessonBlueprint(Extent extent)
        : this()
    {
        this.ExpectedLength = TimeSpan.FromMinutes(extent.Value);
    }

    public DailyLessonBlueprint(TimeSpan length)
        : this()
    {
        this.ExpectedLength = length;
    }

    public DailyLessonBlueprint()
    {
        // Initialize stage maps
        this.StageMap = new List<StageMapInfo>()
        {
            new StageMapInfo(DailyLessonPartName.WarmUp, 1, "Warm up", Colors.Badges.Purple),
            new StageMapInfo(DailyLessonPartName.Revision, 2, "Revision", Colors.Orange),
            new StageMapInfo(DailyLessonPartName.NewContent, 4, "New content", Colors.Badges.Blue),
            new StageMapInfo(DailyLessonPartName.Bonus, 3, "Bonus", Colors.Green)
        };


        // MapIndex mirrors the position in StageMap. Dictionary.Add throws if two stages share a
        // key.
        for (int i = 0; i < this.StageMap.Count; i++)
        {
            var info = this.StageMap[i];
            info.MapIndex = i;
            taskTypeMap.Add(info.Key, info);
        }
    }

    /// <summary>
    /// Initializes the blueprint based on the available daily lesson tasks.
    /// </summary>
    /// <param name="contents">The repository for daily lesson tasks.</param>
    /// <param name="ignoreUnavailable">True to overwrite availability, false to incrementally work out availability.</param>
    public void Initialize(TaskRepository contents, bool ignoreUnavailable = true)
    {
        if (contents.IsReady == false)
        {
            Debug.LogError("[DailyLessonBlueprint] Cannot initialize from content with non-ready task repository.");
            return;
        }
        // If content was unavailable, we stop playing this stage
        foreach (var mappedStage in this.StageMap)
        {
            // With ignoreUnavailable true, playability is recomputed from the repository alone.
            // With false, a stage dropped earlier stays dropped even if tasks return.
            mappedStage.IsPlayable = (ignoreUnavailable || mappedStage.IsPlayable) && contents.TasksAvailable(mappedStage.Key);
        }
    }

    /// <summary>
    /// Schedules the stages in the blueprinted stage map for daily lesson mode
    /// by giving them weights. The time stage maps are relative, for example a
    /// stage with a weight of 3 in a playable stage map with a LessonWeight
    /// of 9 will have the duration LessonTime * (3 / 9).
    /// </summary>
    public void Schedule()
    {
        if (this.ExpectedLength == null)
        {
            Debug.LogError("[DailyLessonBlueprint] Cannot schedule the lesson without an expected length.");
            return;
        }

        // Held as double so the division is not integer division. If nothing is playable the loop
        // below does not run, so no division by zero happens.
        double total = LessonWeight;

        foreach (var stage in PlayableStageMap)
        {
            // For 20 minutes with all stages playable: WarmUp 20 / 10 * 1 = 2, Revision 4,
            // NewContent 8, Bonus 6, summing to 20. Non-playable stages keep whatever Length they
            // had.
            stage.Length = TimeSpan.FromMinutes(this.ExpectedLength.Value.TotalMinutes / total * stage.Weight);
        }
    }

    /// <summary>
    /// Returns the data signatures of the playable stages for analytics.
    /// </summary>
    public List<Dictionary<string, object>> SerializeStages()
    {
        return PlayableStageMap.Select(i => i.DataSignature).ToList();
    }
#endregion
}
