/*
 * Reads build information stored as text resources and derives version and build numbers from the
 * revision string. The strings are cached after the first load.
 */
using System.Linq;
using UnityEngine;

public static class BuildUtils {

    private static VersionNumber s_currentVersion;
    private static string s_lastBuildRevision;
    private static string s_lastBuildName;

    public static VersionNumber CurrentVersion() {
        string revision = CurrentRevision();
        if (revision == null) {
            return null;
        }

        // Example: a revision of "v1.2.3-45" has its first digit at index 1, which yields "1.2.3"
        // before the first dash. A revision with no digits gives null.
        int index = revision.IndexOfAny("0123456789".ToCharArray());

        if (index == -1) {
            return null;
        }

        string revisionNumberString = revision.Substring(index).Split('-').First();
        s_currentVersion = new VersionNumber(revisionNumberString, '.');
        return s_currentVersion;
    }

    public static string GetFileContent(string path, string defaultContent = "") {
        TextAsset binaryAsset = Resources.Load(path) as TextAsset;
        if (binaryAsset != null && !string.IsNullOrEmpty(binaryAsset.text)) {
            return binaryAsset.text;
        }

        return defaultContent;
    }


    public static string CurrentRevision() {
        if (s_lastBuildRevision == null) {
            // A missing or empty resource falls back to "0", and that fallback is cached as well.
            s_lastBuildRevision = GetFileContent("git_revision", "0").TrimEnd();
        }

        return s_lastBuildRevision;
    }

    public static string CurrentBuildName() {
        if (s_lastBuildName == null) {
            s_lastBuildName = GetFileContent("build_name", "0").TrimEnd();
        }

        return s_lastBuildName;
    }
    
    public static string Udid() {
        return SystemInfo.deviceUniqueIdentifier;
    }
    
    public static int BuildNumber() {
        string revision = CurrentRevision();
        string[] split = revision.Split('-');
        Debug.Log("Build number: " + split.Last());
        // The last dash-separated segment must parse as a 16-bit integer: "v1.2.3-45" gives 45,
        // and the "0" fallback gives 0.
        return System.Convert.ToInt16(split.Last());
    }
}
