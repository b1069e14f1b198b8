using System;

/// <summary>
/// The base of the syllabus items that the player rates and progresses in (tasks): each gives its id for
/// the rating API and its rating data, and tells its watchers when its progress changed (PropertyChanged).
/// </summary>
public abstract class Rateable : IRateable, IPropertyChangedNotifier
{
    /// <summary>Raised after the item's progress (completion, stars, lock) changed.</summary>
    public event Action PropertyChanged;

    public abstract string RateableId { get; }

    RatingMeta IRateable.MetaData
    {
        get { return RatingMetaData; }
    }

    /// <summary>The item's rating data (the "meta" entry of its syllabus data).</summary>
    protected abstract RatingMeta RatingMetaData { get; }

    protected void OnChange()
    {
        if (PropertyChanged != null)
        {
            PropertyChanged();
        }
    }
}
