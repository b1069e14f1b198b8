/*
 * A file-picker page that lists the subdirectories and music files of one directory and rebuilds
 * its rows on each navigation. Rows are clones of ItemGO that report presses through the static
 * events of LinuxFileBrowserItem, which the page listens to from Start until OnDestroy. A
 * directory press moves currentDirectory and relists, while a file press raises OnFileSelected
 * with the full path and closes the page. The accepted file suffixes are chosen in Awake from the
 * current instrument.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LinuxFileBrowserMenuPage : SimpleMenuPage<LinuxFileBrowserMenuPage>
{
	public Text CurrentDirectoryText;

	public GameObject ItemGO;

	public Transform ContentTran;

	private string[] directories;

	private string[] files;

	private bool hasParentDirectory;

	private string currentDirectory = string.Empty;

	public List<string> ValidFileExtensionsLowCase { get; set; }

	public static event OnPressed<string> OnFileSelected;

	protected override void Awake()
	{
		base.Awake();
		if (ProfileManager.CurrentInstrument == Instrument.Piano)
		{
			// Suffixes hold no dot and are matched against the lower-cased path, so "Song.MXL" is
			// listed for piano.
			ValidFileExtensionsLowCase = new List<string>
			{
				"xml",
				"mxl"
			};
		}
		else
		{
			ValidFileExtensionsLowCase = new List<string>
			{
				"gp3",
				"gp4",
				"gp5"
			};
		}
	}

	private void Start()
	{
		// Starts in the user's personal folder, or in the process working directory if that lookup
		// gives nothing.
		if (string.IsNullOrEmpty(currentDirectory))
		{
			currentDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
			if (string.IsNullOrEmpty(currentDirectory))
			{
				currentDirectory = Directory.GetCurrentDirectory();
			}
		}
		UpdateIt();
		// Removed again in OnDestroy, since static events would otherwise keep calling this page
		// after it is gone.
		LinuxFileBrowserItem.OnFileSelected += FileClicked;
		LinuxFileBrowserItem.OnDirectorySelected += DirectoryClicked;
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		LinuxFileBrowserItem.OnFileSelected -= FileClicked;
		LinuxFileBrowserItem.OnDirectorySelected -= DirectoryClicked;
	}

	public void CloseMenuPage()
	{
		Close();
	}

	private void UpdateIt()
	{
		// Old rows are destroyed; Unity removes them only at the end of the frame, after the new
		// rows have been added.
		foreach (Transform item in ContentTran)
		{
			UnityEngine.Object.Destroy(item.gameObject);
		}
		CurrentDirectoryText.text = "Current directory:\n" + currentDirectory;
		directories = Directory.GetDirectories(currentDirectory);
		files = Directory.GetFiles(currentDirectory);
		// The ".." row is offered only when the directory has a parent, so a root directory gets
		// none.
		hasParentDirectory = new DirectoryInfo(currentDirectory).Parent != null;
		if (hasParentDirectory)
		{
			Instantiator("..", true);
		}
		foreach (string directory in directories)
		{
			string fileName = Path.GetFileName(directory);
			// Directory names starting with a dot are not listed.
			if (!fileName.StartsWith("."))
			{
				Instantiator(fileName, true);
			}
		}
		foreach (string file in files)
		{
			if (ValidFileExtensionsLowCase.Any(file.ToLower().EndsWith))
			{
				string fileName = Path.GetFileName(file);
				Instantiator(fileName, false);
			}
		}
	}

	private void DirectoryClicked(string path)
	{
		MenuSounds.Play(MenuSounds.Sound.BUTTON_CLICK, 1f, false);
		string previousDirectory = currentDirectory;
		if (!path.Equals(".."))
		{
			currentDirectory = Path.Combine(currentDirectory, path);
		}
		else
		{
			// ".." moves to the parent; any other name is joined onto the current path.
			currentDirectory = Directory.GetParent(currentDirectory).ToString();
		}
		try
		{
			UpdateIt();
		}
		catch (UnauthorizedAccessException)
		{
			// A folder that can't be read is not entered: the one it was clicked in is listed again.
			currentDirectory = previousDirectory;
			UpdateIt();
		}
	}

	private void FileClicked(string path)
	{
		MenuSounds.Play(MenuSounds.Sound.BUTTON_CLICK, 1f, false);
		// The row passes only its name, so the full path is rebuilt from the directory being
		// shown.
		string fullPath = Path.Combine(currentDirectory, path);
		if (LinuxFileBrowserMenuPage.OnFileSelected != null)
		{
			LinuxFileBrowserMenuPage.OnFileSelected(fullPath);
		}
		Close();
	}

	private void Instantiator(string labelText, bool isDirectory)
	{
		GameObject item = UnityEngine.Object.Instantiate<GameObject>(ItemGO);
		item.transform.SetParent(ContentTran);
		RectTransform itemRect = (RectTransform)item.transform;
		RectTransform templateRect = (RectTransform)ItemGO.transform;
		// Copies the template's placement after parenting and resets the scale, so each clone is
		// laid out like ItemGO instead of keeping values adjusted to preserve its old world
		// position.
		itemRect.anchoredPosition3D = templateRect.anchoredPosition3D;
		itemRect.offsetMax = templateRect.offsetMax;
		itemRect.offsetMin = templateRect.offsetMin;
		itemRect.localScale = Vector3.one;
		item.transform.GetComponent<LinuxFileBrowserItem>().Init(labelText, isDirectory);
		// Activated here so the clone shows even when ItemGO itself is kept inactive.
		item.SetActive(true);
	}

	public delegate void OnPressed<T>(T value);
}
