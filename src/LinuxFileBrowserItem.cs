/*
 * A pressable row in the file browser list that shows a name and, when pressed, raises one of two
 * static events with that name, depending on whether Init marked it as a directory or a file.
 */
using UnityEngine;
using UnityEngine.UI;

public class LinuxFileBrowserItem : MonoBehaviour
{
	public Text Label;

	private bool directory;

	/// <summary>
	/// Static, so one subscriber hears presses from every row; only the label text is passed on,
	/// not a full path.
	/// </summary>
	public static event OnPressed<string> OnDirectorySelected;

	public static event OnPressed<string> OnFileSelected;

	public void Init(string labelText, bool isDirectory)
	{
		Label.text = labelText;
		directory = isDirectory;
	}

	public void Pressed()
	{
		if (directory)
		{
			if (LinuxFileBrowserItem.OnDirectorySelected != null)
			{
				LinuxFileBrowserItem.OnDirectorySelected(Label.text);
			}
		}
		else if (LinuxFileBrowserItem.OnFileSelected != null)
		{
			LinuxFileBrowserItem.OnFileSelected(Label.text);
		}
	}

	public delegate void OnPressed<T>(T value);
}
