/*
 * Fills one home-screen tile from a row item that is either a song or a task. It shows title,
 * artist, difficulty, a licensed marker and, for songs, a cover loaded by URL. Populate chooses
 * the path by item type, sets the button's single click listener, and records the identifier and
 * type that the listener later reports. A click first starts the song or task, then calls the
 * row's selection handler with that identifier, that type and the tile's sibling index. The
 * injected shop manager is only passed on when a song is played, so injection has to happen before
 * the first click.
 */
using System;
using Zenject;
using UnityEngine;
using UnityEngine.UI;
using Privaren.Models;
using Analysis;

public class HomeContentItem : MonoBehaviour
{
    /// <summary>
    /// Shown above the artist only for licensed songs; unlicensed songs and plain tasks get an
    /// empty string instead.
    /// </summary>
    private const string LicensedArtistIntro = "MADE FAMOUS BY";
    private const string SongPlaySource = "Home Screen";

    [SerializeField]
    private Text title;

    [SerializeField]
    private Text artist;

    [SerializeField]
    private RawImage cover;

    [SerializeField]
    private Button button;

    [SerializeField]
    private LevelDisplayBaseController difficulty;

    [SerializeField]
    private Text licensedArtistIntro;

    [SerializeField]
    private GameObject premiumPlusIcon;

    public HomeContentRowItem CollectionItem { get; private set; }

    /// <summary>
    /// Set by Populate and called on every click after the item starts playing, so it must be
    /// non-null before the button is used.
    /// </summary>
    private HomeContentRow.ItemSelectedHandler selectionHandler;

    private NewHomeMenuPage.ContentType itemType;

    private NewHomeMenuPage.ContentIdentifier itemId;
    private fWQaNPB shopManager;

    [Inject]
    public void Initialize(fWQaNPB shopManager) {
        this.shopManager = shopManager;
    }

    public void Populate(HomeContentRowItem item, HomeContentRow.ItemSelectedHandler selectionHandler)
    {
        CollectionItem = item;
        this.selectionHandler = selectionHandler;
        // Item types other than Song and Task fall through with no display, no click listener and
        // no identifier.
        switch (item.Type)
        {
            case HomeContentRowItem.ContentType.Song:
                PopulateSong(item.SongDetails);
                itemType = NewHomeMenuPage.ContentType.Song;
                itemId = new NewHomeMenuPage.ContentIdentifier(songId: item.SongDetails.SongId);
                break;
            case HomeContentRowItem.ContentType.Task:
                // PopulateTask runs before the null check because it handles a failed parse by
                // destroying the tile; the return then leaves itemType and itemId unset for a tile
                // that is going away.
                var taskDetails = Task.ParseTask(item.TaskDetails);
                PopulateTask(taskDetails);
                if(taskDetails == null) {
                    return;
                }
                itemType = NewHomeMenuPage.ContentType.Task;
                itemId = new NewHomeMenuPage.ContentIdentifier(
                    songId: item.SongDetails != null ? item.SongDetails.SongId : null,//we have song idnumber for song missions
                    taskId: taskDetails.Id,
                    missionId: taskDetails.ParentMission != null ? taskDetails.ParentMission.Id : null); //can be null for song play
                break;
        }
    }

    private static void PlayTask(Task taskDetails)
    {
        // Fix-and-practice lessons start directly through the helper; every other task kind opens
        // the task menu page.
        var fixAndPracticeLesson = taskDetails as FixAndPracticeLesson;
        if (fixAndPracticeLesson != null)
        {
            ChallengeStatusHelper.PlayFixAndPracticeLesson(fixAndPracticeLesson);
        }
        else
        {
            TaskMenuPage.Show(taskDetails);
        }
    }

    private void PlaySong(Song song, string source)
    {
        ChallengeStatusHelper.PlaySong(song, source, "Home", shopManager);
    }

    private void PopulateSong(Song song)
    {
        ShowSongDetails(song);
        SetupOnClickListener(() => PlaySong(song, SongPlaySource));
    }

    private void ShowSongDetails(Song song)
    {
        title.text = song.Title;
        artist.text = song.Artist;
        difficulty.Reset(song.Level);
        ShowLicensedElements(song.SongMeta.IsLicensed);
        // With no thumbnail URL the cover is left as it was.
        if(!string.IsNullOrEmpty(song.ThumbnailUrl)) {
            ProfileImageLoader.LoadImage(song.ThumbnailUrl, true, SetCover);
        }
    }

    private void PopulateTask(Task taskDetails)
    {
        if (taskDetails == null)
        {
            Destroy(this.gameObject);
            return;
        }

        // A song task shows its song's details, including licensing; other tasks show only title
        // and level, with the artist cleared and the licensed marker hidden.
        var lesson = taskDetails as SongTask;
        if (lesson != null)
        {
            ShowSongDetails(lesson.SongData);
        }
        else
        {
            title.text = taskDetails.Title;
            artist.text = string.Empty;
            difficulty.Reset(taskDetails.Level);
            ShowLicensedElements(false);
        }
        SetupOnClickListener(() => PlayTask(taskDetails));
    }

    private void ShowLicensedElements(bool isLicensed)
    {
        premiumPlusIcon.SetActive(isLicensed);
        licensedArtistIntro.text = isLicensed ? LicensedArtistIntro : string.Empty;
    }

    private void SetCover(Texture2D cover)
    {
        // Unity's overloaded equality makes this true once the component has been destroyed, so a
        // cover that arrives after the tile is gone is dropped.
        if (this == null)
            return;
        
        if (!cover.IsValid())
            return;

		// The container grows along the image's longer axis and never shrinks: a 200x100 cover
		// gives ratio 2 and doubles the width, a 100x200 cover gives 0.5 and doubles the height,
		// and a square one leaves the container alone.
		float ratio = cover.width / (float)cover.height;

		// Resize the container to fit the cover
		RectTransform transform = this.cover.transform as RectTransform;
		if (ratio > 1f)
			transform.SetWidth(transform.GetWidth() * ratio);
		else if (ratio < 1f)
			transform.SetHeight(transform.GetHeight() / ratio);

		// White removes any tint so the texture shows in its own colors.
		this.cover.color = Color.white;
		this.cover.texture = cover;
    }

    private void SetupOnClickListener(Action action)
    {
        // Clearing first keeps a reused tile from stacking listeners across repeated Populate
        // calls.
        button.onClick.RemoveAllListeners();
		button.onClick.AddListener(() => {
            action();
            // The handler runs after the action and reads itemId and itemType at click time, so it
            // reports whatever the last Populate stored.
            selectionHandler(itemId, itemType, transform.GetSiblingIndex());
        });
    }
}
