/*
 * Shows a bundled license text one page at a time in a scrolling text field. Start opens a reader
 * over the whole text and shows the first page. Each next-page press replaces the text with the
 * following chunk and hides the button once the reader runs out.
 */
using System.IO;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class LicenseMenuPage : SimpleMenuPage<LicenseMenuPage>
{
	[SerializeField]
	private Text licenseText;

	[SerializeField]
	private TextAsset licenseFile;

	[SerializeField]
	private ScrollRect textScroll;

	[SerializeField]
	private GameObject nextPageButton;

	private StringReader licenseReader;

	private void Start()
	{
		licenseReader = new StringReader(licenseFile.text);
		ReadPage();
	}

	protected override void OnDestroy()
	{
		try
		{
			licenseReader.Dispose();
		}
		catch (System.Exception e)
		{
			Debug.LogWarning("LicenseReader failed with exception " + e);
		}

		base.OnDestroy();
	}

	[System.Reflection.Obfuscation(Exclude = true)]
	public void NextPageButtonPressed()
	{
		var lastPage = ReadPage();
		if (lastPage)
		{
			nextPageButton.SetActive(false);
		}
	}

	private bool ReadPage()
	{
		licenseText.text = string.Empty;

		var builder = new StringBuilder();

		var lines = 100;
		var characterCount = 0;
		// A page ends after 100 lines or once 10,000 characters have been counted, excluding line
		// breaks, whichever comes first. Because the limit is checked before each read, one long
		// line can push a page past it.
		var maxCharacterCount = 100 * lines;
		var endReached = false;

		while (lines > 0 && characterCount < maxCharacterCount)
		{
			var line = licenseReader.ReadLine();
			if (line != null)
			{
				builder.AppendLine(line);
				characterCount += line.Length;
				lines -= 1;
			}
			else
			{
				// This is set only when ReadLine returns null. If the text ends exactly on a page
				// boundary, the button stays visible until one more press shows an empty page.
				endReached = true;
				break;
			}
		}

		licenseText.text = builder.ToString();
		// Scrolls each new page back to its top.
		textScroll.verticalNormalizedPosition = 1f;

		return endReached;
	}
}
