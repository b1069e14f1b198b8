/*
 * A pop-up menu of actions for one song: favourite, edit, copy, report, delete, add to a
 * collection and assign. Show creates the shared instance, and ShowInstance stores the song,
 * decides which buttons are visible from ownership, editability, instrument and teacher status,
 * fixes the separator lines and opens the page. Each click handler then acts on the stored
 * SongData and usually closes the popup; copying and deleting run asynchronously behind a waiting
 * screen and finish in callbacks.
 */
using System;
using System.Linq;
using BestHTTP;
using UnityEngine;
using UnityEngine.UI;
using Utilities;
using Zenject;

public class SongContextPopup : AnimatedMenuPage<SongContextPopup>
{
	public Text Heading;
	public GenericContextButton FavoriteButton;
	public GenericContextButton UnfavoriteButton;
	public GenericContextButton EditButton;
	public GenericContextButton CreateCopyButton;
	public GenericContextButton AssignmentButton;
	public GenericContextButton ReportButton;
	public GenericContextButton DeleteButton;
	public GenericContextButton AddToCollectionButton;
	public PublicProfileAccessControl OwnerButton;

	private const string ReportRightInfrigmentUrl = "/copyrightInfrigment.html";

    private GenericContextButton[] buttons;

	public SongData SongData { get; private set; }

	protected override void Awake()
	{
		base.Awake();
		// Collects the buttons under the favourite button's parent; with Unity's default, buttons
		// inactive at this moment are not included.
		buttons = FavoriteButton.transform.parent.GetComponentsInChildren<GenericContextButton>();
	}

	public static void Show(SongData songData)
	{
		CreateInstance();
		Instance.ShowInstance(songData);
	}

	public static void Hide()
	{
		if (Instance != null)
		{
			Instance.Close();
		}
	}

	private void ShowInstance(SongData songData)
	{
		SongData = songData;

		Heading.text = SongData.Title.ToUpper();

		bool isFavorited = SongData.IsFavoriteSong;
		FavoriteButton.gameObject.SetActive(!isFavorited);
		UnfavoriteButton.gameObject.SetActive(isFavorited);

		// Ownership compares the song owner with the current profile's id and governs the delete
		// and report buttons.
		bool isPlayerOwnedSong = SongData.OwnerUserId == SingletonBehaviour<ProfileManager>.Instance.Current.Id;

        bool isCurrentInstrument = SongData.Instrument == ProfileManager.CurrentInstrument;
		
		// Reporting is offered only for user songs owned by someone else.
		ReportButton.gameObject.SetActive(SongData.IsUserSong && !isPlayerOwnedSong);

		DeleteButton.gameObject.SetActive(isPlayerOwnedSong);

		// Community-editable songs can be edited by any string-instrument user on the matching
		// instrument and are never copied; other songs are editable only by their owner.
		if (SongData.IsCommunityEditable)
		{
			EditButton.gameObject.SetActive(PlatformOptions.IsStringInstrumentUser && isCurrentInstrument);
			CreateCopyButton.gameObject.SetActive(false);
		}
		else
		{
			EditButton.gameObject.SetActive(PlatformOptions.IsStringInstrumentUser && SongData.CurrentUserIsOwner && isCurrentInstrument);
			CreateCopyButton.gameObject.SetActive(IsCopyButtonEnabled(SongData) && isCurrentInstrument);
			AddToCollectionButton.gameObject.SetActive(true);
		}
		AddToCollectionButton.gameObject.SetActive(true);
		// Assignment needs a teacher account and an unlicensed song.
		AssignmentButton.gameObject.SetActive(CurrentUser.IsTeacher && !SongData.SongMeta.IsLicensed);

		OwnerButton.Initialize(songData.OwnerData, AnalyticsDataEnum.UIPageId.SongContextMenu, Close, PublicProfileAccessControl.WhenEmpty.DeactivateGameObject, !(bool)UserSettings.Instance.PublicProfile);

		// Each collected button shows its bottom line exactly when it is active; then the last
		// active one drops its line so the list has no trailing separator.
		foreach (var menu in buttons)
		{
			menu.BottomLine.gameObject.SetActive(menu.gameObject.activeSelf);
		}

		// Last throws if none of the collected buttons is active.
		buttons.Last(q => q.gameObject.activeSelf).BottomLine.gameObject.SetActive(false);

		Open();
	}

	public void OnEditClicked()
	{
		Analytics.LogSongContextMenuEdit(SongData);

		if (ShowMessageAndReturnIfUnSupportedYouTubeSong())
		{
			return;
		}

		CoreGameSceneData.LoadSongForUserAction(SongData, false);

		Close();
	}

	public void OnCreateCopyClicked()
	{
		Analytics.LogSongContextMenuCreateCopy(SongData);

		if (ShowMessageAndReturnIfUnSupportedYouTubeSong())
		{
			return;
		}

		// The exercise is loaded before copying; the waiting screen covers the load, and a failure
		// shows an error popup instead of creating the copy.
		var observable = ExerciseDataLoader.GetExercise(SongData);

		GenericWaitingScreen.ShowFor(observable,
			OnOriginalExerciseDataLoaded,
			exception =>
			{
				GenericErrorPopup.Show("Unable to create a copy!");
			}, "Creating a copy...");
	}

	private void OnOriginalExerciseDataLoaded(ExerciseData exerciseData)
	{
		if (this == null)
		{
			// this might be null if the user has already done something and this is hanging around in memory
			return;
		}

		// The copy starts from the original id and audio flag, then gets an owner and metadata;
		// alignment info and the audio link are cloned when present.
		var songCopy = new SongData(SongData.SongId, SongData.ContainsAudio);

		songCopy.ParentSongId = SongData.SongId;
		songCopy.OwnerUserId = SingletonBehaviour<ProfileManager>.Instance.Current.Id;
		songCopy.Type = SongData.Type;
		songCopy.ExerciseTrackId = SongData.ExerciseTrackId;
		// For example, "Blues Riff" becomes "Blues Riff COPY".
		songCopy.Title = SongData.Title + " COPY";
		songCopy.Artist = SongData.Artist;
		songCopy.EFType = SongData.EFType;

		if (SongData.AlignmentMetaDataInfo != null)
		{
			songCopy.AlignmentMetaDataInfo = SongData.AlignmentMetaDataInfo.DeepClone();
		}
		
		songCopy.SongAudioLink = SongData.SongAudioLink != null ? SongData.SongAudioLink.CloneData() : null;
		songCopy.AuxData = SongData.AuxData;
		songCopy.VerifyAndFixAuxData(default(System.Runtime.Serialization.StreamingContext));

		// These overwrite the type copied above and clear the id, so the loader receives a new
		// private user song whose ParentSongId points at the source.
		songCopy.Type = SongData.SongType.PrivarenUserSong;
		songCopy.SongId = null;

		CoreGameSceneData.LoadSongForUserAction(songCopy, true);

		Close();
	}

	public void OnDeleteClicked()
	{
		GenericChoicePopup.Show(
			"Are you sure?",
			"Once you delete the song, it cannot be undone.",
			new[] {"Yes", "No"},
			choiceIndex =>
			{
				// Index 0 is the "Yes" option.
				if (choiceIndex == 0)
				{
					DeleteSong();
				}
			});
	}

	private void DeleteSong()
	{
		var request = new ApiRequest("/songs/user/remove/{id}", HTTPMethods.Post);
		request.AddUrlSegment("id", SongData.SongId);

		// The waiting screen is tied to this object and stopped first in the callback, before
		// success is checked, so it closes on both outcomes.
		GenericWaitingScreen.StartWaiting(gameObject, "Deleting song...");
		request.Execute(r =>
		{
			GenericWaitingScreen.StopWaiting(gameObject);

			if (r.IsSuccess)
			{
				Close();
				// The song list is reloaded only when its page exists.
				if (SongMenuPage.Instance != null)
				{
					SongMenuPage.Instance.ReloadSongPages();
				}
			}
			else
			{
				GenericErrorPopup.Show("Could not delete the song");
			}
		});
	}

	public void OnReportClicked()
	{
		string songReportingLink = WebSettings.WebSiteAddress + ReportRightInfrigmentUrl + "?songid=" + SongData.SongId;
		Utility.OpenInBrowser(songReportingLink);
	}

	public void OnFavoriteClicked()
	{
		SongFavoritator.Favorite(SongData, "Song Context Popup");
		if (SongMenuPage.Instance != null)
		{
			SongMenuPage.Instance.ReloadSongPages();
		}
		Close();
	}

    public void OnAddToCollectionClicked()
    {
        SelectCollectionPage.Show("Add to collection", "Add song", OnCollectionSelectedForSong);
        // The popup closes at once; the callback still reads this instance's SongData later.
        Close();
    }

    private void OnCollectionSelectedForSong(Collection c)
    {
        // A null choice opens the editor for a new collection that will include this song.
        if (c == null)
        {
            EditCollectionPage.Show(new Collection(), SongData);
            return;
        }

        if (SongData == null) return;
        SongCollectionFavoritator.AddToCollection(c, SongData);
    }

	public void OnAssignClicked()
	{
		MassAssignmentForm.Show(SongData);
		Close();
	}

	private bool ShowMessageAndReturnIfUnSupportedYouTubeSong()
	{
		if (SongDataManager.IsUnsupportedYouTubeSong(SongData))
		{
			PlatformOptions.ShowYouTubeSongPlatformNotSupportedMessage();
			// True means the caller must stop, because the platform message has already been
			// shown.
			return true;
		}
		return false;
	}

	private static bool IsCopyButtonEnabled(SongData songData)
	{
		// Copying needs a public song that allows copies and a string-instrument user, and the
		// song must be neither owned by the current user nor licensed.
		return songData.PublicSong && songData.CopyAllowed && PlatformOptions.IsStringInstrumentUser && !(songData.CurrentUserIsOwner || songData.SongMeta.IsLicensed);
	}
}
