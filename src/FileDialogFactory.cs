public static class FileDialogFactory
{
    /// <summary>
    /// Picks the native file dialog for the standalone macOS or Windows platform and returns null
    /// on any other platform.
    /// </summary>
    public static IFileDialog Create()
	{
		IFileDialog fileDialog = null;
		if (PlatformDefines.StandaloneOSX)
		{
			fileDialog = new MacFileDialog();
		}
		else if (PlatformDefines.StandaloneWin)
		{
			fileDialog = new WindowsFileDialog();
		}
		return fileDialog;
	}
}
