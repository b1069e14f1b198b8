/*
 * Shows a license text asset one page at a time. Start opens a single StringReader over the text
 * and fills the first page. Each press of the next-page button reads on from the same reader, so
 * pages come strictly in order and earlier ones cannot be shown again. Once a read reaches the end
 * of the text, the button is hidden. OnDestroy disposes the reader and logs any exception instead
 * of letting it propagate.
 */
using System;
using System.IO;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using System.Reflection;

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
            // The reader is created in Start, so it is disposed here.
            licenseReader.Dispose();
        }
        catch (Exception e)
        {
            Debug.LogWarning("LicenseReader failed with exception " + e);
        }
        base.OnDestroy();
    }

    [Obfuscation(Exclude = true)]
    public void NextPageButtonPressed()
    {
        bool endReached = ReadPage();

        if (endReached)
        {
            nextPageButton.SetActive(false);
        }
    }
    
    private bool ReadPage()
    {
        licenseText.text = string.Empty;
        
        StringBuilder textBlock = new StringBuilder();
        
        // We read lines until we reach the soft limit on the line count, but stop
        // earlier if the page reaches its character limit.

        int lineLimit = 100;
        int charCount = 0;
        // That is 10000 characters. Both limits are checked only between whole lines, so the last
        // line can push a page past 10000 characters. Line breaks added by AppendLine are not
        // counted.
        int charLimit = 100 * lineLimit;

        bool fileEnd = false;
        
        while (lineLimit > 0 && charCount < charLimit)
        {
            string line = licenseReader.ReadLine();
            
            if (line != null)
            {
                textBlock.AppendLine(line);
                charCount += line.Length;
                --lineLimit;
            }
            else
            {
                // The end of the text is detected only when ReadLine returns null during this
                // call.
                fileEnd = true;
                break;
            }
        }
        
        licenseText.text = textBlock.ToString();
        // A value of 1 scrolls to the top, so each new page starts at its beginning.
        textScroll.verticalNormalizedPosition = 1f;
        
        return fileEnd;
    }
}
