using System.Collections.Generic;
using System.Linq;

public static class ConverterVersionExtensions{
	/// <summary>
	/// Throws on an empty list and on versions double.Parse can't read. On ties the later element
	/// wins. "1.10" parses as 1.1, so it ranks below "1.9".
	/// </summary>
	public static AnalysisResource.DataFile FindLatestConverterVersion(this List <AnalysisResource.DataFile> results)
	{
		// Aggregates the list so that we always grab the last element with highest extractor version.
		return results.Aggregate (PickNewerVersion);
	}

	private static AnalysisResource.DataFile PickNewerVersion(AnalysisResource.DataFile first, AnalysisResource.DataFile second)
	{
		double firstVersion = double.Parse (first.ExtractorVersion);
		double secondVersion = double.Parse (second.ExtractorVersion);
		return firstVersion > secondVersion? first : second;
	}
}
