/*
 * Saves the editor's task data as JSON to a desktop file named from the input field, then closes
 * the page and fires the end callback; discard and back close without saving.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;

public class VideoEditorSaveMenuPage : AnimatedMenuPage<VideoEditorSaveMenuPage>
{
    [SerializeField] private InputField filenameInput;

    private VideoEditorDataHandler editorDataHandler;
    private Action                 onEndCallback;

    public static void Show(VideoEditorDataHandler localEditorDataHandler, Action onEnd)
    {
        // Create instance if it doesn't exist
        CreateInstance();
        Instance.ShowInstance(localEditorDataHandler, onEnd);
    }

    void ShowInstance(VideoEditorDataHandler localEditorDataHandler, Action onEnd)
    {
        editorDataHandler = localEditorDataHandler;
        onEndCallback     = onEnd;

        Open();
    }

    public void OnSaveEventPressed()
    {
        string filename = filenameInput.text;

        // On an empty name, or with no end callback, nothing happens: the page stays open and
        // shows no warning.
        if (filename != null && filename.Length > 0 && onEndCallback != null)
        {
            // Create json of our data
            string data = JsonConvert.SerializeObject(editorDataHandler.VideoTaskData);

            // Save it to file
            string desktopPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            // Builds the desktop path plus the name and a .json extension, so lesson1 becomes
            // lesson1.json; File.WriteAllText overwrites an existing file of that name.
            string filePath    = string.Format("{0}/{1}.json", desktopPath, filename);
            File.WriteAllText(filePath, data);

            OnDiscardEventPressed();
        }
    }

    public void OnDiscardEventPressed()
    {
        Close();

        if (onEndCallback != null)
        {
            onEndCallback();
        }
    }

    public override void OnBackPressed()
    {
        OnDiscardEventPressed();
    }
}
