/*
 * Menu page that lists videos in two panels: server videos from editorDataHandler.EditorData,
 * fetched as JSON only when it is null, and lesson videos built from the keys of
 * VideoTaskData.VideoData. Show opens it for editing. ConnectWithVideo first sets
 * isVideoConnection and showDetailsTimerOption, so a chosen video returns a key and time through
 * the callback instead of opening VideoEditorMenuPage. Pressing a button opens
 * VideoDetailsMenuPage, whose VideoChosen callback records the time, may add a lesson button and
 * closes this page. The search box hides buttons in the active panel whose names lack the text,
 * ignoring case.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Privaren.Networking;
using Zenject;

public class VideoSelectionMenuPage : AnimatedMenuPage<VideoSelectionMenuPage>
{
    private const float AnimationTime = 0.5f;
    private const String VideosOriginServerText = "Server";
    private const String VideosOriginLessonText = "Lesson";

    [SerializeField]
    [Header("Videos")]
    private GameObject loadingIndicator;
    [SerializeField] private ScrollRect videosScrollRect;
    [SerializeField] private RectTransform viewportServerVideos;
    [SerializeField] private RectTransform viewportLessonVideos;
    [SerializeField] private RectTransform serverVideosListContent;
    [SerializeField] private RectTransform lessonVideosListContent;
    [SerializeField] private InputField inputSearch;

    [SerializeField] private ScrollListItem videoButtonPrefab;
    [SerializeField] private Text videoOriginText;

    private VideoEditorDataHandler editorDataHandler;

    private bool showDetailsTimerOption = false;
    /// <summary>
    /// Chooses which list FilterVideos works on; ShowServerVideos and ShowLessonVideos set it.
    /// </summary>
    private bool serverVideosActive = true;

    /// <summary>
    /// Entry i matches EditorData.Videos[i]; VideoSelected and FilterVideos depend on that
    /// alignment.
    /// </summary>
    private List<ScrollListItem> videosInServerList;
    private List<ScrollListItem> videosInLessonList;

    /// <summary>
    /// Arguments are the video key, the chosen time (null on cancel) and a cancelled flag.
    /// </summary>
    private Action<string, TimeSpan?, bool> onVideoSelectionCallback;
    /// <summary>
    /// True only from PrepareConnectWithVideo until VideoChosen or CancelVideoConnection resets it.
    /// </summary>
    private bool isVideoConnection = false;

    protected override void Awake()
    {
        base.Awake();
        videosInServerList = new List<ScrollListItem>();
        videosInLessonList = new List<ScrollListItem>();
    }

    public static void Show(VideoEditorDataHandler editorData, Action<string, TimeSpan?, bool> onVideoSelectionCallback = null)
    {
        var page = MenuPage<VideoSelectionMenuPage>.CreateInstance();
        page.showDetailsTimerOption = false;
        page.ShowInstance(editorData, onVideoSelectionCallback);
    }

    public static void ConnectWithVideo(VideoEditorDataHandler editorData,
        Action<string, TimeSpan?, bool> onVideoSelectionCallback)
    {
        MenuPage<VideoSelectionMenuPage>.CreateInstance().PrepareConnectWithVideo(editorData,
            onVideoSelectionCallback);
    }

    private void ShowInstance(VideoEditorDataHandler editorData, Action<string, TimeSpan?, bool> onVideoSelectionCallback)
    {
        this.onVideoSelectionCallback = onVideoSelectionCallback;
        Open();

        loadingIndicator.SetActive(true);

        editorDataHandler = editorData;
        inputSearch.text = string.Empty;
        // Lesson buttons are destroyed on every open; server buttons are destroyed and rebuilt in
        // PopulateVideos.
        ClearLessonData();

        // Once fetched, the data is stored on the handler, so later opens with the same handler
        // skip the request.
        if (editorDataHandler.EditorData == null)
        {
            GetVideosData();
        }
        else
        {
            PopulateVideos();
        }
    }

    private void GetVideosData()
    {
        var resourceUrl = "https://videos.example/InteractiveVideos/videosData.json";
        HTTP.RequestJson<InteractiveVideoEditorData>(new BasicRequest(resourceUrl))
            .Subscribe(dataResponse =>
                {
                    editorDataHandler.EditorData = dataResponse.Data;
                    PopulateVideos();
                },
                exception =>
                {
                    // On a failed request the caller gets an empty key, zero time and true, then
                    // the page closes.
                    if (onVideoSelectionCallback != null)
                    {
                        onVideoSelectionCallback(String.Empty, TimeSpan.Zero, true);
                    }

                    Close();
                });
    }

    private void ClearLessonData()
    {
        for (var i = 0; i < videosInLessonList.Count; i++)
        {
            Destroy(videosInLessonList[i].gameObject);
        }

        videosInLessonList.Clear();
    }

    private void PopulateVideos()
    {
        for (var i = 0; i < videosInServerList.Count; i++)
        {
            Destroy(videosInServerList[i].gameObject);
        }

        videosInServerList.Clear();
        for (var i = 0; i < editorDataHandler.EditorData.Videos.Count; i++)
        {
            var video = editorDataHandler.EditorData.Videos[i];
            // Each thumbnail downloads on its own; the sprite is set only when both the texture
            // and the button image exist.
            var videoButton = serverVideosListContent.InstantiateAndPrepare(videoButtonPrefab);
            var texRequest = new BasicRequest(video.ThumbnailUrl, HTTPMethod.Get);
            HTTP.DownloadImage(texRequest)
                .Subscribe(texture =>
                {
                    if (texture != null && videoButton.image != null)
                    {
                        var rect = new Rect(0f, 0f, texture.width, texture.height);
                        videoButton.image.sprite = Sprite.Create(texture, rect, new Vector2(0.5f, 0.5f));
                        videoButton.image.color = Color.white;
                    }
                });

            //Bind to Unity's event system FTW!
            var button = videoButton.GetComponent<Button>();
            // A copy is captured because every lambda would otherwise share i and see its final
            // value; with 3 videos, each button would call VideoSelected(3).
            int index = i;
            button.onClick.AddListener(() => { VideoSelected(index); });
            videoButton.text.text = video.Name;

            videosInServerList.Add(videoButton);
        }

        //Remove selector 
        loadingIndicator.SetActive(false);

        // If the lesson already has videos, the lesson panel opens first; otherwise the server
        // panel does.
        if (editorDataHandler.VideoTaskData.VideoData != null && editorDataHandler.VideoTaskData.VideoData.Count > 0)
        {
            PopulateLessonVideos(editorDataHandler.VideoTaskData);
            ShowLessonVideos();
        }
        else
        {
            ShowServerVideos();
        }
    }

    private void PopulateLessonVideos(InteractiveVideoMetaData metaData)
    {
        // The old buttons were already destroyed by ClearLessonData in ShowInstance, so the list
        // only needs emptying here.
        videosInLessonList.Clear();

        for (var i = 0; i < metaData.VideoData.Count; i++)
        {
            // Only the key is used; button order follows the dictionary's enumeration order.
            var data = metaData.VideoData.ElementAt(i);
            AddLessonVideoButton(data.Key);
        }
    }

    private void AddLessonVideoButton(string id)
    {
        var vidButton = lessonVideosListContent.InstantiateAndPrepare(videoButtonPrefab);
        vidButton.image.color = Color.white;

        var button = vidButton.GetComponent<Button>();
        button.onClick.AddListener(() => { LessonVideoSelected(id); });
        // The label swaps underscores for spaces, so "intro_part_2" shows as "intro part 2";
        // lesson search matches this label, not the raw key.
        vidButton.text.text = String.Join(" ", id.Split('_'));

        videosInLessonList.Add(vidButton);
    }

    public void ShowServerVideos()
    {
        videosScrollRect.content = serverVideosListContent;
        videosScrollRect.viewport = viewportServerVideos;
        viewportLessonVideos.gameObject.SetActive(false);
        viewportServerVideos.gameObject.SetActive(true);
        videoOriginText.text = VideosOriginServerText;

        serverVideosActive = true;

        // Reapplies the current search to the panel that just became visible.
        if (inputSearch.text.Length > 0)
        {
            FilterVideos(inputSearch.text);
        }
    }

    public void ShowLessonVideos()
    {
        videosScrollRect.content = lessonVideosListContent;
        videosScrollRect.viewport = viewportLessonVideos;
        viewportServerVideos.gameObject.SetActive(false);
        viewportLessonVideos.gameObject.SetActive(true);
        videoOriginText.text = VideosOriginLessonText;

        serverVideosActive = false;

        if (inputSearch.text.Length > 0)
        {
            FilterVideos(inputSearch.text);
        }
    }

    public void Search()
    {
        FilterVideos(inputSearch.text);
    }

    public void FilterVideos(String searchText)
    {
        if (serverVideosActive)
        {
            for (var i = 0; i < editorDataHandler.EditorData.Videos.Count; i++)
            {
                // Server search matches the data's names, not the button labels; empty text gives
                // index 0, so every button shows again.
                var result = editorDataHandler.EditorData.Videos[i].Name.IndexOf(searchText,
                                 StringComparison.OrdinalIgnoreCase) > -1;
                if (i < videosInServerList.Count)
                {
                    videosInServerList[i].gameObject.SetActive(result);
                }
            }
        }
        else
        {
            for (var i = 0; i < videosInLessonList.Count; i++)
            {
                var result = videosInLessonList[i].text.text.IndexOf(searchText,
                                 StringComparison.OrdinalIgnoreCase) > -1;
                if (i < videosInLessonList.Count)
                {
                    videosInLessonList[i].gameObject.SetActive(result);
                }
            }
        }
    }

    public void VideoSelected(int id)
    {
        editorDataHandler.CurrentSelectedVideo = id;
        // id indexes both EditorData.Videos and videosInServerList, so the details page gets the
        // downloaded thumbnail.
        VideoDetailsMenuPage.Show(editorDataHandler.EditorData.Videos[id], videosInServerList[id].image,
            showDetailsTimerOption, VideoChosen);
    }

    public void LessonVideoSelected(string id)
    {
        // GetVideoId maps the lesson key to an index into EditorData.Videos; no thumbnail is
        // passed for lesson buttons.
        var currentVideoId = editorDataHandler.GetVideoId(id);
        editorDataHandler.CurrentSelectedVideo = currentVideoId;
        VideoDetailsMenuPage.Show(editorDataHandler.EditorData.Videos[currentVideoId], null,
            showDetailsTimerOption, VideoChosen);
    }

    public void CancelButtonPressed()
    {
        // The first press clears the search text and a second press closes the page.
        if (inputSearch.text.Length > 0)
        {
            inputSearch.text = string.Empty;
        }
        else
        {
            Close();
        }
    }

    public void VideoChosen(TimeSpan time)
    {
        // In editing mode the selected video becomes the edited one; connection mode leaves
        // CurrentVideoEdition as it was.
        if (!isVideoConnection)
        {
            editorDataHandler.CurrentVideoEdition = editorDataHandler.CurrentSelectedVideo;
        }

        // When UpdateVideoTime returns true, the key returned by UpdateVideoKey(null) gets a new
        // lesson button.
        if (editorDataHandler.UpdateVideoTime(time))
        {
            var key = editorDataHandler.UpdateVideoKey(null);
            AddLessonVideoButton(key);
        }

        if (isVideoConnection && onVideoSelectionCallback != null)
        {
            // The flag is reset in both branches, so a later VideoChosen on a reused page takes
            // the editing path.
            isVideoConnection = false;
            var currentEdition = editorDataHandler.GetCurrEditedVideo();
            // The key of the currently edited video goes back with the chosen time and false for
            // not cancelled.
            var videoKey = editorDataHandler.UpdateVideoKey(currentEdition);
            onVideoSelectionCallback(videoKey, time, false);
            Close();
        }
        else
        {
            isVideoConnection = false;
            VideoEditorMenuPage.Show(editorDataHandler);
            Close();
        }
    }

    public void CloseVideoDetails()
    {
        // Only in connection mode does closing the details page cancel the connection.
        if (showDetailsTimerOption)
        {
            CancelVideoConnection();
        }
    }

    public void CancelVideoConnection()
    {
        isVideoConnection = false;
        if (onVideoSelectionCallback != null)
        {
            // Cancelling reports an empty key, null time and true, then drops the callback so it
            // can't be called again.
            onVideoSelectionCallback(String.Empty, null, true);
        }

        onVideoSelectionCallback = null;
    }

    public void PrepareConnectWithVideo(VideoEditorDataHandler editorData,
        Action<string, TimeSpan?, bool> onVideoSelectionCallback)
    {
        // The flags must be set before ShowInstance, since ShowInstance may finish and call back
        // through GetVideosData's error path.
        showDetailsTimerOption = true;
        isVideoConnection = true;
        ShowInstance(editorData, onVideoSelectionCallback);
    }
}
