/*
 * Opens a native macOS file dialog through the FileDialog plugin and passes the returned path to
 * the callback within the same call.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

public class MacNativePlatformImpl : INativePlatform
{
    [DllImport("FileDialog")]
    [System.Reflection.Obfuscation(Exclude = true, ApplyToMembers = true)]
    private static extern string OpenFileDialogForGp(byte[] rootDir, byte[] filters);

    public void OpenFileDialog(string rootDir, Dictionary<string, List<string>> filters, Action<string> onFileOpened)
    {

        List<string> extensions = new List<string>();

        // Accumulate list of all allowed extensions
        foreach (KeyValuePair<string, List<string>> filter in filters)
        {
            extensions.AddRange(filter.Value);
        }

        // Group names are dropped: {"Songs": ["gp", "gpx"], "Text": ["txt"]} becomes "gp;gpx;txt".
        string filterStr = string.Join(";", extensions.ToArray());

        byte[] filterBytes = NativeString.Encode(filterStr);
        byte[] rootDirBytes = NativeString.Encode(rootDir);

        string filePath = OpenFileDialogForGp(rootDirBytes, filterBytes);
        onFileOpened(filePath);
    }

}
