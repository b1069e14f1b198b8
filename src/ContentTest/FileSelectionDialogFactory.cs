namespace ContentTest
{
	/// <summary>
	/// Gives the platform's file dialog (FileDialogFactory), or null where there is none.
	/// </summary>
	public class FileSelectionDialogFactory
	{
		public IFileDialog Create()
		{
			return FileDialogFactory.Create();
		}
	}
}
