/*
 * Menu page that names and uploads a song from the editor. ShowForSong stores the song and its
 * exercise data in static fields before showing the page. Open throws without them and Close
 * clears them, so the page must always be entered through ShowForSong. Saving validates title and
 * artist, then for string-instrument UGC editor users creating a new song first asks the server
 * whether the title and artist pair is reserved. After that, AllowToContinueSaveSong picks the
 * create or modify endpoint, records analytics, fills the request and uploads while a waiting
 * screen is shown. The public and copy switches are stored inverted: on means private, or copying
 * not allowed.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using JsonFx.Json;
using System;
using BestHTTP;
using UniRx;
using Analysis;

public class SongSavePage : SimpleMenuPage<SongSavePage>
{
	private const string MusicXmlExtension = ".xml";
	private const string CompressedMusicXmlExtension = ".mxl";

	[SerializeField] private InputField nameInput;
	[SerializeField] private InputField artistInput;
	[SerializeField] private GameObject trackUrlContainer;
	[SerializeField] private Text trackUrlLabel;
	[SerializeField] private AccumulatingLevelDisplayController difficulty;
	[SerializeField] private Switch publicSearchSwitch;
	[SerializeField] private Switch copySwitch;
	
	private static Song songData = null;
	private static XmlExerciseData exerciseData = null;
	/// <summary>
	/// Input is lowercased before matching, so entries here must be lowercase to ever match.
	/// </summary>
	private static readonly string[] ReservedWords = new string[] { "privaren" };

	protected override void Open()
	{
		// Guards against showing the page without song and exercise data set by ShowForSong.
		if (songData == null || exerciseData == null)
		{
			throw new InvalidOperationException("Use SongSavePage.ShowForSong()");
		}

		base.Open();
		// Disabling editor keyboard input here is paired with re-enabling it in Close.
		EditorUICanvas.SetKeyboardInputEnabled(false);

		Populate();
	}

	protected override void Close()
	{
		EditorUICanvas.SetKeyboardInputEnabled(true);
		// Clearing the static data means a later Open without ShowForSong will throw.
		songData = null;
		exerciseData = null;
		base.Close();
	}

	public static void ShowForSong(Song song, XmlExerciseData a_musicData)
	{
		songData = song;
		exerciseData = a_musicData;
		SimpleMenuPage<SongSavePage>.Show();
	}

	public void OnSaveButtonClicked()
	{
		if (!this.ValidateInput())
		{
			return;
		}
		// Only UGC string-instrument editor users creating a new song, meaning no SongId, go
		// through the server-side reservation check first.
		if(InstrumentUtilities.IsUgcStringInstrumentEditorUser)
		{
			if (IsInSongUpdateMode())
			{		
				AllowToContinueSaveSong();
			}
			else
			{
				SongTitleAndArtistAvailabilityCheck();
			}
		}
		else
		{
			AllowToContinueSaveSong();
		}
	}

	public void GoToSongsList()
	{
		// Close runs first, which clears the static song data, before leaving either the editor or
		// the import preview.
		Close();

		if (EditorUICanvas.IsOpen)
		{
			EditorUICanvas.Instance.ExitEditor();
		}
		else if (MainGameplayController.Instance.InImportPreviewMode)
		{
			MainGameplayController.Instance.ExitMainGameplay();
		}
	}

	/// <summary>
	/// Checks in order: empty, too long, reserved word, and reports only the first failure. With
	/// max 40, a 41-character title fails on length. "Privaren Live" fails on the reserved word.
	/// </summary>
	private static bool ValidateInput(InputField a_inputField, string a_fieldName, Vector2 a_errorIndicatorOffset,
		int a_maxLength)
	{
		if (String.IsNullOrEmpty(a_inputField.text))
		{
			FormValidation.ShowError(a_inputField, a_errorIndicatorOffset, a_fieldName + " missing", true);
			return false;
		}
		if (a_inputField.text.Length > a_maxLength)
		{
			FormValidation.ShowError(a_inputField, a_errorIndicatorOffset, a_fieldName + " cannot be longer than " + a_maxLength + " characters", true);
			return false;
		}

		string foundWord = ValidateReservedWords(a_inputField.text);
		if (foundWord != null)
		{
			FormValidation.ShowError(a_inputField, a_errorIndicatorOffset, "The word '" + foundWord + "' is not allowed", true);
			return false;
		}

		return true;
	}

	private static string ValidateReservedWords(string a_textToValidate)
	{
		for (int i = 0; i < ReservedWords.Length; ++i)
		{
			var word = ReservedWords[i];
			// The match is a case-insensitive substring test, so a reserved word embedded inside a
			// longer word is also rejected.
			if (a_textToValidate.ToLower().Contains(word))
			{
				return word;
			}
		}

		return null;
	}

	private static bool IsInSongUpdateMode()
	{
		// A song that already has a server id is treated as an update rather than a new upload.
		return songData != null && !String.IsNullOrEmpty(songData.SongId);
	}

	private void Populate()
	{
		int level = 0;
		if (songData != null)
		{

			if (!string.IsNullOrEmpty(songData.Title))
			{
				nameInput.text = songData.Title;
			}

			// The song's artist is shown only if the current user owns the song; otherwise the
			// field defaults to the user's own username.
			if(!string.IsNullOrEmpty(songData.Artist)  && songData.CurrentUserIsOwner)
			{
				artistInput.text = songData.Artist;
			}
			else
			{
				artistInput.text = ProfileManager.Instance.Current.Username;
			}
			

			// The switch is inverted: a public song shows the switch off.
			publicSearchSwitch.Value = !songData.PublicSong;
			if (IsInSongUpdateMode())
			{
				copySwitch.Value = !songData.CopyAllowed;
			}
			else
			{
				// New songs start with the switch off, which FillRequestData sends as copy_allowed
				// true.
				copySwitch.Value = false;
			}

			SongAudioLink audioLink = songData.SongAudioLink;
			// The track URL row appears only for a supported external audio link whose URL does
			// not contain the API address.
			if (audioLink != null && audioLink.AudioURL != null && 
				audioLink.AudioUrlType != SongAudioLink.AudioLinkType.Unsupported && 
				audioLink.AudioURL.Contains(VersionGlobals.ApiAddress) == false )
			{
				this.trackUrlContainer.gameObject.SetActive(true);
				this.trackUrlLabel.text = audioLink.AudioURL;
			}
			
			level = songData.Level;
		}
		else
		{
			nameInput.text = string.Empty;
			artistInput.text = string.Empty;
		}

		// Negative song levels are clamped to 0 for the difficulty display.
		difficulty.Reset(Math.Max(level, 0));
	}

	private bool ValidateInput()
	{
		const int maxTitleLength = 40;
		const int maxArtistLength = 40;
		bool isOk = ValidateInput(this.nameInput, "Song title", Vector2.zero, maxTitleLength);
		// The artist check runs before combining with the title result, so both fields show their
		// errors even when the title already failed.
		isOk = ValidateInput(this.artistInput, "Artist name", Vector2.zero, maxArtistLength) && isOk;
		return isOk;
	}


	private void SongTitleAndArtistAvailabilityCheck()
	{
		var request =
			new ApiRequest("/usersongs/check/availability", HTTPMethods.Post, null, true);
		request.AddParameter("artist", artistInput.text);
		request.AddParameter("title", nameInput.text);
		request.AddParameter("instrument", ProfileManager.CurrentInstrument.ApiString());

		request.Execute(OnSaveSongTitleAndArtistAvailabilityCheckDone);
	}

	private void OnSaveSongTitleAndArtistAvailabilityCheckDone(ApiResponse result)
	{
		if (result.IsSuccess)
		{
			bool isReserved = false;
			// A reply without a "reserved" key counts as not reserved and lets saving continue.
			if(result.DataAsDictionary().ContainsKey("reserved"))
			{
				isReserved = (bool)(result.DataAsDictionary()["reserved"]);
			}

			if(isReserved)
			{
				GenericErrorPopup.Show("Could not save song. Song title and artist name combination is already reserved.");
			}
			else
			{
				AllowToContinueSaveSong();
			}
			
		}
		else
		{
			GenericErrorPopup.Show("Could not save the song.");
		}
	}
	
	private void AllowToContinueSaveSong()
	{
		// Connect to API, and send result
		
		ApiRequest request;
		bool isInUpdateMode = false;

		// Users who are not UGC string-instrument editors always post to the create endpoint, even
		// when the song has an id.
		if (InstrumentUtilities.IsUgcStringInstrumentEditorUser)
		{
			if (IsInSongUpdateMode())
			{
				request = new ApiRequest("/usersongs/modify/" + songData.SongId, HTTPMethods.Post, null, true);
				isInUpdateMode = true;
			}
			else
			{
				request = new ApiRequest("/usersongs", HTTPMethods.Post, null, true);
			}
		}
		else
		{
			request = new ApiRequest("/usersongs", HTTPMethods.Post, null, true);
		}
		
		if (isInUpdateMode)
		{
			SongAnalytics.SongSaveUpdateClick(new Dictionary<string, string>
			{
				{"Song Save Click Title", nameInput.text},
				{"Song Save Click Artist", artistInput.text},
				{"Song Save Click Public", (!publicSearchSwitch.Value).ToString()},
			});
		}
		else
		{
			SongAnalytics.SongSaveClick(new Dictionary<string, string>
			{
				{"Song Save Click Title", nameInput.text},
				{"Song Save Click Artist", artistInput.text},
				{"Song Save Click Public", (!publicSearchSwitch.Value).ToString()},
			});
		}

		// The request is fully built before execution, and the waiting screen is stopped by the
		// completion handler.
		FillRequestData(request);
		request.Execute(OnUserSongSavedDone);
		GenericWaitingScreen.StartWaiting(gameObject, "Uploading song...");
	}

	private void FillRequestData(ApiRequest request)
	{
		// MXL songs use the mxl_* fields and .mxl extension; other formats use the gp_* fields and
		// .gp5. For example, title "Song" in MXL sends mxl_fname "Song.mxl".
		bool usingMusicXml = songData.EFType == Song.EditableFormatType.MXL;
		string extensionField = usingMusicXml ? "mxl_fname" : "gp_fname";

		string filename = string.Empty;
		if (string.IsNullOrEmpty(filename))
		{
			filename = nameInput.text + (usingMusicXml ? CompressedMusicXmlExtension : ".gp5");
		}

		if (!string.IsNullOrEmpty(songData.ParentSongId))
		{
			request.AddParameter("parent_song", songData.ParentSongId);
		}
		
		string dataField = usingMusicXml ? "mxl_data" : "gp_data";
		
		if (exerciseData.AlignmentMetaDataInfo != null)
		{
			request.AddParameter("alignment", exerciseData.AlignmentMetaDataInfo.ToDictionary());
		}
		
		// The exercise file bytes are sent base64-encoded in the format-specific data field.
		string base64Content = Convert.ToBase64String(exerciseData.GetFileData());
		
		request.AddParameter(dataField, base64Content);
		
		if(songData.SongMeta != null)
		{
			request.AddParameter("meta", songData.SongMeta.ToRequestDictionary());
		}

		request.AddParameter(extensionField, filename);
		request.AddParameter("title", nameInput.text);
		request.AddParameter("artist", artistInput.text);
		request.AddParameter("description", string.Empty);
		request.AddParameter("gp_track", songData.ExerciseTrackId);
		request.AddParameter("level", songData.Level);
		request.AddParameter("type", (int) TrackType.Tutti);
		request.AddParameter("category", "UserSongs");
		request.AddParameter("instrument", ProfileManager.CurrentInstrument.ApiString());
		// Both switches are negated, so a switch that is on sends false.
		request.AddParameter("public", !publicSearchSwitch.Value);
		request.AddParameter("copy_allowed", !copySwitch.Value);

		if (InstrumentUtilities.IsUgcStringInstrumentEditorUser)
		{
			var audioLink = songData.SongAudioLink;

			// The audio link is attached only for UGC string-instrument editor users when the song
			// has audio of a supported type. The type name is lowercased.
			if (songData.ContainsAudio && audioLink.AudioUrlType != SongAudioLink.AudioLinkType.Unsupported)
			{
				Dictionary<string, object> audioLinkRequest = new Dictionary<string, object>();
				audioLinkRequest.Add("type", audioLink.AudioUrlType.ToString().ToLower());
				audioLinkRequest.Add("url", audioLink.AudioURL);

				if (!string.IsNullOrEmpty(audioLink.ExtractedAudioDataId))
				{
					audioLinkRequest.Add("extracted_audio_data_id", audioLink.ExtractedAudioDataId);
				}

				request.AddParameter("audio_link", audioLinkRequest);
			}
		}
	}

	private void OnUserSongSavedDone(ApiResponse result)
	{
		GenericWaitingScreen.StopWaiting(gameObject);

		if (result.IsSuccess)
		{
			// Refreshes the song menu's pages, if that page exists, so the saved song can appear
			// there.
			if (MenuPage<SongMenuPage>.Instance != null)
			{
				MenuPage<SongMenuPage>.Instance.ReloadSongPages();
			}
			GenericChoicePopup.Show(string.Empty, "Song added successfully!", new[]
			{
				"OK"
			}, delegate(int? choice)
			{
					// Confirming the popup closes this page and leaves the editor or preview.
					GoToSongsList(); 
			});
		}
		else
		{
			GenericErrorPopup.Show("Could not save the song.");
		}
	}

	/// <summary>
	/// Same flow as OnUserSongSavedDone, except the failure popup appends the response's string
	/// form.
	/// </summary>
	private void OnUserSongUpdatedDone(ApiResponse result)
	{
		GenericWaitingScreen.StopWaiting(gameObject);

		if (result.IsSuccess)
		{
			if (MenuPage<SongMenuPage>.Instance != null)
			{
				MenuPage<SongMenuPage>.Instance.ReloadSongPages();
			}
			GenericChoicePopup.Show(string.Empty, "Song added successfully!", new[]
			{
				"OK"
			}, delegate(int? choice)
			{
				GoToSongsList();
			});
		}
		else
		{
			GenericErrorPopup.Show("Could not upload the song: " + result.ToString());
		}
	}
}
