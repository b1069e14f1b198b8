/*
 * Context menu for one song. Show creates the instance and calls ShowInstance, which stores
 * SongData, picks the action buttons from favorite state, ownership, user-song status, editor
 * rights and teacher status, redraws the divider lines and opens the page. Each click handler acts
 * on the stored SongData and usually closes the popup. Edit and copy first refuse unsupported
 * YouTube songs; copy loads exercise data and opens the editor on a song with no id; delete
 * confirms, then posts a removal request. The static helpers can be called without an open popup.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using BestHTTP;
using UnityEngine;
using UniRx;
using UnityEngine.UI;

public class SongContextPopup : AnimatedMenuPage<SongContextPopup>
{
    /// <summary>
    /// Relative path appended to ApiAddresses.WebSiteAddress in OpenReportPage.
    /// </summary>
    private const string ReportRightInfrigmentUrl = "/copyrightInfrigment.html";
    
    public Text Heading;

    public GenericContextButton FavoriteButton;
    public GenericContextButton UnfavoriteButton;
    public GenericContextButton EditButton;
    public GenericContextButton CreateCopyButton;
    public GenericContextButton AssignmentButton;
    public GenericContextButton ReportButton;
    public GenericContextButton DeleteButton;
    public GenericContextButton AddToCollectionButton;

    private GenericContextButton[] buttons;

    public SongData SongData { get; private set; }

    protected override void Awake()
    {
        base.Awake();

        // Every context button under the shared parent, in hierarchy order, so the divider logic
        // can find the last visible one.
        buttons = FavoriteButton.transform.parent.GetComponentsInChildren<GenericContextButton>();
    }

    public static void Show(SongData songData)
    {
        CreateInstance();
        Instance.ShowInstance(songData);
    }

    /// <summary>
    /// The menu for a song of a list (its metadata), whose data is loaded first behind the loading
    /// screen; a song that cannot be loaded is logged and opens no menu.
    /// </summary>
    public static void Show(Song song)
    {
        GenericLoadingScreen.ShowFor(SongDataCache.Load(song), songData => Show(songData),
            error => Debug.LogError("Could not load song " + song.SongId + ": " + error.Message), "Loading song...");
    }

    private void ShowInstance(SongData songData)
    {
        SongData = songData;
        Heading.text = SongData.Title.ToUpper();

        var isFavourited = SongData.IsFavoriteSong;
        FavoriteButton.gameObject.SetActive( !isFavourited );
        UnfavoriteButton.gameObject.SetActive(isFavourited);

        // Ownership compares the owner id with the current profile's id. Owners can delete but get
        // no report button, and only user songs can be reported.
        var ownsSong = SongData.OwnerUserId == ProfileManager.Instance.Current.Id;
        ReportButton.gameObject.SetActive(SongData.IsUserSong && !ownsSong);
        DeleteButton.gameObject.SetActive(ownsSong);

        EditButton.gameObject.SetActive(InstrumentUtilities.IsUgcStringInstrumentEditorUser && SongData.CurrentUserIsOwner);
        CreateCopyButton.gameObject.SetActive(IsCopyButtonEnabled(SongData));
        AddToCollectionButton.gameObject.SetActive(true);

        AssignmentButton.gameObject.SetActive(FeatureToggles.TeacherDashboard.IsEnabled && SingletonBehaviour<TeacherProfileManager>.Instance.IsTeacher);

        // Update divider line indicators
        foreach( var button in buttons)
            button.BottomLine.gameObject.SetActive( button.gameObject.activeSelf );

        // Last active one has no bottom line
        buttons.Last(contextButton => contextButton.gameObject.activeSelf).BottomLine.gameObject.SetActive(false);

        Open();
    }

    public void OnEditClicked()
    {
        SongAnalytics.SongEditClick( SongData );

        if (ShowMessageAndReturnIfUnSupportedYouTubeSong(SongData))
            return;

        SongLoader.OpenInEditor(SongData);
        Close();
    }

    public void OnCreateCopyClicked()
    {
        SongAnalytics.SongCreateCopyClick( SongData );

        if (ShowMessageAndReturnIfUnSupportedYouTubeSong(SongData))
            return;

        // The copy is built only after the source's exercise data loads; on failure an error popup
        // shows and this popup stays open.
        var originalExerciseDataObservable = ExerciseDataLoader.LoadExerciseData(SongData);
        GenericWaitingScreen.ShowFor(originalExerciseDataObservable, OnOriginalExerciseDataLoaded,
            _ =>
            {
                GenericErrorPopup.Show("Unable to create a copy!", null);
            }, "Creating a copy...");
    }

    void OnOriginalExerciseDataLoaded(ExerciseDataNew songData)
    {
        // Unity's destroyed-object check: the popup may be destroyed while the waiting screen
        // runs, and then nothing is copied.
        if (this == null) return;

        // The copy starts with the source's id; its title gains a suffix, so "Intro" becomes
        // "Intro COPY".
        var copySongData = new Song(SongData.SongId, SongData.ContainsAudio);
        copySongData.ParentSongId = SongData.SongId;
        copySongData.OwnerUserId = ProfileManager.Instance.Current.Id;
        copySongData.Type = SongData.Type;
        copySongData.ExerciseTrackId = SongData.ExerciseTrackId;
        copySongData.Title = SongData.Title + " COPY";
        copySongData.Artist = SongData.Artist;
        copySongData.EFType = SongData.EFType;

        if (SongData.AlignmentMetaDataInfo != null)
        {
            // The deep clone keeps later edits to the copy's alignment out of the source; a
            // missing audio link stays null.
            copySongData.AlignmentMetaDataInfo = SongData.AlignmentMetaDataInfo.DeepClone();
        }
        copySongData.SongAudioLink = SongData.SongAudioLink?.Clone();
        copySongData.AuxData = SongData.AuxData;

        // The deserialization hook runs by hand while the id and type still match the source. Only
        // afterwards are they replaced, making the copy a private user song with no id.
        copySongData.OnDeserialized(default(StreamingContext));

        copySongData.Type = Song.SongType.PrivarenUserSong;
        copySongData.SongId = null;

        SongLoader.OpenInEditor(copySongData);

        Close();
    }

    public void OnDeleteClicked()
    {
        // Index 0 is "Yes"; "No" or any other index leaves the song untouched.
        GenericChoicePopup.Show("Are you sure?", "Once you delete the song, it cannot be undone.", new[] { "Yes", "No" }, buttonIndex =>
        {
            if (buttonIndex == 0) // Yes
                DeleteSong();
        });
    }

    private void DeleteSong()
    {
        // The {id} placeholder is filled by AddUrlSegment below.
        var request = new ApiRequest("/songs/user/remove/{id}", HTTPMethods.Post);
        request.AddUrlSegment("id", SongData.SongId);

        // The waiting screen is keyed to this object and stopped on every result, success or
        // failure.
        GenericWaitingScreen.StartWaiting(gameObject, "Deleting song...");
        request.Execute(result =>
        {
            GenericWaitingScreen.StopWaiting(gameObject);

            if (result.IsSuccess)
            {
                Close();

                // Reloads the song pages only if a song menu page instance exists.
                if (MenuPage<SongMenuPage>.Instance != null)
                    MenuPage<SongMenuPage>.Instance.ReloadSongPages();
            }
            else
            {
                GenericErrorPopup.Show("Could not delete the song", null);
            }
        });
    }
    
    public void OnReportClicked()
    {
        OpenReportPage(SongData);
    }

    /// <summary>The web site's copyright report form for the song.</summary>
    internal static void OpenReportPage(SongData songData)
    {
        var url = ApiAddresses.WebSiteAddress + ReportRightInfrigmentUrl + "?songid=" + songData.SongId;
        Application.OpenURL(url);
    }

    public void OnFavoriteClicked()
    {
        MenuController.ToggleFavorite(SongData);
        if (MenuPage<SongMenuPage>.Instance != null)
            MenuPage<SongMenuPage>.Instance.ReloadSongPages();
        Close();
    }

    public void OnAddToCollectionClicked()
    {
        // The popup closes at once; the callback runs later with whatever collection the page
        // returns.
        SelectCollectionPage.Show("Add to collection", "Add song", collectionData => AddSongToCollection(collectionData, SongData));
        Close();
    }

    internal static void AddSongToCollection(CollectionDetails collectionData, SongData songData)
    {
        //if null it's a new collection
        if (collectionData == null)
        {
            // A null collection opens the edit page for a new collection holding the song, before
            // the song null check runs.
            EditCollectionPage.Show(new CollectionDetails(), songData);
            return;
        }
        if (songData == null)
        {
            return;
        }

        //Add song to collection
        CollectionsApi.AddSongToCollection( collectionData, songData, null );
    }

    public void OnAssignClicked()
    {
        MassAssignmentForm.Show(SongData);
        Close();
    }

    private bool ShowMessageAndReturnIfUnSupportedYouTubeSong(Song songData)
    {
        // Returning true after the dialog makes the calling handler stop before it opens the
        // editor.
        if (SongDataManager.IsUnsupportedYouTubeSong(SongData))
        {
            DspApiManager.ShowStreamingNotAvailableOnLinuxDialog();
            return true;
        }
        return false;
    }

    internal static bool IsCopyButtonEnabled(Song songData)
    {
        // Copying needs a public song that allows copies, a user with string-instrument editor
        // rights, and a user who is not the owner.
        return songData.PublicSong && songData.CopyAllowed && InstrumentUtilities.IsUgcStringInstrumentEditorUser && !songData.CurrentUserIsOwner;
    }

}
