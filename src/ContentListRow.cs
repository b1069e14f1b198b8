/*
 * Renders one song or task as a row of a paged list and handles the row's buttons. Initialize
 * stores the item in a property that Awake creates around Populate, resets the per-use state and
 * calls Populate. Populate fills the tags, texts, rating, play count, difficulty and stars
 * according to the item's type. A play tap goes to a picking page's callback, the song overview,
 * the streaming dialog, the shop or the task page. More, rating and delete act only on items whose
 * exact type is Song. Edit mode swaps the More button for a punched Delete button, and a confirmed
 * delete removes the song from the collection page's current collection.
 */
using System;
using DG.Tweening;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public class ContentListRow : PagedListRow<IContentData>
{
    [SerializeField]
    private GameObject MoreButton;
    [SerializeField]
    private GameObject DeleteButton;

    public Text Title;
    public Text Artist;
    public Text UserName;
    public GameObject UserNameContainer;
    public AccumulatingLevelDisplayController Difficulty;
    public GameObject BackingTrackTag;
    public GameObject FreeTag;

    public GameObject CapoTag;
    public GameObject AltTag;
    public PlayCountDisplay PlayCountDisplay;
    public ColoredNumberDisplay ScoreDisplay;
    public StarCountDisplay StarDisplay;
    public RatingDisplay RatingDisplay;

    private const float DeleteButtonTweenSize = 0.5f;
    private const float DeleteButtonTweenDuration = 0.3f;

    private ObservedProperty<IContentData> contentDataProperty;
    public IContentData ContentData
    {
        get { return contentDataProperty.Value; }
    }

    private bool isInEditMode;
    public bool IsInEditMode
    {
        get { return isInEditMode; }
        set
        {
            isInEditMode = value;
            UpdateEditMode();
        }
    }

    private void Awake()
    {
        // Initialize reads this property, so Awake must run first; a row initialized before Awake
        // throws on the null field.
        contentDataProperty = new ObservedProperty<IContentData>(Populate);
    }

    private void OnDestroy()
    {
        contentDataProperty.Value = null;
    }

    /// <summary>
    /// Set by the public profile's song list after Initialize (which clears it): a song opened
    /// from the row is reported as opened from the public profile.
    /// </summary>
    [System.NonSerialized]
    public bool InPublicProfile;

    /// <summary>
    /// Set after Initialize (which clears it) by a page that picks a song (e.g. the editor's song
    /// search): playing a song row hands the song to it instead.
    /// </summary>
    [System.NonSerialized]
    public System.Action<ISongInfo> OnContentDataSelection;

    public override void Initialize(IContentData value)
    {
        contentDataProperty.Value = value;
        InPublicProfile = false;
        OnContentDataSelection = null;
        // Edit mode is reset before Populate because UpdateEditMode shows MoreButton, and a task
        // row's Populate must then be able to hide it again.
        IsInEditMode = false;
        Populate();
    }

    /// <summary>
    /// Only songs (Song) and tasks are rendered; any other content type leaves the row as it was.
    /// </summary>
    private void Populate()
    {
        if (ContentData == null)
        {
            return;
        }
        if (ContentData is Song)
        {
            PopulateSongData(ContentData as Song);
        }
        else if (ContentData is Task)
        {
            PopulateTaskData(ContentData as Task);
        }
    }

    private void PopulateSongData(Song songData)
    {
        BackingTrackTag.SetActive(songData.ContainsAudio);
        FreeTag.SetActive(SongDataManager.IsFreeSong(songData));
        CapoTag.SetActive(songData.IsCapoInUse());
        AltTag.SetActive(songData.IsSongInWeirdTuning());
        Title.text = songData.Title;
        Artist.text = songData.Artist;
        Artist.gameObject.SetActive(true);
        UserName.text = songData.OwnerUserName;
        RatingDisplay.Initialize(songData);

        // A null or empty owner name hides the user name container, although the text is still
        // set.
        UserNameContainer.SetActive(!string.IsNullOrEmpty(songData.OwnerUserName));

        // The row shows the larger of the two play counters; for example, SimplePlayCount 12 and
        // PlayCount 7 show 12.
        int plays = Math.Max(songData.SongMeta.SimplePlayCount, songData.SongMeta.PlayCount);

        PlayCountDisplay.Value = plays;
        // Negative levels are clamped, so a level of -1 resets the difficulty display to 0.
        Difficulty.Reset(Math.Max(songData.Level, 0));

        StarDisplay.gameObject.SetActive(true);
        PopulateSongStars(songData);
    }

    private void PopulateSongStars(Song songData)
    {
        StarDisplay.Populate(SongProgress.GetStars(songData.SongId, songData.AuxData.PartCount));
    }

    private void PopulateSongScore(Song songData)
    {
        ScoreDisplay.Value = 0;
        string songId = songData.SongId;

        ScoresHelper.FetchHighscore(songId, null, (int currentScore) =>
        {
            if (this != null && songData.SongId == songId)
            {
                ScoreDisplay.Value = currentScore;
            }
        });
    }

    private void PopulateTaskData(Task task)
    {
        BackingTrackTag.SetActive(false);
        // Tasks always count as free and never show the backing-track, capo or alternate-tuning
        // tags.
        FreeTag.SetActive(true);
        CapoTag.SetActive(false);
        AltTag.SetActive(false);
        Title.text = task.Title;
        Artist.gameObject.SetActive(false);
        RatingDisplay.Initialize(task);
        UserNameContainer.SetActive(false);

        // For a task, the play-count display shows its ratings count instead of plays.
        PlayCountDisplay.Value = task.MetaData.RatingsCount.Value;

        Difficulty.Reset(Math.Max(task.Level, 0));

        // Tasks hide the artist, More button and stars; PopulateSongData turns the artist and stars
        // back on.
        MoreButton.SetActive(false);
        StarDisplay.gameObject.SetActive(false);
    }

    public void OnPlaySelected()
    {
        // The picker callback takes over only for items that implement ISongInfo. Other items fall
        // through to the song and task branches, and any other type does nothing.
        if (OnContentDataSelection != null && ContentData is ISongInfo)
        {
            OnContentDataSelection((ISongInfo)ContentData);
        }
        else if (ContentData is Song)
        {
            PlaySong(ContentData as Song);
        }
        else if (ContentData is Task)
        {
            PlayTask(ContentData as Task);
        }
    }

    private void PlaySong(Song song)
    {
        bool isUnsupportedYouTubeSong = SongDataManager.IsUnsupportedYouTubeSong(song);
        bool IsUserAllowedToPlaySong = SongDataManager.IsUserAllowedToPlaySong(song);

        // The YouTube check comes first, so an unsupported YouTube song shows the streaming dialog
        // even for a user who may play it. A song the user may not play opens the shop.
        if (isUnsupportedYouTubeSong)
        {
            DspApiManager.ShowStreamingNotAvailableOnLinuxDialog();
        }
        else if (IsUserAllowedToPlaySong)
        {
            SongOverviewMenuPage.Show(song, InPublicProfile ? "Public Profile" : "Song List");
        }
        else
        {
            ShopMenuPage.Show(true, null);
        }
    }

    private void PlayTask(Task task)
    {
        TaskMenuPage.Show(task);
    }

    public void OnMoreSelected()
    {
        Type CurrentType = ContentData.GetType();
        // Exact type comparison, so subclasses of Song get no popup, unlike the is checks in
        // Populate.
        if (CurrentType == typeof(Song))
        {
            SongContextPopup.Show(ContentData as Song);
        }
    }

    public void OnDeleteSelected()
    {
        GenericChoicePopup.Show("Are you sure?", "Remove " + ContentData.Title + " from the collection?", new string[] { "Yes", "No" }, choiceIndex =>
        {
            // Index 0 is "Yes"; "No" and any other index leave the collection unchanged.
            switch (choiceIndex)
            {
                case 0:
                    DeleteSongFromCollection();
                    break;
                default:
                    break;
            }
        });
    }

    public void OnRatingSelected()
    {
        Type CurrentType = ContentData.GetType();
        if (CurrentType == typeof(Song))
        {
            bool IsUserAllowedToPlaySong = SongDataManager.IsUserAllowedToPlaySong(ContentData as Song);

            // A user who may not play the song goes through OnPlaySelected instead, which can end
            // in a picker callback, the streaming dialog or the shop.
            if (IsUserAllowedToPlaySong)
            {
                RatingMenuPage.Show(ContentData as Song, "SongList");
            }
            else
            {
                OnPlaySelected();
            }
        }
    }

    private void DeleteSongFromCollection()
    {
        Type CurrentType = ContentData.GetType();

        if (CurrentType == typeof(Song))
        {
            // Get collection
            CollectionDetails collection = MenuPage<CollectionMenuPage>.Instance.CollectionListView.Collection;

            // Get song id
            Song song = ContentData as Song;
            string[] songIds = { song.SongId };

            // Remove song from song collection
            CollectionsApi.RemoveItemsFromCollection(collection, songIds, OnSongRemovedFromCollection);
        }
    }

    private void OnSongRemovedFromCollection(bool success)
    {
        if (!success)
        {
            // Show error
            GenericErrorPopup.Show("Could not remove the song");
            return;
        }

        // On success the row is only hidden; this method does not touch the list's data.
        gameObject.SetActive(false);
    }

    private void UpdateEditMode()
    {
        MoreButton.SetActive(!isInEditMode);
        DeleteButton.SetActive(isInEditMode);

        if (isInEditMode)
        {
            // Punches the Delete button's scale by 0.5 on x and y for 0.3 seconds with vibrato 10.
            // The setter has no change check, so setting true again replays the tween.
            DeleteButton.transform.DOPunchScale(new Vector3(DeleteButtonTweenSize, DeleteButtonTweenSize, 1f), DeleteButtonTweenDuration, 10);
        }
    }
}
