/*
 * Opens the native Windows file dialog through the plugin and passes the selected path to a
 * callback. Each filter group becomes a "Name|*.ext;*.ext|" pair, and the pairs are concatenated
 * into one filter string.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Reflection;
using static PrivarenNative;

public class WindowsFileDialog : IFileDialog
{
    public WindowsFileDialog()
    {
    }

    [DllImport("PrivarenDSP")]
    [PlatformExclusive(PrivarenBuildTarget.StandaloneWindows, PrivarenBuildTarget.StandaloneWindows64)]
    [ObfuscationAttribute(Exclude=true)]
    private static extern NativeString.Handle OpenFileDialogGp(byte[] title, byte[] filter);

    public void OpenFileDialog(string title, Dictionary<string, List<string>> extensionsByFilter, Action<string> onFileSelected)
    {
        StringBuilder stringBuilder = new StringBuilder();
        using (Dictionary<string, List<string>>.Enumerator enumerator = extensionsByFilter.GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                KeyValuePair<string, List<string>> filterEntry = enumerator.Current;
                // '|' separates the name and pattern fields, so any '|' in a name is replaced with
                // 'I' to keep the pairs aligned.
                stringBuilder.Append(filterEntry.Key.Replace('|', 'I'));
                stringBuilder.Append('|');
                // For example, {"Guitar Pro": ["gp4","gp5"]} gives "Guitar Pro|*.gp4;*.gp5|". An
                // empty extension list gives "Guitar Pro||".
                for (int i = 0; i < filterEntry.Value.Count; i++)
                {
                    stringBuilder.Append("*.");
                    stringBuilder.Append(filterEntry.Value[i]);
                    if (i < filterEntry.Value.Count - 1)
                    {
                        stringBuilder.Append(";");
                    }
                }
                stringBuilder.Append('|');
            }
        }
        string filterString = stringBuilder.ToString();
        // The call blocks until the native dialog returns, and the callback runs synchronously
        // with the decoded result.
        onFileSelected(NativeString.Decode(WindowsFileDialog.OpenFileDialogGp(NativeString.Encode(title), NativeString.Encode(filterString))));
    }
}
