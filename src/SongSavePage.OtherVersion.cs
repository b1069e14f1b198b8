/*
 * Presents a save form for an exercise's song, fills it from the song held in static state,
 * validates title and artist, and posts the song with its score file to the backend as a new song,
 * an update or a community edit. Callers set the static fields through ShowForSong or
 * SaveCommunityEditImmediate, which then open the page, and Open throws if no exercise data was
 * set. The save button runs validation, then optional leaderboard and title-availability checks,
 * before AllowToContinueSaveSong builds the request through FillRequestData. Response handlers
 * stop the waiting screen, record that a save request finished and report it, and Close passes
 * that result to the stored callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.XPath;
using UnityEngine;
using UnityEngine.UI;
using BestHTTP;
using JetBrains.Annotations;
using MusicXMLImportExport;
using mxl;
using UniRx;
using Util.Command;
using Privaren.Audio;
using Privaren.Automation;
using Privaren.Backend;
using Privaren.DSP;
using Privaren.Gameplay.Songlibrary;

/// <summary>
/// UI Page for filling new exercise data and saving it.
/// </summary>
public class SongSavePage : SimpleMenuPage<SongSavePage> {
    #region Static variables and methods for invocation
    
    /// <summary>
    /// Shared by every use of the page; set by the two static entry points and cleared in Close, so
    /// Open can tell whether a caller supplied data.
    /// </summary>
    private static ExerciseData exerciseData;
    /// <summary>
    /// When true, save requests carry an affects_highscore flag, and updates of a song that has
    /// highscores first ask the user to confirm a leaderboard reset.
    /// </summary>
    private static bool isMaxScoreAffected;
    /// <summary>
    /// When true, Open posts the community edit right after filling the form, without waiting for
    /// the save button.
    /// </summary>
    private static bool isCommunityEdit; //save song without page
    
    /// <summary>
    /// Receives whether the back button should return to the editor and whether a save request
    /// finished; invoked from Close.
    /// </summary>
    private static Action<bool, bool> onCloseCallback;

    /// <summary>
    /// Appended to the title to form the uploaded file name when the score is compressed MusicXML.
    /// </summary>
    private const string CompressedMusicXmlExtension = ".mxl";

    // Songs with these keywords cannot be uploaded because of trademark issues
    private static readonly string[] ReservedWords = new[]
    {
        "privaren",
    };
    
    /// <summary>
    /// Stores the arguments in the static fields before Show, because Open reads them and throws if
    /// no exercise data is set.
    /// </summary>
    public static void ShowForSong(ExerciseData exData, bool isMaxScoreChanged = false, Action<bool, bool> callback = null)
    {
        exerciseData = exData;
        isCommunityEdit = false;
        isMaxScoreAffected = isMaxScoreChanged;
        onCloseCallback = callback;
        Show();
    }

    /// <summary>
    /// Same setup as ShowForSong but flags a community edit, so Open saves immediately after
    /// populating the fields.
    /// </summary>
    public static void SaveCommunityEditImmediate(ExerciseData exData, bool isMaxScoreChanged = false) {
        exerciseData = exData;
        isCommunityEdit = true;
        isMaxScoreAffected = isMaxScoreChanged;
        Show();
    }

    #endregion

    #region Editor fields

    [SerializeField]
    private InputField nameInput = null;

    [SerializeField]
    private InputField artistInput = null;

    [SerializeField]
    private ScrollList genreTagList = null;

    [SerializeField]
    private Text genreTagLabel = null;

    [SerializeField]
    private AccumulatingLevelDisplayController difficulty = null;

    [SerializeField]
    private Switch publicSearchSwitch = null;

    [SerializeField]
    private Switch copySwitch = null;

    #endregion

    #region SimpleMenuPage protected methods

    protected override void Open() {
        // Catches an open through the base Show without one of the static entry points.
        if(exerciseData == null) {
            throw new InvalidOperationException("Use SongSavePage.ShowForSong()");
        }
        
        base.Open();
        // Keyboard input to the editor UI is off while this page is shown and is turned back on in
        // Close.
        EditorUICanvas.SetKeyboardInputEnabled(false);
        Populate();
        // The fields are filled first because FillRequestData reads the title, artist, switches
        // and genre list from them.
        if(isCommunityEdit) {
            CommunityEditSaveSong();
        }
    }
    
    protected override void Close() {
        //if visible page is closed in non-update mode, back button goes to editor
        bool backToEditor = !IsInSongUpdateMode();
        // Editor UI input handling is temporarily disabled when showing this menu
        EditorUICanvas.SetKeyboardInputEnabled(true);
        // Cleared only after IsInSongUpdateMode was evaluated above; with the order reversed,
        // backToEditor would always be true because a null exercise counts as not updating.
        exerciseData = null;
        if(onCloseCallback != null) {
            onCloseCallback(backToEditor, isSongSaved);
        }

        base.Close();
    }

    #endregion

    #region Public UnityEvent methods (called from unity editor)
    
    /// <summary>
    /// Validates both fields, then for string-instrument users chooses between a leaderboard check
    /// (update affecting the maximum score), a direct save (other updates) and a title and artist
    /// availability check (new songs). Other users go straight to saving, which always posts a new
    /// song.
    /// </summary>
    public void OnSaveButtonClicked() {
        bool inputIsValid = ValidateInput();

        if(!inputIsValid) {
            return;
        }

        if(SubscriptionPrefs.IsStringInstrumentUser) {
            //1st check highscore
            if(IsInSongUpdateMode()) {
                if(isMaxScoreAffected) {
                    //start with second check if there are highscores
                    PlayerScoreRequestController.LoadHighScoresNumber(exerciseData.Song.SongId, null, delegate(int responseCode) {
                            if(responseCode > 0) {
                                GenericChoicePopup.Show("Maximum highscore changed", "Saving will also reset the leaderboard.", new string[] {
                                    "OK",
                                    "Cancel"
                                }, delegate(int? index) {
                                    // Index 0 is OK; any other index, or null, leaves the song
                                    // unsaved.
                                    if(index == 0) {
                                        //Save the song, either update or save new
                                        AllowToContinueSaveSong();
                                    }
                                });
                            } else {
                                AllowToContinueSaveSong();
                            }
                        });
                } else {
                    //Save the song, either update or save new
                    AllowToContinueSaveSong();
                                
                }
            } else {
                //On start, check if song already exists
                SongTitleAndArtistAvailabilityCheck();
            }
        } else {
            AllowToContinueSaveSong();
        }
    }

    /// <summary>
    /// Closes this page first, so the close callback runs before gameplay is left; gameplay is
    /// exited only in import preview mode.
    /// </summary>
    public void GoToSongsList() {
        Close();
        if(MainGameplayController.Instance.InImportPreviewMode) {
            MainGameplayController.Instance.ExitMainGameplay().Subscribe();
        }
    }
    #endregion

    #region Private implementation

    /// <summary>
    /// Checks run in the order empty, too long, reserved word, and only the first failure is shown,
    /// e.g. a 45-character title with maxLength 40 reports only the length error.
    /// </summary>
    private static bool ValidateInput(InputField input, string name, Vector2 offset, int maxLength) {
        if(string.IsNullOrEmpty(input.text)) {
            FormValidation.ShowError(input, offset, name + " missing", true);
            return false;
        }

        if(input.text.Length > maxLength) {
            FormValidation.ShowError(input, offset, name + " cannot be longer than " + maxLength + " characters", true);
            return false;
        }

        var reservedWord = ValidateReservedWords(input.text);
        if(reservedWord != null) {
            FormValidation.ShowError(input, offset, "The word '" + reservedWord + "' is not allowed", true);
            return false;
        }

        return true;
    }

    private static string ValidateReservedWords(string value) {
        for(int i = 0; i < ReservedWords.Length; i++) {
            string reservedWord = ReservedWords[i];
            // Only the input is lowercased, so reserved words must be stored lowercase to match;
            // the test is a substring match, so a reserved word inside a longer word is also
            // rejected.
            if(value.ToLower().Contains(reservedWord)) {
                return reservedWord;
            }
        }
        return null;
    }

    // Editor mode check
    private static bool IsInSongUpdateMode() {
        // A song counts as already stored once it has a SongId; with no exercise data, no song or
        // an empty id, the page saves a new song.
        if(exerciseData == null || exerciseData.Song == null) {
            return false;
        }
        return !string.IsNullOrEmpty(exerciseData.Song.SongId);
    }

    /// <summary>
    /// On an existing song with an empty title or artist, the input field keeps whatever text it
    /// already held.
    /// </summary>
    private void Populate() {
        int difficultyValue = 0;

        var song = exerciseData.Song;
        if(song != null) {
            if(!string.IsNullOrEmpty(song.Title)) {
                nameInput.text = song.Title;
            }

            if(!string.IsNullOrEmpty(song.Artist)) {
                // The artist is prefilled only for the song's owner or a community edit; anyone
                // else must type it.
                if(song.CurrentUserIsOwner || isCommunityEdit) {
                    artistInput.text = song.Artist;
                }
            }

            // The switches are the inverse of the song flags: a public song sets
            // publicSearchSwitch to false, and FillRequestData negates the value back when
            // posting.
            publicSearchSwitch.Value = !song.PublicSong;
            if(IsInSongUpdateMode()) {
                copySwitch.Value = !song.CopyAllowed;
            } else {
                // New songs always start with the copy switch off, which posts copy_allowed as
                // true.
                copySwitch.Value = false;
            }

            difficultyValue = song.Level;
        } else {
            nameInput.text = string.Empty;
            artistInput.text = string.Empty;
        }

        // A negative level from the song is shown as 0.
        difficulty.Reset(Math.Max(difficultyValue, 0));

        PopulateGenreTags();
    }

    /// <summary>
    /// Builds one list entry per SongTag name, each with an action that writes that name into the
    /// label.
    /// </summary>
    void PopulateGenreTags() {
        var items = new Dictionary<string, Action>();
        var keys = Enum.GetNames(typeof(SongTag));

        for(int i = 0; i < keys.Length; i++) {
            var key = keys[i];
            // key is declared inside the loop, so each lambda captures its own tag name rather
            // than the last one.
            items.Add(key, () => SelectGenreTag(key));
        }

        // Uses the song's first tag, falling back to Rock when there is no song or no tags.
        var value = exerciseData.Song != null && exerciseData.Song.Tags != null && exerciseData.Song.Tags.Count > 0 ? exerciseData.Song.Tags.First() : SongTag.Rock.ToString();

        if(value.Length > 1) {
            // FillRequestData posts tags lowercased, so the first letter is raised to match the
            // enum names, e.g. rock becomes Rock; a one-letter value is left unchanged.
            value = char.ToUpper(value[0]) + value.Substring(1);
        }

        genreTagList.PopulateList(items, value);
        genreTagLabel.text = value;
    }

    private void SelectGenreTag(string tag) {
        genreTagLabel.text = tag;
    }

    private bool ValidateInput() {
        // Both results are computed before combining them so that each invalid field shows its own
        // error, not only the first.
        bool isNameValid = ValidateInput(nameInput, "Song title", new Vector2(-500, 80), 40);
        bool isArtistValid = ValidateInput(artistInput, "Artist name", new Vector2(-500, 80), 40);

        return isNameValid && isArtistValid;
    }

    private void SongTitleAndArtistAvailabilityCheck() {
        // Asks the backend whether this title, artist and instrument combination is free before a
        // new song is created.
        var request = new PrivarenBackendRequest("/usersongs/check/availability", HTTPMethods.Post);
        request.AddPostData("artist", artistInput.text);
        request.AddPostData("title", nameInput.text);
        request.AddPostData("instrument", InstrumentEx.ApiString(ProfileManager.CurrentInstrument));
        request.Execute(OnSaveSongTitleAndArtistAvailabilityCheckDone);
    }

    //Callback after new song is saved or update
    void OnSaveSongTitleAndArtistAvailabilityCheckDone(PrivarenResponse resp) {
        if(resp.IsSuccess) {
            var isReserved = false;
            // A response without a reserved key counts as available; only a successful response
            // continues to saving.
            if(resp.Data.ContainsKey("reserved")) {
                isReserved = (bool)resp.Data["reserved"];
            }

            if(isReserved) {
                GenericErrorPopup.Show("Could not save song. Song title and artist name combination is already reserved.");
            } else {
                //Save the song, either update or save new
                AllowToContinueSaveSong();
            }
        }
    }

    /// <summary>
    /// Posts to the community edit endpoint for the existing SongId, tracks the save, then shows a
    /// waiting screen that OnCommunityEditSavedDone removes.
    /// </summary>
    private void CommunityEditSaveSong() {        
        var request = new PrivarenBackendRequest("/usersongs/communityedit/" + exerciseData.Song.SongId, HTTPMethods.Post);
        if(isMaxScoreAffected) {
            request.AddPostData("affects_highscore", true);
        }
        AppAnalytics.TrackCommunityEditSave(exerciseData.Song);
        
        FillRequestData(request);

        request.Execute(OnCommunityEditSavedDone);
        
        GenericWaitingScreen.StartWaiting(gameObject, "Saving community edit for song...");
    }

    /// <summary>
    /// Only string-instrument users in update mode modify the existing song; every other case posts
    /// a new song to /usersongs.
    /// </summary>
    private void AllowToContinueSaveSong() {
        PrivarenBackendRequest input;
        bool isUpdate = false;
        // Only String-Instrument users are allowed to update songs.
        if(SubscriptionPrefs.IsStringInstrumentUser) {
            if(IsInSongUpdateMode()) {
                input = new PrivarenBackendRequest("/usersongs/modify/" + exerciseData.Song.SongId, HTTPMethods.Post);
                isUpdate = true;

                if(isMaxScoreAffected) {
                    input.AddPostData("affects_highscore", true);
                }
            } else {
                input = new PrivarenBackendRequest("/usersongs", HTTPMethods.Post);
            }
        } else {
            input = new PrivarenBackendRequest("/usersongs", HTTPMethods.Post);
        }

        //Track Save song click
        if(isUpdate) {
            // The public value is negated as in FillRequestData, so it records whether the song
            // will be public.
            AppAnalytics.TrackSongUpdateClick(
                new Dictionary<string, object>() {
                    {
                        "Song Save Click Title", nameInput.text
                    }, {
                        "Song Save Click Artist", artistInput.text
                    }, {
                        "Song Save Click Public", !publicSearchSwitch.Value
                    },
                    
                });
        } else {
            AppAnalytics.TrackSongSaveClick(
                new Dictionary<string, object>() {
                    {
                        "Song Save Click Title", nameInput.text
                    }, {
                        "Song Save Click Artist", artistInput.text
                    }, {
                        "Song Save Click Public", !publicSearchSwitch.Value
                    }
                });
        }
        
        FillRequestData(input);
        
        // The waiting screen started here is stopped in OnUserSongSavedDone.
        input.Execute(OnUserSongSavedDone);
        GenericWaitingScreen.StartWaiting(gameObject, "Uploading song...");
    }

    /// <summary>
    /// Adds the fields shared by new, updated and community-edited songs; the names of the score
    /// file and data fields depend on whether the song is MXL or not (.gp5).
    /// </summary>
    void FillRequestData(PrivarenBackendRequest input) {
        var song = exerciseData.Song;

        // It's possible to add GPX format songs to user songs so need to take format into account
        bool isMxl = song.EFType == Privaren.Backend.Song.FileType.MXL;

        string scoreFormatSpecificFieldName = isMxl ? "mxl_fname" : "gp_fname";

        // E.g. the title Intro with an MXL score is sent as Intro.mxl, and otherwise as Intro.gp5.
        var saveTitle = nameInput.text + (isMxl ? CompressedMusicXmlExtension : ".gp5");

        if(!string.IsNullOrEmpty(song.ParentSongId)) {
            input.AddPostData("parent_song", song.ParentSongId);
        }
        
        string scoreDataFieldName = isMxl ? "mxl_data" : "gp_data";
        
        if(exerciseData.AlignmentMetaDataInfo != null) {
            input.AddPostData("alignment", exerciseData.AlignmentMetaDataInfo.ToDictionary());
        }
        
        // The original score's file bytes are sent as a Base64 string under mxl_data or gp_data.
        var data = Convert.ToBase64String(exerciseData.OriginalScore.GetFileData());
        input.AddPostData(scoreDataFieldName, data);

        var songMeta = song.SongMeta;
        if(songMeta != null) {
            input.AddPostData("meta", songMeta.ToStringObjectDictionary());    
        }
        
        input.AddPostData(scoreFormatSpecificFieldName, saveTitle);
        input.AddPostData("title", nameInput.text);
        input.AddPostData("artist", artistInput.text);
        input.AddPostData("description", string.Empty); //Currently set to empty string
        input.AddPostData("gp_track", song.ExerciseTrackId);
        input.AddPostData("level", song.Level);
        input.AddPostData("type", 2);
        input.AddPostData("category", "UserSongs");
        
        input.AddPostData("instrument", InstrumentEx.ApiString(ProfileManager.CurrentInstrument));
        input.AddPostData("public", !publicSearchSwitch.Value);
        input.AddPostData("copy_allowed", !copySwitch.Value);
        
        // Only String-Instrument users are allowed to change audio link.
        if(SubscriptionPrefs.IsStringInstrumentUser) {
            var songAudioLink = song.SongAudioLink;
            // Audio links of undefined type are not sent; the type goes as its lowercased enum
            // name, and the extracted audio id is included only when present.
            if(song.ContainsAudio && songAudioLink.AudioUrlType != AudioUrlType.Undefined) {
                var dictionary = new Dictionary<string, object>();
                dictionary.Add("type", songAudioLink.AudioUrlType.ToString().ToLower());
                dictionary.Add("url", songAudioLink.AudioURL);   
                if(!string.IsNullOrEmpty(songAudioLink.ExtractedAudioDataId)) {
                    dictionary.Add("extracted_audio_data_id", songAudioLink.ExtractedAudioDataId);
                }
                input.AddPostData("audio_link", dictionary);
            }
        }
        
        // The selected list item is sent lowercased as the only tag.
        input.AddPostData("tags", new[] { genreTagList.SelectedItem.ToLower() });
    }

    private void OnCommunityEditSavedDone(PrivarenResponse response) {
        // Stops the waiting screen started in CommunityEditSaveSong.
        GenericWaitingScreen.StopWaiting(gameObject);
        // Set to true to trigger file save
        isSongSaved = true;

        // isSongSaved is set before this check, so it is true after failed requests too.
        if(response.IsSuccess) {
            //Reload pages so that if song is selected from backbutton, fresh list is drawn
            if(SongMenuPage.Instance != null) {
                SongMenuPage.Instance.ReloadSongPages();
            }
            GenericChoicePopup.Show(string.Empty, "Community edit saved successfully!", new[] {
                "OK"
            }, delegate {
                GoToSongsList();
            });
        } else {
            // Close is handed to the error popup as its callback.
            GenericErrorPopup.Show("Could not save the community edit", Close);
        }
    }
    
    /// <summary>
    /// Passed to the close callback; set by both response handlers whatever the outcome.
    /// </summary>
    private bool isSongSaved = false;

    private void OnUserSongSavedDone(PrivarenResponse response) {
        GenericWaitingScreen.StopWaiting(gameObject);
        // Set to true to trigger file save
        isSongSaved = true;

        if(response.IsSuccess) {
            GenericChoicePopup.Show(string.Empty, "Song added successfully!", new[] {
                "OK"
            }, delegate {
                GoToSongsList();
            });
        } else {
            // After a failure the page stays open with its fields intact.
            GenericErrorPopup.Show("Could not save the song.");
        }
    }
    
    #endregion
}
