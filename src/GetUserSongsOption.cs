/*
 * Supplies the song category ids sent in user-song requests, adding the user category only when
 * the user-generated-content flag is on, plus helpers that strip that category from an options map
 * or write the ids into request parameters as one comma-separated value.
 */
using System.Collections.Generic;
using System.Linq;

public static class GetUserSongsOption
{
    public const string KeyCount = "count";
    public const string KeySkip = "skip";
    public const string KeyTypes = "types";

    public static List<int> GetCategoryTypes()
    {
        var af = new List<int>(5) {
            (int) SongCategory.Popular, 
            (int) SongCategory.Featured, 
            (int) SongCategory.Collection, 
            (int) SongCategory.New
        };

        if (FeatureFlags.Instance.UserGeneratedContent)
        {
            af.Add((int) SongCategory.User);
        }

        return af;
    }

    public static List<int> GetCategoryTypesWithoutCollections()
    {
        var af = new List<int>(4) {
            (int) SongCategory.Popular, 
            (int) SongCategory.Featured, 
            (int) SongCategory.New
        };

        if (FeatureFlags.Instance.UserGeneratedContent)
        {
            af.Add((int) SongCategory.User);
        }

        return af;
    }

    public static void RemoveUserSongType(this Dictionary<string, object> options)
    {
        object a;
        if (options.TryGetValue(KeyTypes, out a))
        {
            // The stored value is cast, so anything but a List<int> throws; the list is changed in
            // place.
            List<int> types = (List<int>) a;
            types.RemoveAll(t => t == (int) SongCategory.User);
        }
    }

    public static void AddCategoryTypes(this RequestParameters parameters)
    {
        List<int> categoryTypes = GetCategoryTypes();
        // Count is the last index: the loop writes each id but the last followed by a comma, then
        // the last alone, so there is no trailing comma.
        var Count = categoryTypes.Count - 1;
        var sb = new System.Text.StringBuilder();

        for (var i = 0; i < Count; ++i)
        {
            int t = categoryTypes[i];
            sb.Append(t);
            sb.Append(',');
        }

        sb.Append(categoryTypes[Count]);

        parameters.SetParameter(KeyTypes, sb.ToString());
    }
}
