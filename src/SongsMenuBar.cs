/*
 * Drives the songs screen's top bar, which holds a search field, a filter button, a page toggle
 * and a create-content button. A non-empty phrase switches the bar into search mode: the toggle
 * and create button are hidden, and the cancel and filter buttons are shown. Clearing the phrase
 * reverts this and resets the list's search. The phrase is passed to the song page after a short
 * delay, or after the filter panel returns through UpdateFilters. A static per-instrument cache of
 * public song counts feeds the placeholder text, and a first-time guide is shown once the page is
 * ready.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SongsMenuBar : CustomMenuBar
{
	private const float FadeInDuration = 0.3f;
	private const float FadeOutDuration = 0.1f;
	private const int OutPositionX = 100;
	/// <summary>
	/// Shared by every instance. A missing key means the count has not been fetched, while a null
	/// value means it was fetched and was zero.
	/// </summary>
	private static Dictionary<Instrument, int?> publicSongCountsOnInstruments = new Dictionary<Instrument, int?>();
	private const float AnimationDuration = 0.15f;
	private const float SearchPhraseUpdateDelay = 0.1f;
	private const float GuideUpdateDelay = 0.2f;
	/// <summary>
	/// Static, so only the first Start in a run is forced to fetch. Later, a fetch happens only
	/// when the current instrument has no positive count stored.
	/// </summary>
	private static bool isSongCountChecked;

	[SerializeField]
	private NativeEditBox inputField;

	[SerializeField]
	private Text inputFieldPlaceHolder;

	[SerializeField]
	private GameObject fieldSeparator;

	[SerializeField]
	private ButtonHighlighter searchButtonHighlight;

	[SerializeField]
	private Button filterButton;

	[SerializeField]
	private SongPageToggle songPageToggle;

	[SerializeField]
	private Button searchCancelButton;

	[SerializeField]
	private GameObject createContentButton;

	public ButtonHighlighter FilterButtonHighlight;

	private FilteredSongListView filteredSongListView;

	private bool isSearchActive;

	private bool isGuideShown;

	public static SongsMenuBar Instance { get; private set; }

	private bool IsNoPublicSongCountOnInstrument
	{
		get
		{
			int? value = null;
			publicSongCountsOnInstruments.TryGetValue(ProfileManager.CurrentInstrument, out value);
			// True both when the instrument has no entry and when its stored count is null.
			return !value.HasValue;
		}
	}

	protected override void Awake()
	{
		base.Awake();
		Instance = this;
		if (PrivarenSettings.IsFirstTimeSongsEntry)
		{
			isGuideShown = true;
		}
	}

	/// <summary>
	/// If search is on, or the toggle shows a page other than the current one, only the toggle is
	/// realigned to the current page. Otherwise the bar returns to Home and turns search and
	/// filtering off.
	/// </summary>
	protected override void FireCallback()
	{
		if (isSearchActive || SongMenuPage.CurrentPage != songPageToggle.GetActivePage())
		{
			Reset(SongMenuPage.CurrentPage);
		}
		else
		{
			SongMenuPage.Show(SongPageType.Home);
			SetSearchActive(false);
			SetFilteringActive(false);
		}
	}

	private void Start()
	{
		if (IsNoPublicSongCountOnInstrument || !isSongCountChecked)
		{
			YmApiDataModelsQueries.PublicSongCount(delegate(int count)
			{
				// The reply can arrive after this object is destroyed, and Unity's equality
				// override reports a destroyed object as null.
				if (this == null)
				{
					return;
				}

				publicSongCountsOnInstruments[ProfileManager.CurrentInstrument] = ((count > 0) ? new int?(count) : null);
				isSongCountChecked = true;
				InsertPublicSongCountToPlaceholderText();
			});
		}
		else
		{
			InsertPublicSongCountToPlaceholderText();
		}
	}

	public static void ShowContentCreationMenu()
	{
		SimpleMenuPage<CreateContentMenuPage>.Show();
	}

	public void OnAddSongClick()
	{
		ShowContentCreationMenu();
	}

	public void OnSongPageToggle()
	{
		songPageToggle.OnToggle();
	}

	public void Reset(SongPageType page)
	{
		songPageToggle.Reset(page);
	}

	public void SetSearchActive(bool active)
	{
		// OnSearchPhraseChanged calls this on every edit. The early return stops repeated calls
		// from refocusing the field or resetting the list search each time.
		if (isSearchActive == active)
		{
			return;
		}

		isSearchActive = active;
		searchCancelButton.gameObject.SetActive(active);
		searchButtonHighlight.Highlight(active);
		songPageToggle.gameObject.SetActive(!active);
		createContentButton.gameObject.SetActive(!active);
		if (!active)
		{
			inputField.text = string.Empty;
			MenuPage<SongMenuPage>.Instance.SongListView.ResetSearch(false);
			InsertPublicSongCountToPlaceholderText();
		}
		else
		{
			inputField.SetFocus(true);
		}
		// Filtering follows the search state, so ending a search also hides the filter panel.
		SetFilteringActive(active);
	}

	public void SetFilteringActive(bool active)
	{
		filterButton.gameObject.SetActive(active);
		if (!active)
		{
			MenuPage<SongMenuPage>.Instance.SongFilterPanel.Hide();
		}
	}

	public virtual void OnSearchPhraseChanged(string phrase)
	{
		SetSearchActive(!string.IsNullOrEmpty(phrase));
	}

	public virtual void OnSearchPhraseEndEdit()
	{
		// After 0.1 s, if the filter page is visible, the phrase is not applied here.
		// UpdateFilters applies it instead when the panel reports back.
		CoroutineExtensions.SafelyStartDelayedCoroutine(this, 0.1f, delegate
		{
			if (!InterpolatedMenuPage<SongFilterMenuPage>.Visible.Value)
			{
				RefreshSearchPhrase();
			}
		});
	}

	public void ShowFilters()
	{
		filteredSongListView = MenuPage<SongMenuPage>.Instance.SongListView;
		SongFilterMenuPage.Show(filteredSongListView, UpdateFilters);
	}

	public void OnSearchPressed()
	{
		if (isSearchActive)
		{
			OnSearchPhraseEndEdit();
		}
		else
		{
			inputField.SetFocus(true);
		}
	}

	private void RefreshSearchPhrase()
	{
		inputField.SetFocus(false);
		MenuPage<SongMenuPage>.Instance.SetSearchPhrase(inputField.text);
	}

	private void UpdateFilters(MinMaxSlider levelSlider, int? ratingLevel, List<SongFilterOption> songTypes, List<SongFilterOption> backingTracks)
	{
		filteredSongListView.SetLevelFilter(levelSlider.Min, levelSlider.Max, false);
		// A rating of 0 or less is passed as no rating (null).
		filteredSongListView.SetRatingLevel((ratingLevel.HasValue && ratingLevel.Value > 0) ? ratingLevel : null, false);
		filteredSongListView.SetSongTypeFilters(songTypes, false);
		filteredSongListView.SetBackingTrackFilters(backingTracks, false);
		RefreshSearchPhrase();
		// Each setter above gets false, and the list is reloaded once here, after the phrase is
		// set.
		filteredSongListView.Reload();
		FilterButtonHighlight.Highlight(filteredSongListView.IsFilterSelected);
	}

	private void ShowSongsGuide()
	{
		List<GuideStep> guideSteps = new List<GuideStep>();
		GameObject collectionItemForGuide = MenuPage<SongMenuPage>.Instance.GetCollectionItemForGuide();
		guideSteps.Add(new GuideStep("Use the search to find your favourite songs.", inputField.gameObject));
		// The collections step is added only when the page has a collection item. The other three
		// steps are always included.
		if (collectionItemForGuide != null)
		{
			guideSteps.Add(new GuideStep("Check out the collections to discover the most popular songs in Privaren.", collectionItemForGuide));
		}
		guideSteps.Add(new GuideStep("Add your own songs by clicking on the plus icon.", createContentButton.gameObject));
		guideSteps.Add(new GuideStep("Switch this toggle to \"My\" to see your songs, collections, favorites, and more.", songPageToggle.gameObject));
		SongsGuideMenuPage.Show(guideSteps);
		PrivarenSettings.IsFirstTimeSongsEntry = false;
	}

	private void InsertPublicSongCountToPlaceholderText()
	{
		int? value = null;
		if (publicSongCountsOnInstruments.TryGetValue(ProfileManager.CurrentInstrument, out value))
		{
			inputFieldPlaceHolder.text = string.Format("Search from {0} songs by artist, title or user name", value);
		}
		else
		{
			inputFieldPlaceHolder.text = string.Format("Search for songs by artist, title or user name");
		}
	}

	private void Update()
	{
		if (inputField.InputField.isFocused)
		{
			MenuPage<SongMenuPage>.Instance.SongFilterPanel.Hide();
		}
		// While the flag is set, a new delayed check starts every frame. The first check to find
		// the page loaded, search inactive and a collection item present clears the flag, so the
		// later checks skip and the guide appears once.
		if (isGuideShown)
		{
			StartCoroutine(ShowSongsGuideDelayed());
		}
	}

	private IEnumerator ShowSongsGuideDelayed()
	{
		yield return new WaitForSeconds(0.2f);
		if (isGuideShown && !SongMenuPage.IsLoading() && !isSearchActive && MenuPage<SongMenuPage>.Instance.GetCollectionItemForGuide() != null)
		{
			isGuideShown = false;
			ShowSongsGuide();
		}
	}
}
