using System;
using System.Collections.Generic;

/// <summary>
/// A desktop open-file dialog: titled, offering the extensions of each named filter, handing the
/// chosen path to onFileSelected.
/// </summary>
public interface IFileDialog
{
    void OpenFileDialog(string title, Dictionary<string, List<string>> extensionsByFilter, Action<string> onFileSelected);
}
