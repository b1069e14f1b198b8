/*
 * Opens and closes the songs page around a static CurrentPage, which SongListView also reads. Show
 * stores the page type before opening, Open passes it to the menu bars and the list, and Close
 * sets it back to Home. The page also keeps a reference to an open collection page, so that
 * changes made there reload the right list.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class SongMenuPage : TopMenuPage<SongMenuPage> {
	private const float MenuBarResetDelay = .2f;
	private const float MenuBarFadeInDelay = .2f;

	public static SongPageType CurrentPage = SongPageType.Home;

	public SongListView SongListView;
	public SongFilterPanel SongFilterPanel;

	private CollectionMenuPage openCollectionMenuPage;

	public static void Show (SongPageType page) {
		CurrentPage = page;
		TopMenuPage<SongMenuPage>.Show ();
	}

	public static void GoToSongCreator (string option) {
		if (option == null)
			return;
		
		// Only the upload option acts; null and any other value do nothing.
		switch (option) {
			case "upload":
				SongAnalytics.SongCreateClick ();
				BackingTrackMenuPage.Show (null, showTranscriptionOption: true);
				return;
			default:
				return;
		}
	}

	public static void SetOpenCollectionMenuPage (CollectionMenuPage menu) {
		Instance.SetOpenCollectionMenuPageInstance (menu);
	}

	public GameObject GetCollectionItemForGuide () {
		return SongListView.GetCollectionItemForGuide ();
	}

	protected override void Open () {
		base.Open ();
		MenuBar.Instance.ChangeTopMenuFocus (eMenuBarEntry.Songs);
		if (SongsMenuBar.Instance != null) {
			SongsMenuBar.Instance.Reset (CurrentPage);
		}
		Instance.SongListView.Show (CurrentPage);
		// Logged after one second and only if the page is still visible, so a page left within
		// that time is not counted.
		Instance.SafelyStartDelayedCoroutine (1.0f, () => {
			if (TopMenuPage<SongMenuPage>.Visible.Value)
				SongAnalytics.SongsPageAccessed (CurrentPage);
		});
	}

	protected override void Close () {
		base.Close ();
		CurrentPage = SongPageType.Home;
		// Scheduled on the shared CoroutineRunner rather than on this page; after one second it
		// frees unused assets and forces a garbage collection.
		SingletonBehaviour<CoroutineRunner>.Instance.SafelyStartDelayedCoroutine (1.0f, () => {
			Resources.UnloadUnusedAssets ();
			System.GC.Collect ();
		});
	}

	public static bool IsLoading () {
		return Instance.SongListView.IsLoading;
	}

	public void ReloadSongPages () {
		// While a collection page is visible, its list reloads and the open collection page is
		// flagged as changed; otherwise the song list reloads.
		if (MenuPage<CollectionMenuPage>.Visible.Value) {
			if ((MenuPage<CollectionMenuPage>.Instance != null) && (MenuPage<CollectionMenuPage>.Instance.CollectionListView != null))
				MenuPage<CollectionMenuPage>.Instance.CollectionListView.Reload ();
			if (openCollectionMenuPage != null)
				openCollectionMenuPage.IsContentChanged = true;
		} else {
			if (SongListView != null)
				SongListView.Reload ();
		}
	}

	public void SetSearchPhrase (string search) {
		SongListView.SearchPhrase = search;
	}

	public void ShowCollectionSearchResults () {
		CollectionSearchMenuPage.Show (SongListView.SearchPhrase);
	}

	private void SetOpenCollectionMenuPageInstance (CollectionMenuPage menu) {
		openCollectionMenuPage = menu;
		// The listener clears the stored page when it closes and reloads when the collection
		// changed.
		menu.CollectionCloseEvent.AddListener (OnCollectionMenuPageClosed);
	}

	private void Start () {
		// Seeds the list's level range from the filter panel without a reload.
		SongListView.SetLevelFilter (SongFilterPanel.SongLevelFilter.Min, SongFilterPanel.SongLevelFilter.Max, false);
	}

	private void OnCollectionMenuPageClosed (bool collectionChanged) {
		openCollectionMenuPage = null;
		if (collectionChanged)
			ReloadSongPages ();
	}


}
