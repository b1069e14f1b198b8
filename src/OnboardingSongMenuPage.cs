/*
 * Runs a menu page where the user picks a song, or a genre, to learn next, with up to four items
 * that show cover art and play audio previews. The choice is reported through a callback. The
 * static Show stores the task, callback and button label on the singleton instance, then LoadData
 * takes one of two paths: per-genre variants of a SongTask, or genre data fetched from
 * OnboardingSongSelectionService. Both paths download item images in parallel and open the page
 * once all downloads complete, or at once if there are none; a failed download closes the page and
 * shows an error popup. Previews play one clip at a time, and a coroutine polls that clip to drive
 * the progress bars.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

/// <summary>
/// Select initial song to learn page
/// </summary>
public class OnboardingSongMenuPage : AnimatedMenuPage<OnboardingSongMenuPage>
{
    /// <summary>
    /// Shown on the continue button for Genre.None, or when no premium label was supplied.
    /// </summary>
    private static readonly string DefaultButtonLabel = "Continue";

    /// <summary>
    /// Genre order used in task mode; genres without a valid variant are skipped, so an item's
    /// index need not match its genre's position here.
    /// </summary>
    private static readonly List<Genre> GenresForView = new List<Genre>()
    {
        Genre.Rock,
        Genre.Pop,
        Genre.Country,
        Genre.None
    };

    [SerializeField]
    private List<OnboardingSongMenuItem> items;
    [SerializeField]
    private Transform itemParent;
    [SerializeField]
    private Text headingLabel;
    [SerializeField]
    private Text descriptionLabel;
    [SerializeField]
    private GameObject continueButton;
    [SerializeField]
    private Text continueButtonLabel;

    private SongTask songTask;
    private Action<Genre?> callback;
    private OnboardingSongMenuItem selectedItem;
    private OnboardingSongMenuItem lastItemPreviewed;
    /// <summary>
    /// Filled by the image download callbacks and cleared before each load, then read by
    /// OnTexturesLoaded to assign images by genre.
    /// </summary>
    private Dictionary<Genre, Texture2D> textures = new Dictionary<Genre, Texture2D>();
    /// <summary>
    /// Holds the Input.multiTouchEnabled value from OnEnable so OnDisable can restore it.
    /// </summary>
    private bool isMultiTouchEnabledByDefault;
    private string premiumButtonLabel;
    /// <summary>
    /// Pending clip load; it is disposed before a new load and on destroy so a late-arriving clip
    /// cannot start playing.
    /// </summary>
    private IDisposable clipLoadProcessHandle;
    private NativeAudioClip activeClip;
    /// <summary>
    /// Coroutine polling the active clip; kept so it can be stopped before pausing or replacing
    /// playback.
    /// </summary>
    private Coroutine playbackCoroutine;

    public static void Show(Action<Genre?> callback)
    {
        // With no task, LoadData takes the genre path.
        Show(null, callback, DefaultButtonLabel);
    }

    public static void Show(SongTask task, Action<Genre?> callback, string premiumButtonLabel)
    {
        // The instance must exist before its fields are set, and LoadData runs last because it
        // reads songTask.
        LoadingInfoScreen.ShowInfoText();
        MenuPage<OnboardingSongMenuPage>.CreateInstance();
        MenuPage<OnboardingSongMenuPage>.Instance.songTask = task;
        MenuPage<OnboardingSongMenuPage>.Instance.callback = callback;
        MenuPage<OnboardingSongMenuPage>.Instance.premiumButtonLabel = premiumButtonLabel;
        MenuPage <OnboardingSongMenuPage>.Instance.continueButtonLabel.text = DefaultButtonLabel;
        MenuPage<OnboardingSongMenuPage>.Instance.LoadData();
    }

    public static void Hide()
    {
        if (Instance == null)
        {
            return;
        }

        Instance.Close();
    }

    public override void OnBackPressed()
    {
        StopAllPlayback();

        base.OnBackPressed();
        // A null genre tells the caller the user backed out without choosing.
        callback(null);
    }

    public void OnContinuePressed()
    {
        StopAllPlayback();

        // The page closes before the callback runs; selectedItem is set here because the continue
        // button only becomes active once an item is selected.
        Close();

        if (OnboardingManager.InOnboardingMode)
        {
            OnboardingController.TaskSelectionSkipped(selectedItem.Genre);
        }

        callback(selectedItem.Genre);
    }

    public void OnMenuItemSelected(Genre genre)
    {
        foreach (OnboardingSongMenuItem item in items)
        {
            if (!item.gameObject.activeSelf)
            {
                continue;
            }

            // Inactive items are skipped, and every other active item is deselected, so at most
            // one stays selected.
            item.SetSelection(item.Genre == genre);

            if (item.Genre == genre)
            {
                selectedItem = item;
                // For example, with premiumButtonLabel "Upgrade", picking Rock shows "Upgrade"
                // while picking Genre.None shows "Continue".
                continueButtonLabel.text = (item.Genre == Genre.None || string.IsNullOrEmpty(premiumButtonLabel))
                    ? DefaultButtonLabel
                    : premiumButtonLabel;
                continueButton.SetActive(true);
            }
        }
    }

    public void OnSongPreviewSelected(Genre genre)
    {
        // This local shadows the selectedItem field; previewing an item does not change the
        // selection.
        OnboardingSongMenuItem selectedItem = null;
        foreach (OnboardingSongMenuItem item in items)
        {
            if (!item.gameObject.activeSelf)
            {
                continue;
            }

            if (genre == item.Genre)
            {
                selectedItem = item;
            }
            else if(item.IsPlaying)
            {
                // If any other active item is still playing, the request is ignored and nothing
                // changes.
                return;
            }
        }

        if (lastItemPreviewed != null
            && lastItemPreviewed != selectedItem)
        {
            StopAllPlayback();
            MUCAudioController.PauseAudio();
        }

        lastItemPreviewed = selectedItem;

        // Holds the new state: tapping an item that is playing pauses it, and tapping one that is
        // idle starts it.
        bool isPlaying = !selectedItem.IsPlaying;
        if (isPlaying)
        {
            LoadClipAndPlay(selectedItem);
        }
        else
        {
            // The watcher stops before the pause; otherwise it would see the clip stop, call
            // OnPlaybackFinished and reset all progress.
            StopPlaybackWatch();
            PauseClipPlayback(selectedItem);
        }

        selectedItem.IsPlaying = isPlaying;
    }

    private void ShowInstance()
    {
        Open();
        // After a reload the continue button is visible only if an earlier selection still exists.
        continueButton.SetActive(selectedItem != null);
    }

    private void LoadData()
    {
        if (songTask != null)
        {
            LoadTaskData();
        }
        else
        {
            LoadGenreData();
        }
    }

    private void LoadTaskData()
    {
        GenericLoadingScreen.Show(string.Empty, string.Empty, false);
        headingLabel.text = "Choose song";
        descriptionLabel.text = "Choose one of the songs to learn next";

        textures.Clear();
        List<IObservable<Texture2D>> loadTasks = new List<IObservable<Texture2D>>();
        // The index advances only for accepted genres, so valid songs fill the items from the
        // front.
        int i = 0;
        foreach (Genre currentGenre in GenresForView)
        {
            SongTask.GenreVariant task = songTask.GetExercise(currentGenre, true);
            if (task == null)
            {
                continue;
            }

            Song song = SongDataManager.Instance.GetSyllabusSong(task.SongId);
            if (!ValidateTaskSongData(song))
            {
                continue;
            }

            items[i].Initialize(song, currentGenre, OnMenuItemSelected, OnSongPreviewSelected);
            items[i].SetSelection(false);
            items[i].StopPreview();

            var request = Privaren.Networking.HTTP.DownloadImage(new Privaren.Networking.BasicRequest(song.MediumImageUrl), null);
            // The check against this is Unity's destroyed-object test, so a download that finishes
            // after the page is gone does not touch textures.
            loadTasks.Add(request.Do(texture =>
            {
                if (this != null)
                {
                    textures.Add(currentGenre, texture);
                }
            }));

            i++;
        }

        if (loadTasks.Count > 0)
        {
            // Completion opens the page with its images; any error instead closes it and shows a
            // popup.
            loadTasks.WhenAll().DoOnCompleted(OnTexturesLoaded).DoOnError(error => OnTextureLoadFailed(error)).Subscribe();
        }
        else
        {
            GenericLoadingScreen.Hide();
            ShowInstance();
        }
    }

    /// <summary>
    /// A song is usable only if it exists and has both a preview audio link and a medium image URL.
    /// </summary>
    private bool ValidateTaskSongData(Song song)
    {
        if (song == null)
        {
            return false;
        }

        if (song.SongPreviewAudioLink == null)
        {
            return false;
        }

        if (string.IsNullOrEmpty(song.MediumImageUrl))
        {
            return false;
        }

        return true;
    }

    private void OnTexturesLoaded()
    {
        foreach (OnboardingSongMenuItem item in items)
        {
            Texture2D texture;
            // A genre with no downloaded texture leaves the value null, so that item gets a null
            // image.
            textures.TryGetValue(item.Genre, out texture);
            item.SetImage(texture);
        }

        GenericLoadingScreen.Hide();
        ShowInstance();
    }

    private void OnTextureLoadFailed(Exception error)
    {
        GenericLoadingScreen.Hide();
        Close();

        GenericErrorPopup.Show("Error loading content. Please try again later", null);
    }

    private void LoadGenreData()
    {
        GenericLoadingScreen.Show(string.Empty, string.Empty, false);
        // OnDataLoaded is called when the service returns; a null result there means the request
        // failed.
        OnboardingSongSelectionService.GetSongSelectionAsync(ProfileManager.CurrentInstrument, OnDataLoaded);
    }

    private void OnDataLoaded(OnboardingSongSelectionService.OnboardingSongSelectionData data)
    {
        textures.Clear();
        List<IObservable<Texture2D>> loadTasks = new List<IObservable<Texture2D>>();

        if (data == null)
        {
            GenericLoadingScreen.Hide();
            // Dismissing the popup runs OnBackPressed, which closes the page and reports null to
            // the caller.
            GenericErrorPopup.Show("An error occurred in loading the song selection - please try again later", OnBackPressed);
            return;
        }

        // Items beyond the number of returned genres are hidden; genres beyond the number of items
        // are not shown.
        for (int i = 0; i < items.Count; i++)
        {
            if (i < data.Genres.Count)
            {
                Genre currentGenre = data.Genres[i].Genre;

                items[i].Initialize(data.Genres[i], OnMenuItemSelected, OnSongPreviewSelected);
                items[i].SetSelection(false);
                items[i].StopPreview();

                var request = Privaren.Networking.HTTP.DownloadImage(new Privaren.Networking.BasicRequest(data.Genres[i].ImageUrl), null);
                loadTasks.Add(request.Do(texture =>
                {
                    if (this != null)
                    {
                        textures.Add(currentGenre, texture);
                    }
                }));
            }
            else
            {
                items[i].gameObject.SetActive(false);
            }
        }

        if (loadTasks.Count > 0)
        {
            loadTasks.WhenAll().DoOnCompleted(OnTexturesLoaded).DoOnError(error => OnTextureLoadFailed(error)).Subscribe();
        }
        else
        {
            GenericLoadingScreen.Hide();
            ShowInstance();
        }
    }

    private void OnPlaybackFinished()
    {
        StopAllPlayback();
    }

    private void OnPlaybackUpdate(float progress)
    {
        // Polling can outlive the page, so it stops once the GameObject is destroyed.
        if (!gameObject)
        {
            return;
        }

        foreach (OnboardingSongMenuItem item in items)
        {
            if (item.gameObject && item.gameObject.activeSelf && item.IsPlaying)
            {
                // Progress is a fraction from 0 to 1, applied only to the item marked as playing.
                item.Progress = progress;
            }
        }
    }

    private void StopAllPlayback(bool resetProgress = true)
    {
        StopPlaybackWatch();
        if (activeClip != null)
        {
            // The active clip is stopped first, then each active item's cached clip is stopped by
            // its URL.
            activeClip.Stop();
        }

        if (gameObject)
        {
            foreach (OnboardingSongMenuItem item in items)
            {
                if (!item.gameObject || !item.gameObject.activeSelf)
                {
                    continue;
                }

                StopClipPlayback(item);

                item.IsPlaying = false;
                if (resetProgress)
                {
                    item.Progress = 0.0f;
                }
            }
        }

        // Preview state is reset even when the page's GameObject is already destroyed.
        AudioPreviewState.Reset();
    }

    private void LoadClipAndPlay(OnboardingSongMenuItem item)
    {
        // Cancels an earlier pending load so a slower request cannot start its clip after a newer
        // tap.
        Disposable.SafeDispose(ref clipLoadProcessHandle);

        // A clip that is already cached plays at once; otherwise it plays when loading finishes.
        NativeAudioClip clip = NativeAudioClipManager.GetIfLoaded(item.AudioUrl);
        if (clip == null)
        {
            clipLoadProcessHandle = NativeAudioClipManager.Load(item.AudioUrl, null)
                .Subscribe(nativeClip => PlayAudioClip(item, nativeClip));
        }
        else
        {
            PlayAudioClip(item, clip);
        }
    }

    private void PlayAudioClip(OnboardingSongMenuItem item, NativeAudioClip clip)
    {
        // Playback is not restarted when the same clip is already playing.
        if (activeClip == clip && activeClip.IsPlaying)
        {
            return;
        }

        activeClip = clip;

        clip.Play(1f, false, false);
        // Any earlier watcher is replaced so only one coroutine reports progress.
        StopPlaybackWatch();
        playbackCoroutine = StartCoroutine(WaitForAudioToEnd(clip, OnPlaybackFinished, OnPlaybackUpdate));
    }

    private void StopPlaybackWatch()
    {
        if (playbackCoroutine != null)
        {
            StopCoroutine(playbackCoroutine);
            playbackCoroutine = null;
        }
    }

    private void StopClipPlayback(OnboardingSongMenuItem item)
    {
        NativeAudioClip clip = NativeAudioClipManager.GetIfLoaded(item.AudioUrl);
        if (clip == null)
        {
            return;
        }

        clip.Stop();
    }

    private void PauseClipPlayback(OnboardingSongMenuItem item)
    {
        NativeAudioClip clip = NativeAudioClipManager.GetIfLoaded(item.AudioUrl);
        if (clip == null)
        {
            return;
        }

        clip.Pause();
    }

    private IEnumerator WaitForAudioToEnd(NativeAudioClip clip, Action callback = null, Action<float> progress = null)
    {
        while (clip != null && clip.IsPlaying)
        {
            if (progress != null)
            {
                // For example, a position of 15 s in a 30 s clip gives 0.5.
                float value = (float)(clip.Position.TotalSeconds / clip.Length.TotalSeconds);
                progress(value);
            }

            // Polls once per frame until the clip stops or is released.
            yield return null;
        }

        // The callback runs whenever polling ends on its own, whether the clip finished or was
        // stopped elsewhere.
        if (callback != null)
        {
            callback();
        }
    }

    private void OnEnable()
    {
        isMultiTouchEnabledByDefault = Input.multiTouchEnabled;
        // Multi-touch stays off while the page is enabled, so only one touch is handled at a time.
        Input.multiTouchEnabled = false;
    }

    private void OnDisable()
    {
        Input.multiTouchEnabled = isMultiTouchEnabledByDefault;
    }

    protected override void OnDestroy()
    {
        // Cancels a pending clip load and pauses shared audio before the base teardown.
        Disposable.SafeDispose(ref clipLoadProcessHandle);
        MUCAudioController.PauseAudio();
        base.OnDestroy();
    }
}
