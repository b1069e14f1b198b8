/*
 * Full-screen picker that lets the user choose a music genre, or a song tied to one, and hands the
 * choice to a callback. Show stores the inputs on a new instance and loads either the given song
 * list or, when none is given, the server playlist for the current instrument. Both paths fill the
 * serialized tiles and download all cover images together, and the page opens only once the
 * downloads finish. Tile taps update selectedItem for OnContinuePressed. Preview taps stop other
 * tiles' clips, then start or pause the tapped one, and a coroutine feeds progress back to the
 * tiles.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Ui;
using NativeInterop;
using Song.Taskmanager;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Privaren.Networking;
using Privaren.Utilities;
using Privaren.Utilities.UI;

public class GenreSelectionMenuPage : AnimatedMenuPage<GenreSelectionMenuPage>
{
	/// <summary>
	/// Pre-placed tiles that the loaders fill in order; tiles with no playlist genre are hidden.
	/// </summary>
	[SerializeField]
	private List<GenreSelectionItem> items;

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

	private List<SingleTaskSongData> songs;

	private Action<MusicGenreName?> callback;

	private bool isOnboarding;


    /// <summary>
    /// Cover images keyed by genre, added as each download completes and read once all are done;
    /// cleared before each load.
    /// </summary>
    private Dictionary<MusicGenreName, Texture2D> textures = new Dictionary<MusicGenreName, Texture2D>();

    /// <summary>
    /// The selected item
    /// </summary>
    private GenreSelectionItem selectedItem;

    private GenreSelectionItem lastItemPreviewed;

    /// <summary>
    /// Input.multiTouchEnabled as it was when the page was enabled, restored on disable.
    /// </summary>
    private bool isMultiTouchEnabledByDefault;

    private string premiumButtonLabel;

    /// <summary>
    /// Handle for a clip still being set up; it is disposed before a new load and on destroy, so a
    /// clip that arrives late for an earlier tap is not played.
    /// </summary>
    private IDisposable clipLoadProcessHandle;

    private NativeAudioClip activeClip;
    private Coroutine playbackCoroutine;

    public static readonly List<MusicGenreName> GenresForOnboarding = new List<MusicGenreName>
    {
        MusicGenreName.Rock,
        MusicGenreName.Pop,
        MusicGenreName.Country
    };

    public static readonly List<MusicGenreName> GenresForFreeUser = new List<MusicGenreName>
    {
        MusicGenreName.Rock,
        MusicGenreName.Pop,
        MusicGenreName.Country,
        MusicGenreName.None
    };

    private static readonly string DefaultButtonLabel = "Continue";

    public static void Show(Action<MusicGenreName?> callback)
	{
		Show(null, callback, "Continue");
	}

	public static void Show(List<SingleTaskSongData> songs, Action<MusicGenreName?> callback, string premiumButtonLabel, bool onboarding = false)
	{
		PopupManager.ClearPopups();
		GenreSelectionMenuPage genreSelectionMenuPage = CreateInstance();
		genreSelectionMenuPage.songs = songs;
		genreSelectionMenuPage.callback = callback;
		genreSelectionMenuPage.isOnboarding = onboarding;
		genreSelectionMenuPage.premiumButtonLabel = premiumButtonLabel;
		genreSelectionMenuPage.continueButtonLabel.text = DefaultButtonLabel;
		genreSelectionMenuPage.LoadData();
	}

	public static void Hide()
	{
		if (!(Instance == null))
		{
			Instance.Close();
		}
	}

	public override void OnBackPressed()
	{
		StopAllPlayback();
		base.OnBackPressed();
		// A null genre tells the caller that the user backed out without choosing.
		callback(null);
	}

	public void OnContinuePressed()
	{
		StopAllPlayback();
		Close();
		// selectedItem is set by this point, because the continue button only appears after a tile
		// is picked. During onboarding an activation request is also sent for the genre.
		if (AccountController.Instance.InOnboardingMode)
		{
			MusicGenreSelection.SendActivationRequest(selectedItem.Genre);
		}
		callback(selectedItem.Genre);
	}

	public void OnMenuItemSelected(MusicGenreName genre)
	{
		foreach (GenreSelectionItem item in items)
		{
			if (item.gameObject.activeSelf)
			{
				item.SetSelection(item.Genre == genre);
				if (item.Genre == genre)
				{
					selectedItem = item;
					// Example: with premiumButtonLabel 'Upgrade', a Rock tile shows 'Upgrade'
					// while the None tile shows 'Continue'; a null or empty premium label always
					// gives 'Continue'.
					continueButtonLabel.text = ((item.Genre == MusicGenreName.None || string.IsNullOrEmpty(premiumButtonLabel)) ? DefaultButtonLabel : premiumButtonLabel);
					continueButton.SetActive(true);
				}
			}
		}
	}

	public void OnSongPreviewSelected(MusicGenreName genre)
	{
		GenreSelectionItem genreSelectionItem = null;
		foreach (GenreSelectionItem item in items)
		{
			if (!item.gameObject.activeSelf)
			{
				continue;
			}
			// The tapped tile is remembered. Any other active tile still marked playing has its
			// cached clip stopped, and every coroutine on the page, including the progress watch,
			// is stopped.
			if (genre == item.Genre)
			{
				genreSelectionItem = item;
			}
			else if (item.IsPlaying)
			{
				StopClipPlayback(item);
				StopAllCoroutines();
			}
		}
		// Tapping a different tile than last time stops everything and resets progress on every
		// tile before the new one starts.
		if ((bool)lastItemPreviewed && lastItemPreviewed != genreSelectionItem)
		{
			StopAllPlayback();
			NativeAudioPlayer.StopAll();
		}
		lastItemPreviewed = genreSelectionItem;
		// Each tap toggles the tile. One that is not playing loads and starts its clip; one that
		// is playing is paused and keeps its progress bar, since only the watch is stopped.
		bool isPlaying = !genreSelectionItem.IsPlaying;
		if (isPlaying)
		{
			LoadClipAndPlay(genreSelectionItem);
		}
		else
		{
			StopPlaybackWatch();
			PauseClipPlayback(genreSelectionItem);
		}
		genreSelectionItem.IsPlaying = isPlaying;
	}

	private void ShowInstance()
	{
		Open();
		continueButton.SetActive(selectedItem != null);
	}

	private void LoadData()
	{
		if (songs != null)
		{
			PopulateSongData();
		}
		else
		{
			LoadGenreData();
		}
	}

	private void PopulateSongData()
	{
		GenericLoadingScreen.Show();
		if (!isOnboarding)
		{
			headingLabel.text = "Choose song";
			descriptionLabel.text = "Choose one of the songs to learn next";
		}
		textures.Clear();
		List<IObservable<Texture2D>> list = new List<IObservable<Texture2D>>();
		int num = 0;
		// Invalid entries are skipped without using up a tile, so num counts only accepted songs
		// and tile N gets the Nth valid song.
		foreach (SingleTaskSongData taskSongData in songs)
		{
			if (!ValidateTaskSongData(taskSongData))
			{
				continue;
			}
			items[num].Initialize(taskSongData, taskSongData.Genre, OnMenuItemSelected, OnSongPreviewSelected, isOnboarding);
			items[num].SetSelection(isSelected: false);
			items[num].StopPreview();
			// Each download stores its texture under the song's genre as it arrives, unless the
			// page has been destroyed in the meantime.
			list.Add(HTTP.DownloadImage(new BasicRequest(taskSongData.MediumImageUrl)).Do(delegate(Texture2D texture)
			{
				if (this != null)
				{
					textures.Add(taskSongData.Genre, texture);
				}
			}));
			num++;
		}
		// With nothing to download, the page opens at once with no images set.
		if (list.Count > 0)
		{
			// WhenAll waits for every download; a failed download reports an error instead, which
			// closes the page.
			list.WhenAll().DoOnCompleted(OnTexturesLoaded).DoOnError(OnTextureLoadFailed).Subscribe();
		}
		else
		{
			GenericLoadingScreen.Hide();
			ShowInstance();
		}
	}

	private bool ValidateTaskSongData(SingleTaskSongData taskSongData)
	{
		if (taskSongData == null)
		{
			return false;
		}
		if (taskSongData.SongPreviewAudioLink == null)
		{
			return false;
		}
		if (taskSongData.MediumImageUrl == null || string.IsNullOrEmpty(taskSongData.MediumImageUrl))
		{
			return false;
		}
		return true;
	}

	private void OnTexturesLoaded()
	{
		foreach (GenreSelectionItem item in items)
		{
			// Tiles whose genre got no texture receive null and are hidden by SetImage.
			textures.TryGetValue(item.Genre, out var value);
			item.SetImage(value);
		}
		GenericLoadingScreen.Hide();
		ShowInstance();
	}

	private void OnTextureLoadFailed(Exception exception)
	{
		GenericLoadingScreen.Hide();
		// On this path the page closes and an error popup shows, and the callback is not called.
		Close();
		GenericErrorPopup.Show("Error loading content. Please try again later");
	}

	private void LoadGenreData()
	{
		GenericLoadingScreen.Show();
		PlaylistResponse.LoadFor(InstrumentTypeExtensions.LegacyCurrentInstrument, OnDataLoaded);
	}
	private void OnDataLoaded(PlaylistResponse.ResponseData playlistResponse)
	{
		textures.Clear();
		List<IObservable<Texture2D>> list = new List<IObservable<Texture2D>>();
		// A null response counts as a failure; OnBackPressed is handed to the error popup, and it
		// reports null to the caller.
		if (playlistResponse == null)
		{
			GenericLoadingScreen.Hide();
			GenericErrorPopup.Show("An error occurred in loading the song selection - please try again later", OnBackPressed);
			return;
		}
		for (int i = 0; i < items.Count; i++)
		{
			// Tiles beyond the number of returned genres are hidden; for example, 6 tiles and 4
			// genres fill tiles 0 to 3 and hide 4 and 5.
			if (i < playlistResponse.Genres.Count)
			{
				// The genre is copied to a local so the download delegate stores the texture under
				// this iteration's genre and not under a shared loop index.
				MusicGenreName pGenre = playlistResponse.Genres[i].Genre;
                items[i].Initialize(playlistResponse.Genres[i], OnMenuItemSelected, OnSongPreviewSelected);
                items[i].SetSelection(isSelected: false);
                items[i].StopPreview();
                list.Add(HTTP.DownloadImage(new BasicRequest(playlistResponse.Genres[i].ImageUrl)).Do(delegate (Texture2D texture)
                {
					if (this != null)
                    {
                        textures.Add(pGenre, texture);
                    }
                }));
            }
			else
			{
				items[i].gameObject.SetActive(false);
			}
		}
		if (list.Count > 0)
		{
			list.WhenAll().DoOnCompleted(delegate
			{
				OnTexturesLoaded();
			}).DoOnError(OnTextureLoadFailed).Subscribe();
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
		if (base.gameObject == null)
		{
			return;
		}
		foreach (GenreSelectionItem item in items)
		{
			if (item.gameObject != null && item.gameObject.activeSelf && item.IsPlaying)
			{
				item.Progress = progress;
			}
		}
	}

    /// <summary>
    /// Stops the progress watch, the active clip, every active tile's cached clip and all managed
    /// audio. Passing false for resetProgress leaves the bars where they stopped.
    /// </summary>
    private void StopAllPlayback(bool resetProgress = true)
    {
        StopPlaybackWatch();
        if (activeClip != null)
        {
            activeClip.Stop();
        }
        if (!(base.gameObject == null))
        {
            foreach (GenreSelectionItem item in items)
            {
                if (item.gameObject != null && item.gameObject.activeSelf)
                {
                    StopClipPlayback(item);
                    item.IsPlaying = false;
                    if (resetProgress)
                    {
                        item.Progress = 0f;
                    }
                }
            }
        }
        AudioPlaybackManager.StopAll();
    }

    private void LoadClipAndPlay(GenreSelectionItem item)
    {
        Disposable.SafeDispose(ref clipLoadProcessHandle);

        // A cached clip plays at once; otherwise the clip is set up asynchronously and played when
        // it arrives.
        NativeAudioClip loadedNativeClip = NativeAudioPlayer.PrepareCached(item.AudioUrl);

        if (loadedNativeClip == null)
        {
            clipLoadProcessHandle = NativeAudioPlayer.SetupAudio(item.AudioUrl).Subscribe(delegate (NativeAudioClip nativeAudioClip)
            {
                PlayAudioClip(item, nativeAudioClip);
            });
        }
        else
        {
            PlayAudioClip(item, loadedNativeClip);
        }
    }

    private void PlayAudioClip(GenreSelectionItem item, NativeAudioClip nativeClip)
    {
        // If this same clip is already playing, nothing happens and its watch keeps running.
        // Otherwise the clip becomes active and starts, and the old watch is replaced by one for
        // this clip.
        if (!(activeClip == nativeClip) || !activeClip.IsPlaying)
        {
            activeClip = nativeClip;
            nativeClip.Play();
            StopPlaybackWatch();
            playbackCoroutine = StartCoroutine(WaitForAudioToEnd(nativeClip, OnPlaybackFinished, OnPlaybackUpdate));
        }
    }

    private void StopPlaybackWatch()
    {
        if (playbackCoroutine != null)
        {
            StopCoroutine(playbackCoroutine);
            playbackCoroutine = null;
        }
    }

    private void StopClipPlayback(GenreSelectionItem item)
    {
        NativeAudioClip nativeAudioClip = NativeAudioPlayer.PrepareCached(item.AudioUrl);
        if (!(nativeAudioClip == null))
        {
            nativeAudioClip.Stop();
        }
    }

    private void PauseClipPlayback(GenreSelectionItem item)
    {
        NativeAudioClip nativeAudioClip = NativeAudioPlayer.PrepareCached(item.AudioUrl);
        if (!(nativeAudioClip == null))
        {
            nativeAudioClip.Pause();
        }
    }

    private IEnumerator WaitForAudioToEnd(NativeAudioClip nativeClip, Action onPlaybackFinished = null, Action<float> onPlaybackProgress = null)
    {
        yield return null;
        while (!(nativeClip == null) && nativeClip.IsPlaying)
        {
            if (onPlaybackProgress != null)
            {
                // Progress is the fraction played; for example, 15 s into a 30 s clip gives 0.5.
                float progress = (float)(nativeClip.Position.TotalSeconds / nativeClip.Length.TotalSeconds);
                onPlaybackProgress(progress);
            }
            yield return null;
        }
        // The finish callback runs when the clip stops playing or is destroyed, but not when the
        // coroutine itself is stopped.
        if (onPlaybackFinished != null)
        {
            onPlaybackFinished();
        }
    }

    private void OnEnable()
    {
        isMultiTouchEnabledByDefault = Input.multiTouchEnabled;
        Input.multiTouchEnabled = false;
    }

    private void OnDisable()
    {
        Input.multiTouchEnabled = isMultiTouchEnabledByDefault;
    }

    protected override void OnDestroy()
    {
        // Pending clip setup is cancelled and all native audio stops when the page is destroyed.
        Disposable.SafeDispose(ref clipLoadProcessHandle);
        NativeAudioPlayer.StopAll();
        base.OnDestroy();
    }
}
