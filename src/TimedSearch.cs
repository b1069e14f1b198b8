using System;
using System.Collections.Generic;

/// <summary>
/// Binary search of a list of timed items sorted by start time: the item starting exactly at a time,
/// or (by the strategy) the first one after it or the last one before it.
/// </summary>
public static class TimedSearch
{
    public static int? FindIndexByStartWithStrategy<T>(IList<T> items, TimeSpan time, ListExtensions.Strategy strategy)
        where T : ITimed
    {
        int low = 0, high = items.Count - 1;
        int found = -1;
        while (low <= high)
        {
            int middle = low + (high - low) / 2;
            TimeSpan start = items[middle].Time.Start;
            if (start == time)
            {
                found = middle;
                break;
            }
            if (start < time)
                low = middle + 1;
            else
                high = middle - 1;
        }
        return items.IndexFromSearchResultAndStrategy(found >= 0 ? found : ~low, strategy);
    }

    public static T FindByStartWithStrategy<T>(IList<T> items, TimeSpan time, ListExtensions.Strategy strategy)
        where T : class, ITimed
    {
        int? index = FindIndexByStartWithStrategy(items, time, strategy);
        return index.HasValue ? items[index.Value] : null;
    }
}
