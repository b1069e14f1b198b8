/*
 * Opens the native macOS file dialog through the plugin and passes the selected path to a
 * callback. Every extension from all filter groups is merged into a single ';'-joined list, so the
 * group names are not used.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Reflection;
using static PrivarenNative;

public class MacFileDialog : IFileDialog
{
    public MacFileDialog()
    {
    }

    [DllImport("PrivarenDSP")]
    [PlatformExclusive(PrivarenBuildTarget.StandaloneOSXIntel, PrivarenBuildTarget.StandaloneOSXIntel64, PrivarenBuildTarget.StandaloneOSXUniversal)]
    [ObfuscationAttribute(Exclude=true)]
    private static extern NativeString.Handle OpenFileDialogForGp(byte[] title, byte[] filter);

    public void OpenFileDialog(string title, Dictionary<string, List<string>> extensionsByFilter, Action<string> onFileSelected)
    {
        List<string> extensions = new List<string>();
        foreach (KeyValuePair<string, List<string>> current in extensionsByFilter)
        {
            // For example, {"GP": ["gp4","gp5"], "Old": ["gp3"]} gives "gp4;gp5;gp3", in the
            // dictionary's enumeration order.
            extensions.AddRange(current.Value);
        }
        string text = string.Join(";", extensions.ToArray());
        // The call blocks until the native dialog returns, and the callback runs synchronously
        // with the decoded result.
        onFileSelected(NativeString.Decode(MacFileDialog.OpenFileDialogForGp(NativeString.Encode(title), NativeString.Encode(text))));
    }
}
