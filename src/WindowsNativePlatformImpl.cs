/*
 * Turns a map of filter labels to file extensions into one filter string, passes it with a start
 * folder to a native open-file dialog, and hands the chosen path to the callback.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;


public class WindowsNativePlatformImpl : INativePlatform
{
    [System.Runtime.InteropServices.DllImport("OpenFileDialog", EntryPoint="OpenFileDialogGp")]
    [System.Reflection.ObfuscationAttribute(Exclude = true, ApplyToMembers = true)]
    private static extern string OpenFileDialogGp(string rootDir, string filters);

    public void OpenFileDialog(string rootDir, Dictionary<string, List<string>> filters, Action<string> onFileOpened)
    {
        // Each entry becomes label, NUL, patterns, NUL; for example "Images" with png and jpg
        // gives "Images\0*.png;*.jpg\0".
        StringBuilder filterStr = new StringBuilder();
        foreach(KeyValuePair<string, List<string>> kv in filters)
        {
            filterStr.Append(kv.Key);
            filterStr.Append('\0');

            for (int i = 0; i < kv.Value.Count; i++)
            {
                filterStr.Append("*.");
                filterStr.Append(kv.Value[i]);

                // The separator goes only between patterns, so the last pattern has no trailing
                // semicolon.
                if (i < kv.Value.Count - 1)
                    filterStr.Append(";");
            }
            filterStr.Append('\0');
        }
        
        // The dialog call blocks, and onFileOpened then runs on this same call with the returned
        // path.
        string filePath = OpenFileDialogGp(rootDir, filterStr.ToString());
        onFileOpened(filePath);
    }
}
