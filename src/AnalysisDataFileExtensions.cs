/*
 * Picks, from a list of analysis data files, the entry whose extractor version parses as the
 * largest number.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

public static class AnalysisDataFileExtensions
{
    public static AnalysisResource.DataFile Newest(this List<AnalysisResource.DataFile> files)
    {
        return files.Aggregate(NewerVersion);
    }

    static AnalysisResource.DataFile NewerVersion(AnalysisResource.DataFile first, AnalysisResource.DataFile second)
    {
        // Versions compare as decimals, so "1.10" (1.1) loses to "1.2"; on a tie the second
        // argument wins.
        return double.Parse(first.ExtractorVersion, CultureInfo.InvariantCulture) > double.Parse(second.ExtractorVersion, CultureInfo.InvariantCulture) ? first : second;
    }
}
