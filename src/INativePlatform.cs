using System;
using System.Collections.Generic;

/// <summary>
/// What the desktop platform offers natively: a file dialog that opens at rootDir, offers the
/// extensions of each named filter, and hands the chosen path to onFileOpened.
/// </summary>
public interface INativePlatform
{
    void OpenFileDialog(string rootDir, Dictionary<string, List<string>> filters, Action<string> onFileOpened);
}
