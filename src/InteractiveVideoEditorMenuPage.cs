/*
 * Entry page of the video-lesson editor: it holds a VideoEditorDataHandler and either starts a new
 * lesson or loads one from a JSON file, then hands the handler to the video selection page. Files
 * come from an IFileDialog when the factory supplies one. On standalone Linux without a dialog, a
 * separate browser page is shown instead, and it reports back through a static event that this
 * page subscribes to in Awake and leaves in OnDestroy. The page also opens the break-out designer.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using UnityEngine;

public class InteractiveVideoEditorMenuPage : AnimatedMenuPage<InteractiveVideoEditorMenuPage>
{
    const string ReplaceUrlPattern = "_(.{1})\\.";
    
    #region DrasarenSerialized

    [SerializeField] GameObject errorMessage = null;

    #endregion
    
    public readonly Regex regex = new Regex(ReplaceUrlPattern, RegexOptions.IgnoreCase | RegexOptions.RightToLeft);

    int currentSelectedVideo = 0;
    int currentVideoEdition = 0;
    VideoEditorDataHandler editorDataHandler;
    
    protected override void Awake()
    {
        base.Awake();

        editorDataHandler = new VideoEditorDataHandler();

        // The subscription is made under the same platform check as the unsubscribe in OnDestroy,
        // so a static event keeps no reference to a destroyed page.
        if (PlatformDefines.StandaloneLinux == true)
        {
            LinuxFileBrowserMenuPage.OnFileSelected += HandleFileSelected;
        }
    }

    protected override void OnDestroy()
    {
        if (PlatformDefines.StandaloneLinux == true)
        {
            LinuxFileBrowserMenuPage.OnFileSelected -= HandleFileSelected;
        }

        base.OnDestroy();
    }

    public static void Show(bool videoEditor = false)
    {
        MenuPage<InteractiveVideoEditorMenuPage>.CreateInstance();
        MenuPage<InteractiveVideoEditorMenuPage>.Instance.Open();
        if (videoEditor == true)
        {
            // Passing true replaces the handler, so earlier lesson data is not carried into the
            // new session.
            MenuPage<InteractiveVideoEditorMenuPage>.Instance.ResetEditorData();
        }
    }

    public void Hide()
    {
        DestroyWhenClosed = true;
        Close();
    }

    public void ResetEditorData()
    {
        editorDataHandler = new VideoEditorDataHandler();
    }

    public void ConnectionError(string message, System.TimeSpan? responseBufferTime, bool isEditor)
    {
        if (isEditor == true)
        {
            // The error panel appears only for editor connections; creating or opening a lesson
            // hides it again.
            errorMessage.SetActive(true);
        }
    }
    
    public void CreateLesson()
    {
        errorMessage.SetActive(false);
        editorDataHandler.CreateNewLesson();
        VideoSelectionMenuPage.Show(editorDataHandler, ConnectionError);
    }

    public void OpenLesson()
    {
        errorMessage.SetActive(false);
        Dictionary<string, List<string>> extensionFilter = new Dictionary<string, List<string>>();
        extensionFilter.Add("VideoLesson", new List<string> { "json" });
        
        IFileDialog fileBrowser = FileDialogFactory.Create();
        if (fileBrowser != null)
        {
            fileBrowser.OpenFileDialog("Select a Lesson", extensionFilter, HandleFileSelected);
        }
        else if (PlatformDefines.StandaloneLinux == true)
        {
            LinuxFileBrowserMenuPage.Show();
        }
    }

    void HandleFileSelected(string filePath)
    {
        // A cancelled or empty selection leaves the current handler data untouched.
        if (string.IsNullOrEmpty(filePath))
        {
            return;
        }
        string json = System.IO.File.ReadAllText(filePath);
        // The file's JSON replaces the handler's VideoTaskData as a whole before the selection
        // page opens with it.
        editorDataHandler.VideoTaskData = JsonConvert.DeserializeObject<InteractiveVideoMetaData>(json);
        VideoSelectionMenuPage.Show(editorDataHandler, ConnectionError);
    }

    public void BreakOutDesigner()
    {
        BreakOutEditorMenuPage.Show();
    }
}
