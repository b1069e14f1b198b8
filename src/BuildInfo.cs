/*
 * Reads build identifiers from text assets in Resources and caches each one in a static field
 * after the first read. A missing or empty asset yields "0".
 */
using System;
using System.Linq;

using UnityEngine;

public static class BuildInfo
{
    static Version buildNumber;
    static string jenkins_name;
    static string buildName;

    public static Version GetBuildVersion ()
    {
        var jenkinsName = GetBuildNumberString ();
        if (jenkinsName == null) return null;

        // The version starts at the first digit and ends before the next '-': for "build-1.2-7",
        // pos is 6, the substring is "1.2-7", and the Version is 1.2.
        int pos = jenkinsName.IndexOfAny ("0123456789".ToCharArray());
        if (pos == -1) return null;

        var revision = jenkinsName.Substring (pos).Split ('-')[0];

		buildNumber = new Version (revision);
		return buildNumber;
    }

    public static string GetAsset (string assetPath, string fallback = "")
    {
        TextAsset buildInfoAsset = Resources.Load (assetPath) as TextAsset;
        if (buildInfoAsset != null && !string.IsNullOrEmpty(buildInfoAsset.text))
            return buildInfoAsset.text;
        return fallback;
    }

    /// <summary>
    /// Git Revision number 
    /// </summary>
    public static string GetBuildNumberString ()
    {
        // Null is the "not yet read" marker, so the asset loads only once per run.
        if (jenkins_name == null)
            jenkins_name = GetAsset("git_revision", "0").TrimEnd();
        return jenkins_name;
    }

    /// <summary>
    /// Name of the current build
    /// </summary>
    public static string GetBuildName ()
    {
        if (buildName == null)
            buildName = GetAsset("build_name", "0").TrimEnd();
        return buildName;
    }

    public static string GetBuildString ()
    {
        return GetBuildNumberString ();
    }

    // Convert Jenkins name into a number that can be used for comparisons. 
    public static int GetBuildNumber ()
    {
        var revString = GetBuildNumberString ();

        // Takes the last '-' segment: "build-1.2-7" gives 7. A non-numeric last segment makes
        // Convert.ToInt32 throw FormatException.
        var revSplit = revString.Split ('-');
        UnityEngine.Debug.Log("Build number: " + revSplit.Last());
        return Convert.ToInt32(revSplit.Last());
    }
}
