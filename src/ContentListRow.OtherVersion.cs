/*
 * Renders one paged-list row for a song, task or YouTube video and routes the row's buttons to
 * playing, rating, deleting or importing that content. Initialize stores the content and resets
 * the per-row options. Populate then dispatches on the runtime type to a type-specific method that
 * shows, hides and fills the shared display widgets. The action handlers read the same
 * ContentData, and OnContentDataSelection, when set, replaces the default play behaviour. Edit
 * mode swaps the more button for an animated delete button, whose confirmation removes the song
 * from the open collection and hides the row on success.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class ContentListRow : PagedListRow<IContentData> {

	/// <summary>
	/// Punch amount applied to the delete button's x and y scale each time edit mode turns on.
	/// </summary>
	private const float DeleteButtonTweenSize = 0.5f;
	private const float DeleteButtonTweenDuration = 0.3f;

	private const string YouTubeImportMessage = "It looks like we don't have this song in our library yet.\nWould you like to add the song from YouTube?";
	
	public RawImage ThumbnailImage;
	public Texture2D DefaultThumbnail;
	public Text Title;
	public Text Artist;
	public Text UserName;
	public AccumulatingLevelDisplayController Difficulty;
	public BackingTrackTypeDisplay BackingTrackTypeDisplay;
	public PlayCountDisplay PlayCountDisplay;
	public ColoredNumberDisplay ScoreDisplay;
	public StarCountDisplay StarDisplay;
	public RatingDisplay RatingDisplay;
	public PublicProfileAccessControl OwnerButton;

	[SerializeField]
	private List<ContentTagDisplay> contentTags;
	[SerializeField]
	private GameObject moreButton;
	[SerializeField]
	private GameObject deleteButton;
	[SerializeField]
	private GameObject videoControls;

	/// <summary>
	/// Runtime-only and reset to false by every Initialize, so callers must set it after
	/// initializing the row.
	/// </summary>
	[NonSerialized]
	public bool InPublicProfile;
	/// <summary>
	/// When set, OnPlaySelected hands the content here instead of playing it; every Initialize
	/// clears it.
	/// </summary>
	[NonSerialized]
	public Action<IContentData> OnContentDataSelection;

	private ReactiveProperty<IContentData> contentDataProperty;
	private IShopManager shopManager;
	private bool isInEditMode;

	public IContentData ContentData { get { return contentDataProperty.Value; } }

	[Inject]
	public void Initialize(IShopManager shopManager) {
		this.shopManager = shopManager;
	}

	/// <summary>
	/// The setter always reapplies button visibility, even for an unchanged value, so setting true
	/// again replays the delete button animation.
	/// </summary>
	public bool IsInEditMode {
		get {
			return isInEditMode;
		}
		set {
			isInEditMode = value;
			UpdateEditMode();
		}
	}

	/// <summary>
	/// In search mode play counts are shortened, stars are hidden and non-user songs hide the
	/// backing track icon.
	/// </summary>
	private bool IsInSearchMode {
		get {
			return MenuPage<TopSearchMenuPage>.IsTopmost();
		}
	}

	private void Awake() {
		contentDataProperty = new ReactiveProperty<IContentData>(Populate);
	}

	private void OnDestroy() {
		contentDataProperty.Value = null;
	}

	public override void Initialize(IContentData data) {
		contentDataProperty.Value = data;
		// Resets options to their defaults so values set for earlier content don't carry over;
		// setting IsInEditMode false also turns the more button on, which the populate methods may
		// turn off again.
		InPublicProfile = false;
		OnContentDataSelection = null;
		IsInEditMode = false;

		Populate();
	}

	protected virtual void Populate() {
		if (ContentData == null) {
			return;
		}

		if (ContentData is SongData) {
			PopulateSongData((SongData)ContentData);
		} else if (ContentData is TaskData) {
			PopulateTaskData((TaskData)ContentData);
		} else if (ContentData is IYouTubeVideoData) {
			PopulateYouTubeVideoData((IYouTubeVideoData)ContentData);
		}

		// Runs after the type-specific methods, so a dummy profile keeps the more button hidden
		// even though the edit-mode reset turned it on.
		if (ProfileManager.Instance.IsDummyProfile) {
			moreButton.SetActive(false);
		}
	}

	private void PopulateSongData(SongData songData) {
		DownloadThumbnailImage(songData);
		UpdateBackingTrackDisplay();

		Title.text = songData.Title.GetYouTubeTitleWithoutArtistName(false);
		Artist.text = songData.Artist.FormatArtistName(songData.SongMeta.IsLicensed);
		Artist.gameObject.SetActive(true);
		UserName.text = songData.OwnerUserName;
		if (RatingDisplay != null) {
			RatingDisplay.gameObject.SetActive(true);
			RatingDisplay.Initialize(songData);
		}
		OwnerButton.Initialize(songData.OwnerData, AnalyticsReport.ProfilePopupTrigger.SongList, null, PublicProfileAccessControl.ActionWhenPopupOpens.DeactivateGameObject, false);
		PlayCountDisplay.gameObject.SetActive(true);
		PlayCountDisplay.IsShortened = IsInSearchMode;
		// Shows the larger of the two counts, e.g. a simple count of 120 and a full count of 95
		// display 120.
		PlayCountDisplay.Value = Math.Max(songData.SongMeta.SimplePlayCount, songData.SongMeta.PlayCount);
		if (ProfileManager.CurrentInstrument == Instrument.Voice) {
			Difficulty.Hide();
		} else {
			Difficulty.gameObject.SetActive(true);
			// Negative levels clamp to zero, e.g. -1 displays as 0.
			Difficulty.Reset(Math.Max(songData.Level, 0), true);
		}

		PopulateSongStars(songData);

		if (videoControls != null) {
			videoControls.SetActive(false);
		}

		UpdateContentTags();
	}

	private void PopulateSongStars(SongData songData) {
		// Otherwise the star count is looked up by song id and part count.
		if (IsInSearchMode) {
			StarDisplay.gameObject.SetActive(false);
			return;
		}

		StarDisplay.gameObject.SetActive(true);
		StarDisplay.Populate(SongScoreManager.GetStarCount(songData.SongId, songData.AuxData.PartCount));
	}

	/// <summary>
	/// Tasks show no artist, owner, play count, stars or more button; rating and level still show.
	/// </summary>
	private void PopulateTaskData(TaskData task) {
		UpdateBackingTrackDisplay();

		Title.text = task.Title;
		Artist.gameObject.SetActive(false);
		if (RatingDisplay != null) {
			RatingDisplay.gameObject.SetActive(true);
			RatingDisplay.Initialize(task);
		}
		OwnerButton.gameObject.SetActive(false);
		PlayCountDisplay.gameObject.SetActive(false);
		if (ProfileManager.CurrentInstrument == Instrument.Voice) {
			Difficulty.Hide();
		} else {
			Difficulty.gameObject.SetActive(true);
			Difficulty.Reset(Math.Max(task.Level, 0), true);
		}

		moreButton.SetActive(false);
		StarDisplay.gameObject.SetActive(false);

		if (videoControls != null) {
			videoControls.SetActive(false);
		}

		UpdateContentTags();
	}

	private void PopulateYouTubeVideoData(IYouTubeVideoData videoData) {
		UpdateBackingTrackDisplay();

		Title.text = videoData.Title;
		// For videos the artist line holds the relative publish date, e.g. "3 days ago".
		Artist.text = GetVideoDate(videoData.PublishedAt);
		OwnerButton.gameObject.SetActive(false);
		if (videoData.ViewCount.HasValue) {
			PlayCountDisplay.gameObject.SetActive(true);
			PlayCountDisplay.Value = videoData.ViewCount.Value;
		} else {
			PlayCountDisplay.gameObject.SetActive(false);
		}
		if (RatingDisplay != null) {
			RatingDisplay.gameObject.SetActive(false);
		}
		if (ProfileManager.CurrentInstrument == Instrument.Voice) {
			Difficulty.Hide();
		} else {
			Difficulty.gameObject.SetActive(true);
			// Videos carry no level, so the difficulty widget is shown faded instead of reset to a
			// value.
			Difficulty.Fade();
		}
		StarDisplay.gameObject.SetActive(false);

		moreButton.SetActive(false);

		if (videoControls != null) {
			videoControls.SetActive(true);
		}

		UpdateContentTags();
	}

	public virtual void OnPlaySelected() {
		// A caller's callback takes priority over the built-in handling for every content type.
		if (OnContentDataSelection != null) {
			OnContentDataSelection.Invoke(ContentData);
		} else if (ContentData is SongData) {
			PlaySong((SongData)ContentData);
		} else if (ContentData is TaskData) {
			PlayTask((TaskData)ContentData);
		} else if (ContentData is IYouTubeVideoData) {
			// Dummy profiles are sent to account creation with OnPlaySelected passed along, and no
			// analytics event or import popup is shown.
			if (ProfileManager.Instance.IsDummyProfile) {
				GoogleAnalyticsTracker.WhoPlaysDefaultSongs("Song Search Results");
				AuthSignUpMenuBase<CreateAccountMenuPage>.Show(OnPlaySelected);
				return;
			}
			SendYouTubeAnalyticsEvent((IYouTubeVideoData)ContentData);
			// The popup has a single OK button; the choice is handled in OnImportCallback.
			GenericChoicePopup.Show("Add from YouTube", YouTubeImportMessage, new string[] { "OK" }, new Action<int?>(OnImportCallback), false);
		}
	}

	private void OnImportCallback(int? index) {
		// Any index with a value continues, so only a null result stops the import; the configured
		// choices mode is cast to the popup's option type.
		if (index.HasValue) {
			YouTubeTranscriptionLevelMenuPage.Show(
				(TranscriptionErrorPopup.OptionTypes)TranscriptionSettings.Instance.YouTubeTranscriptionChoicesMode.Value,
				(IYouTubeVideoData)ContentData
			);
		}
	}

	private void SendYouTubeAnalyticsEvent(IYouTubeVideoData youTubeData) {
		GoogleAnalyticsTracker.YouTube.ScoreScreenViewed(youTubeData.VideoId, youTubeData.Title);
	}

	private void PlaySong(SongData song) {
		var originTag = InPublicProfile ? "Public Profile" : "Song List";
		// A song for another instrument is opened through a SongSelectLink instead of being
		// launched here.
		if (song.Instrument != ProfileManager.CurrentInstrument) {
			var songSelectManager = new SongSelectLink(song.SongId, originTag);
			songSelectManager.Follow();
			return;
		}

		var isYouTubeIssueSong = SongDataManager.IsUnsupportedYouTubeSong(song);
		var isAllowedToPlaySong = SongDataManager.IsUserAllowedToPlaySong(song);

		// The unsupported YouTube check comes first, so such a song shows the error popup even if
		// the user may play it.
		if (isYouTubeIssueSong) {
			TranscriptionErrorPopup.Show();
		} else if (isAllowedToPlaySong) {
			SongLauncher.Launch(song, originTag, InPublicProfile);
		} else if (song.SongMeta.IsLicensed) {
			LicensedPremiumMenuPage.Show((didPurchase) => {
				// Permission is checked again after purchase, so the song launches only when the
				// purchase actually unlocked it.
				if (didPurchase && SongDataManager.IsUserAllowedToPlaySong(song)) {
					SongLauncher.Launch(song, originTag, InPublicProfile);
				}
			}, null, null, null, "LicensedSongInSearch", LicensedPremiumMenuPage.AudienceModes.UNLOCK);
		} else {
			// Non-licensed songs the user can't play lead to the shop upsell.
			shopManager.ShowUpsellMenu(true, null, null, null, null, null);
		}
	}

	private string GetVideoDate(DateTime? dateTime) {
		if (!dateTime.HasValue) {
			return string.Empty;
		}

		// Age is measured against local time, with years as 365 days and months as 31, truncated:
		// 400 days gives "1 year ago", 365 days gives 365/31 = "11 months ago", 0 days 5 hours
		// gives "5 hours ago", and under an hour or a future date gives "Just now".
		var time = DateTime.Now.Subtract(dateTime.Value);
		int count;
		string timeType;
		if (time.Days > 365) {
			count = time.Days / 365;
			timeType = "year";
		} else if (time.Days > 31) {
			count = time.Days / 31;
			timeType = "month";
		} else if (time.Days > 0) {
			count = time.Days;
			timeType = "day";
		} else if (time.Hours > 0) {
			count = time.Hours;
			timeType = "hour";
		} else {
			return "Just now";
		}

		// Exactly one takes the singular, e.g. "1 day ago"; other counts add "s".
		if (count == 1) {
			return count + " " + timeType + " ago";
		}

		return count + " " + timeType + "s ago";
	}

	private void PlayTask(TaskData task) {
		TaskMenuPage.Show(task);
	}

	private void UpdateContentTags() {
		// Each tag is shown only for song content whose matching flag is set; tasks and videos
		// hide all tags.
		foreach (var contentTag in contentTags) {
			contentTag.gameObject.SetActive(ContentData is SongData && IsContentTagEnabledForSong(contentTag.TagType, (SongData) ContentData));
		}
	}

	private bool IsContentTagEnabledForSong(TagTypes contentTag, SongData song) {
		switch (contentTag) {
			case TagTypes.Capo:
				return song.IsCapoSong();
			case TagTypes.Alt:
				return song.IsAlternateGuitarSong();
			case TagTypes.PremiumPlus:
				return song.SongMeta.IsLicensed;
			// Tag types without a case stay hidden.
			default:
				return false;
		}
	}

	private void UpdateBackingTrackDisplay() {
		// Called only from the populate methods, so the final branch always holds a SongData.
		if (ContentData is TaskData) {
			BackingTrackTypeDisplay.gameObject.SetActive(false);
		} else if (ContentData is IYouTubeVideoData) {
			BackingTrackTypeDisplay.gameObject.SetActive(true);
			BackingTrackTypeDisplay.SetImageTypeByAudioLink(AudioLink.AudioUrlType.YouTube);
		} else {
			var song = (SongData)ContentData;
			// In search mode only user songs show the icon, and a song without an audio link hides
			// it too.
			if (IsInSearchMode && !song.IsUserSong) {
				BackingTrackTypeDisplay.gameObject.SetActive(false);
			} else if (song.SongAudioLink == null) {
				BackingTrackTypeDisplay.gameObject.SetActive(false);
			} else {
				BackingTrackTypeDisplay.gameObject.SetActive(true);
				BackingTrackTypeDisplay.SetImageTypeByAudioLink(song.SongAudioLink.AudioUrlType);
			}
		}
	}

	public void OnMoreSelected() {
		// Exact type comparison, so only content whose runtime type is SongData itself opens the
		// popup.
		if (ContentData.GetType() == typeof(SongData)) {
			SongContextPopup.Show(ContentData as SongData);
		}
	}

	public void OnDeleteSelected() {
		GenericChoicePopup.Show("Are you sure?", "Remove " + ContentData.Title + " from the collection?", new string[] { "Yes", "No" }, new Action<int?>((index) => {
			// Index 0 is "Yes"; "No" or a null result leaves the collection untouched.
			if (index == 0) {
				DeleteSongFromCollection();
			}
		}), false);
	}
	
	public void OnRatingSelected() {
		if (ContentData.GetType() == typeof(SongData)) {
			// Users who can't play the song are routed through OnPlaySelected instead of the
			// rating page.
			if(!SongDataManager.IsUserAllowedToPlaySong(ContentData as SongData)) {
				OnPlaySelected();
				return;
			}
			RatingMenuPage.Show(ContentData as SongData, "SongList", null);
		}
	}

	private void DeleteSongFromCollection() {
		if (ContentData.GetType() == typeof(SongData)) {
			// The song is removed from the collection shown by the collection menu page, by its
			// single id.
			var collection = MenuPage<CollectionMenuPage>.Instance.CollectionListView.Collection;
			var songIDs = new string[] { (ContentData as SongData).SongId };

			CollectionManager.RemoveSongs(collection, songIDs, OnSongRemovedFromCollection);
		}
	}

	private void OnSongRemovedFromCollection(bool success) {
		if (!success) {
			GenericErrorPopup.Show("Could not remove the song", null);
		} else {
			// On success this method only hides the row.
			gameObject.SetActive(false);
		}
	}

	private void UpdateEditMode() {
		// The more and delete buttons are mutually exclusive; both are null-checked, so a row may
		// lack either.
		if (moreButton != null) {
			moreButton.SetActive(!isInEditMode);
		}
		if (deleteButton != null) {
			deleteButton.SetActive(isInEditMode);
			if (isInEditMode) {
				// DOTween punch over 0.3 seconds with vibrato 10 and elasticity 1.
				ShortcutExtensions.DOPunchScale(deleteButton.transform, new Vector3(DeleteButtonTweenSize, DeleteButtonTweenSize, 1), DeleteButtonTweenDuration, 10, 1);
			}
		}
	}

	private void DownloadThumbnailImage(SongData song) {
		if (ThumbnailImage == null) {
			return;
		}

		string thumbnailUrl;
		// Fallback order: the song's own URL, else the default for non-user songs, else a genre
		// picked from the tags, else Rock.
		if (!string.IsNullOrEmpty(song.ThumbnailUrl)) {
			thumbnailUrl = song.ThumbnailUrl;
		} else {
			if (!song.IsUserSong) {
				thumbnailUrl = GenreThumbnails.GetDefaultUrl();
			} else if (song.Tags != null && song.Tags.Count > 0) {
				var tag = GenreThumbnails.GetGenreTag(song.Tags);
				thumbnailUrl = GenreThumbnails.GetUrl(tag);
			} else {
				thumbnailUrl = GenreThumbnails.GetUrl(GenreThumbnails.SongGenreTag.Rock);
			}
		}
		
		TextureCache.Load(thumbnailUrl, (Texture2D texture) => {
			// Unity's overloaded equality makes a destroyed row compare equal to null, so a load
			// finishing after destruction is ignored.
			if (this == null) {
				return;
			}
			if (!IsValidTexture(texture)) {
				// An invalid texture is evicted from the cache and the default thumbnail is shown
				// instead.
				TextureCache.Remove(thumbnailUrl);
				ThumbnailImage.color = Color.white;
				ThumbnailImage.texture = DefaultThumbnail;
				return;
			}
			ThumbnailImage.color = Color.white;
			ThumbnailImage.texture = texture;
		}, true);
	}

	/// <summary>
	/// Valid means non-null with positive width and height.
	/// </summary>
	private bool IsValidTexture(Texture2D texture) {
		return (texture != null && texture.height > 0 && texture.width > 0);
	}
}
