/*
 * Turns a binary search result (an index, or the bitwise complement of the insertion point when no
 * match is found) into a usable list index, or null, according to the chosen strategy.
 */
using System;
using System.Collections.Generic;

public static class ListExtensions
{
    public enum Strategy
    {
        ExactOrPrevious,
        Exact,
        ExactOrNext,
        // the names the time searches (TimedSearch) use
        SearchAfter = ExactOrNext,
        SearchBefore = ExactOrPrevious,
        Floor = ExactOrNext,
        Lower = ExactOrPrevious,
    }

    public static int? IndexFromSearchResultAndStrategy<T>(this IList<T> list,
        int searchResult, Strategy strategy)
    {
        if (searchResult < 0)
        {
            switch (strategy)
            {
                case Strategy.Exact:
                {
                    return null;
                }
                case Strategy.ExactOrNext:
                {
                    // For example, ~3 (that is, -4) becomes 3, the element just after the missing
                    // value.
                    searchResult = ~searchResult;
                    break;
                }
                case Strategy.ExactOrPrevious:
                {
                    // An insertion point of 3 gives 2, the element before it; an insertion point
                    // of 0 gives -1.
                    searchResult = ~searchResult - 1;
                    break;
                }
                default:
                {
                    throw new ArgumentException(
                        "Unkown strategy passed to IndexFromSearchResultAndStrategy");
                }
            }
        }

        // Non-negative results are only range-checked here, so an out-of-range index gives null.
        return searchResult >= 0 && searchResult < list.Count
            ? (int?)searchResult : null;
    }
}
