using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Editor to select the songs to do a reaction to.
/// </summary>
public class SongSelectionEditorMenuPage : AnimatedMenuPage<SongSelectionEditorMenuPage>
{
    [SerializeField] ContentDataListView contentDataListView = null;
    [SerializeField] Button saveButton = null;
    [SerializeField] InputField positiveReactionVideosInputField = null;
    [SerializeField] InputField encouragingReactionVideosInputField = null;
    [SerializeField] InputField cautionReactionVideosInputField = null;
    [SerializeField] GameObject loadingGameObject = null;

    bool loadingSongData = false;

    /// <summary>
    /// addedSongData and addedInteractiveVideoSongData stay index-aligned: one entry per song,
    /// unique by SongId, and the two are cleared and added to together.
    /// </summary>
    List<Song> addedSongData = new List<Song>();
    List<SongSelectionData> addedInteractiveVideoSongData = new List<SongSelectionData>();
    Action<List<SongSelectionData>> interactiveSaveCallback;

    /// <summary>
    /// Shows the page.
    /// </summary>
    public static void Show(List<SongSelectionData> interactiveVideoSongData, Action<List<SongSelectionData>> callback)
    {
        SongSelectionEditorMenuPage menu = MenuPage<SongSelectionEditorMenuPage>.CreateInstance();
        menu.ShowInstance(interactiveVideoSongData, callback);
    }

    /// <summary>
    /// Internal implementation of the Show method.
    /// </summary>
    void ShowInstance(List<SongSelectionData> interactiveVideoSongData, Action<List<SongSelectionData>> callback)
    {
        Open();
        interactiveSaveCallback = callback;

        // Video End Actions placeholders, only 9 videos, 3 for each action.
        positiveReactionVideosInputField.text = "T001_R001_POSITIVE001,T001_R002_POSITIVE002,T001_R003_POSITIVE003";
        encouragingReactionVideosInputField.text = "T001_R004_ENCOURAGING001,T001_R005_ENCOURAGING002,T001_R006_ENCOURAGING003";
        cautionReactionVideosInputField.text = "T001_R007_CAUTIOUS001,T001_R008_CAUTIOUS002,T001_R009_CAUTIOUS003";

        // Parse first item to see if we pre-populate actions.
        if (interactiveVideoSongData.Count > 0 && 
            interactiveVideoSongData[0].SongAction != null)
        {
            // Fields are [song], songId, practicePart, positive, encouraging, cautious. Only the
            // first song's action is read, because saving writes the same three lists into every
            // song.
            string[] firstActionParts = interactiveVideoSongData[0].SongAction.Split(':');
            // Each field is checked on its own, so a shorter action replaces only the lists it has
            // and the placeholders stay for the rest.
            if (firstActionParts.Length > 3)
            {
                positiveReactionVideosInputField.text = firstActionParts[3];
            }
            if (firstActionParts.Length > 4)
            {
                encouragingReactionVideosInputField.text = firstActionParts[4];
            }
            if (firstActionParts.Length > 5)
            {
                cautionReactionVideosInputField.text = firstActionParts[5];
            }
        }

        // Load and display the passed videos.
        LoadInteractiveVideoSongDataList(interactiveVideoSongData);
    }

    /// <summary>
    /// Hides the page.
    /// </summary>
    public static void Hide()
    {
        // Hide does nothing when no page exists.
        if (MenuPage<SongSelectionEditorMenuPage>.Instance == null)
        {
            return;
        }
        MenuPage<SongSelectionEditorMenuPage>.Instance.Close();
    }

    /// <summary>
    /// See MenuPage.Awake.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        RefreshUI();
    }

    /// <summary>
    /// Callback when the add button is selected to show song options.
    /// </summary>
    public void AddButtonSelected()
    {
        TopSearchMenuPage.Show();
        // Show must have created the TopSearchMenuPage instance before the callback can be
        // attached.
        MenuPage<TopSearchMenuPage>.Instance.SetupContentDataSelectionCallback(ContentDataWasSelected);
    }

    /// <summary>
    /// Callback when the save button is selected.
    /// </summary>
    public void SaveButtonSelected()
    {
        // Creation of the action string:
        //      [song]:songId:practicePart:positiveVideos:encouragingVideos:cautiousVideos
        //   e.g: [song]:1:0:T001_R001_POSITIVE001,T001_R002_POSITIVE002,T001_R003_POSITIVE003:T001_R004_ENCOURAGING001,T001_R005_ENCOURAGING002,T001_R006_ENCOURAGING003:T001_R007_CAUTIOUS001,T001_R008_CAUTIOUS002,T001_R009_CAUTIOUS003
        for (int i=0; i < addedInteractiveVideoSongData.Count; i++)
        {
            // Every song gets the same three reaction lists, inserted exactly as typed. A ':'
            // inside a field would shift the fields that ShowInstance splits back out on reload.
            string action = string.Format("[song]:{0}:{1}:{2}:{3}:{4}", addedInteractiveVideoSongData[i].SongId, addedInteractiveVideoSongData[i].SongPart, positiveReactionVideosInputField.text, encouragingReactionVideosInputField.text, cautionReactionVideosInputField.text);
            addedInteractiveVideoSongData[i].SongAction = action;
        }

        if (interactiveSaveCallback != null)
        {
            // The callback receives the page's own list, with SongAction rewritten on every entry.
            // Saving does not close the page.
            interactiveSaveCallback(addedInteractiveVideoSongData);
        }
    }

    /// <summary>
    /// Callback when an item from the top search is selected.
    /// </summary>
    void ContentDataWasSelected(ISongInfo selectedData)
    {
        Song selectedSongData = selectedData as Song;
        // The null test comes first so the lambda never reads SongId from a null selection.
        bool songAlreadyAdded = selectedSongData != null && addedSongData.Any(song => song.SongId == selectedSongData.SongId);

        if (selectedSongData == null || songAlreadyAdded)
        {
            // A non-song item or a song already in the list is rejected with a sound, and the
            // search page stays open.
            MenuSounds.Play(MenuSounds.Sound.BUTTON_CLICK_NOT_AVAILABLE, 0.9f);
            return;
        }

        AddSelectedSongData(selectedSongData);
        // The search page closes only after a song is actually added.
        SimpleMenuPage<TopSearchMenuPage>.Hide();
    }

    /// <summary>
    /// Adds the selected song data.
    /// </summary>
    void AddSelectedSongData(Song selected)
    {
        addedSongData.Add(selected);
        // A new entry starts at part 0 with no SongAction; its action is written when saving.
        addedInteractiveVideoSongData.Add(new SongSelectionData() { SongId = selected.SongId, SongPart = 0, SongTitle = selected.Title });
        List<IContentData> songs = new List<IContentData>();
        songs.Add(selected);
        contentDataListView.AddItems(songs);
        RefreshUI();
    }

    /// <summary>
    /// Gets the song data for each song in the interactive video data.
    /// </summary>
    private void LoadInteractiveVideoSongDataList(List<SongSelectionData> interactiveSongData)
    {
        StartCoroutine(LoadInteractiveVideoSongDataListCoroutine(interactiveSongData));
    }

    IEnumerator LoadInteractiveVideoSongDataListCoroutine(List<SongSelectionData> interactiveSongData)
    {
        loadingSongData = true;
        // Clears the old songs and the view before loading, so opening the page again does not
        // append to the previous list.
        ResetList();

        List<Song> tempAddedSongData = new List<Song>();
        List<SongSelectionData> tempAddedInteractiveSongData = new List<SongSelectionData>();

        for (int i=0; i < interactiveSongData.Count; i++)
        {
            bool songSelected = false;
            // Reading interactiveSongData[i] inside the callback relies on the loop not advancing
            // until the callback has run. The callback must run once for every id, including a
            // not-found song, or the WaitUntil below never completes.
            SongDataManager.Instance.GetSongDataWithID(interactiveSongData[i].SongId, delegate (Song songData) {
                // Missing songs and repeated SongIds, also of a song added while loading, are dropped
                // together with their SongSelectionData, along with any SongAction they carried.
                if (songData != null && !tempAddedSongData.Any(song => song.SongId == songData.SongId) && !addedSongData.Any(song => song.SongId == songData.SongId))
                {
                    tempAddedSongData.Add(songData);
                    tempAddedInteractiveSongData.Add(interactiveSongData[i]);
                }
                songSelected = true;
            });

            yield return new WaitUntil(() => songSelected);
        }

        // The loaded songs join the lists only after every lookup has finished, after any song
        // added meanwhile. Until then only such a song shows the save button.
        addedSongData.AddRange(tempAddedSongData);
        addedInteractiveVideoSongData.AddRange(tempAddedInteractiveSongData);
        List<IContentData> songs = new List<IContentData>(tempAddedSongData.ToArray());
        contentDataListView.AddItems(songs);
        loadingSongData = false;
        RefreshUI();
    }

    /// <summary>
    /// Clears the list.
    /// </summary>
    void ResetList()
    {
        addedSongData.Clear();
        addedInteractiveVideoSongData.Clear();
        contentDataListView.ClearListView();
        RefreshUI();
    }

    /// <summary>
    /// Updates the UI.
    /// </summary>
    void RefreshUI()
    {
        // Save is offered only while at least one song is in the list.
        saveButton.gameObject.SetActive(addedInteractiveVideoSongData.Count > 0);
        loadingGameObject.SetActive(loadingSongData);
    }
}
