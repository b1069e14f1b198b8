/*
 * Runs the page that starts a transcription of a YouTube video at a chosen level. Show opens the
 * page, stores the video and rebuilds the four slot modes on the kept Instance. Modes are cleared
 * to Undefined and earlier grayed colours are restored. The stored choices setting then picks
 * modes and hides or grays the Undefined slots, and instrument rules finally relabel, override or
 * hide slots. Each button handler passes its slot's mode to HandleTranscriptionClick, which
 * imports only for a defined mode and a stored video; the import ends in the song save page or an
 * error popup.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UniRx;

/// <summary>
/// Menu page for picking how a video is transcribed. Each of the four buttons maps to a
/// TranscriptionService.TranscriptionMode value, chosen from remote config, the profile's master level and the
/// instrument. Undefined means the button does nothing.
/// </summary>
public class YouTubeTranscriptionLevelMenuPage : SimpleMenuPage<YouTubeTranscriptionLevelMenuPage> {

    [SerializeField]
    private GameObject chordButton;
    [SerializeField]
    private GameObject chordLine;
    [SerializeField]
    Text chordText;

    [SerializeField]
    private GameObject easyMelodyButton;
    [SerializeField]
    private GameObject easyMelodyLine;

    [SerializeField]
    private GameObject intermediateMelodyButton;
    [SerializeField]
    private GameObject intermediateMelodyLine;

    [SerializeField]
    private GameObject advancedMelodyButton;
    [SerializeField]
    private GameObject advancedMelodyLine;
    [SerializeField]
    Text advancedText;

    private TranscriptionService.TranscriptionMode chordMode;
    private TranscriptionService.TranscriptionMode easyMelodyMode;
    private TranscriptionService.TranscriptionMode intermediateMelodyMode;
    private TranscriptionService.TranscriptionMode advancedMelodyMode;
    
    

    private YouTubeVideo youTubeVideo;

    // The colours GrayOutObjectAndChildrenColors replaced, put back at the next Show.
    private readonly Dictionary<Graphic, Color> grayedOutColors = new Dictionary<Graphic, Color>();

    private const float FadeOutAlphaValue = 0.3f;
    /// <summary>
    /// Called without a video, the page still opens and sets up its slots, but no click ever
    /// imports anything, because HandleTranscriptionClick needs youTubeVideo.
    /// </summary>
    public static void Show(YouTubeTranscriptionChoicesMode choicesMode, YouTubeVideo youTubeVideo = null) {
        SimpleMenuPage<YouTubeTranscriptionLevelMenuPage>.Show();
        
        Instance.youTubeVideo = youTubeVideo;

        SetupAvailableModesBasedOnUserLevelAndInstrument();
    }

    private static void SetupAvailableModesBasedOnUserLevelAndInstrument() {

        //all modes set as undefined in the beginning
        Instance.chordMode = TranscriptionService.TranscriptionMode.Undefined;
        Instance.easyMelodyMode = TranscriptionService.TranscriptionMode.Undefined;
        Instance.intermediateMelodyMode = TranscriptionService.TranscriptionMode.Undefined;
        Instance.advancedMelodyMode = TranscriptionService.TranscriptionMode.Undefined;

        // An earlier Show of this kept page may have grayed slots that this one enables.
        foreach (var grayedOut in Instance.grayedOutColors) {
            grayedOut.Key.color = grayedOut.Value;
        }
        // Clearing after restoring lets the next graying record fresh original colours.
        Instance.grayedOutColors.Clear();

        // Any stored value that matches no case falls into the default label and behaves like
        // Default.
        switch ((YouTubeTranscriptionChoicesMode)VariableDeclarations.Retention.YouTubeTranscriptionChoicesMode.Value)
        {
            default:
            case YouTubeTranscriptionChoicesMode.Default:

                YLog.UnityLogger(YLog.Level.Debug, "Default");

                Instance.chordMode = TranscriptionService.TranscriptionMode.Chords;
                Instance.easyMelodyMode = TranscriptionService.TranscriptionMode.ChordBasedMelody;
                Instance.intermediateMelodyMode = TranscriptionService.TranscriptionMode.TransposedBass;
                Instance.advancedMelodyMode = TranscriptionService.TranscriptionMode.Melody;
                // Shows again what an earlier Show of this kept page hid.
                HideDisabledModes();

                break;

            case YouTubeTranscriptionChoicesMode.LevelDependentWithHideInActive:

                YLog.UnityLogger(YLog.Level.Debug, "LevelDependentWithHideInActive");

                Instance.chordMode = TranscriptionService.TranscriptionMode.Chords;
                Instance.easyMelodyMode = TranscriptionService.TranscriptionMode.ChordBasedMelody;

                // Level rule: a master level of 3 or below disables the intermediate and advanced
                // slots, and 4 or above enables all four.
                if (ProfileManager.Instance.Current.MasterLevel <= 3) {
                    Instance.intermediateMelodyMode = TranscriptionService.TranscriptionMode.Undefined;
                    Instance.advancedMelodyMode = TranscriptionService.TranscriptionMode.Undefined;
                } else {
                    Instance.intermediateMelodyMode = TranscriptionService.TranscriptionMode.TransposedBass;
                    Instance.advancedMelodyMode = TranscriptionService.TranscriptionMode.Melody;
                }

                // Undefined slots are deactivated, so a low-level user sees only the chord and
                // easy melody slots.
                HideDisabledModes();

                break;

            case YouTubeTranscriptionChoicesMode.LevelDependentWithShowInActive:

                YLog.UnityLogger(YLog.Level.Debug, "LevelDependentWithShowInActive");

                Instance.chordMode = TranscriptionService.TranscriptionMode.Chords;
                Instance.easyMelodyMode = TranscriptionService.TranscriptionMode.ChordBasedMelody;

                if (ProfileManager.Instance.Current.MasterLevel <= 3)
                {
                    Instance.intermediateMelodyMode = TranscriptionService.TranscriptionMode.Undefined;
                    Instance.advancedMelodyMode = TranscriptionService.TranscriptionMode.Undefined;
                }
                else
                {
                    Instance.intermediateMelodyMode = TranscriptionService.TranscriptionMode.TransposedBass;
                    Instance.advancedMelodyMode = TranscriptionService.TranscriptionMode.Melody;
                }

                // Here disabled slots stay visible but grayed, and clicking them does nothing
                // because their mode is Undefined.
                GrayOutDisabledModes();

                break;
        }

        // Runs after every branch, so the instrument rules override the level choices above.
        HideInstrumentSpecifidModes();
    }
    private static void HideInstrumentSpecifidModes() {
        if(ProfileManager.CurrentInstrument == Instrument.Bass) {
            // For bass, the chord and advanced buttons are relabelled as bass-line levels and the
            // advanced mode becomes Bass at any level. With graying, a low-level bass user's
            // grayed advanced button therefore still starts a transcription.
            Instance.chordText.text = "Bass line - Easy";
            Instance.advancedText.text = "Bass line - Advanced";
            Instance.advancedMelodyMode = TranscriptionService.TranscriptionMode.Bass;
            // The easy and intermediate modes stay set; only their buttons and lines are
            // deactivated.
            Instance.easyMelodyButton.SetActive(false);
            Instance.easyMelodyLine.SetActive(false);
            Instance.intermediateMelodyButton.SetActive(false);
            Instance.intermediateMelodyLine.SetActive(false);
        }
        if(ProfileManager.CurrentInstrument == Instrument.Ukulele) {
            // The advanced mode stays set, but the slot has no visible button.
            Instance.advancedMelodyButton.SetActive(false);
            Instance.advancedMelodyLine.SetActive(false);
        }
    }

    private static void HideDisabledModes() {
        // Each button and its line use the same test, so they appear or vanish together.
        Instance.chordButton.SetActive(Instance.chordMode != TranscriptionService.TranscriptionMode.Undefined);
        Instance.chordLine.SetActive(Instance.chordMode != TranscriptionService.TranscriptionMode.Undefined);

        Instance.easyMelodyButton.SetActive(Instance.easyMelodyMode != TranscriptionService.TranscriptionMode.Undefined);
        Instance.easyMelodyLine.SetActive(Instance.easyMelodyMode != TranscriptionService.TranscriptionMode.Undefined);

        Instance.intermediateMelodyButton.SetActive(Instance.intermediateMelodyMode != TranscriptionService.TranscriptionMode.Undefined);
        Instance.intermediateMelodyLine.SetActive(Instance.intermediateMelodyMode != TranscriptionService.TranscriptionMode.Undefined);

        Instance.advancedMelodyButton.SetActive(Instance.advancedMelodyMode != TranscriptionService.TranscriptionMode.Undefined);
        Instance.advancedMelodyLine.SetActive(Instance.advancedMelodyMode != TranscriptionService.TranscriptionMode.Undefined);
    }

    private static void GrayOutDisabledModes() {

        // Chords
        if (Instance.chordMode == TranscriptionService.TranscriptionMode.Undefined) {
            // Every branch above sets chordMode to Chords, so this check does not fire for those
            // settings.
            GrayOutObjectAndChildrenColors(Instance.chordButton);
        }

        // Easy Melody
        if (Instance.easyMelodyMode == TranscriptionService.TranscriptionMode.Undefined) {
            GrayOutObjectAndChildrenColors(Instance.easyMelodyButton);
            GrayOutObjectAndChildrenColors(Instance.easyMelodyLine);
        }

        // Intermediate Melody
        if (Instance.intermediateMelodyMode == TranscriptionService.TranscriptionMode.Undefined) {
            GrayOutObjectAndChildrenColors(Instance.intermediateMelodyButton);
            GrayOutObjectAndChildrenColors(Instance.intermediateMelodyLine);
        }

        // Advanced Melody
        if (Instance.advancedMelodyMode == TranscriptionService.TranscriptionMode.Undefined) {
            GrayOutObjectAndChildrenColors(Instance.advancedMelodyButton);
            GrayOutObjectAndChildrenColors(Instance.advancedMelodyLine);
        }
    }

    /// <summary>
    /// Every Text and Image on the object and its children becomes its own grayscale at alpha 0.3.
    /// Pure red (1,0,0,1) becomes (0.299,0.299,0.299,0.3). GetComponentsInChildren includes the
    /// object itself, so root components are converted twice. The second pass leaves them
    /// unchanged, because the grayscale of a gray is the same gray. Each colour before graying is
    /// kept, so the next Show can put it back.
    /// </summary>
    public static void GrayOutObjectAndChildrenColors(GameObject gameObject) {
        // The first two loops handle the root's own components. The default
        // GetComponentsInChildren call below visits them again and skips inactive descendants,
        // which keep their colours.
        foreach (var text in gameObject.GetComponents<Text>()) {
            // ContainsKey keeps the first recorded colour, so the repeat pass over the root, or
            // graying the same object twice, never stores the gray in place of the original.
            if (!Instance.grayedOutColors.ContainsKey(text)) Instance.grayedOutColors[text] = text.color;
            float gray = text.color.grayscale;
            text.color = new Color(gray, gray, gray, FadeOutAlphaValue);
        }
        foreach (var image in gameObject.GetComponents<Image>()) {
            if (!Instance.grayedOutColors.ContainsKey(image)) Instance.grayedOutColors[image] = image.color;
            float gray = image.color.grayscale;
            image.color = new Color(gray, gray, gray, FadeOutAlphaValue);
        }
        foreach (var text in gameObject.GetComponentsInChildren<Text>()) {
            if (!Instance.grayedOutColors.ContainsKey(text)) Instance.grayedOutColors[text] = text.color;
            float gray = text.color.grayscale;
            text.color = new Color(gray, gray, gray, FadeOutAlphaValue);
        }
        foreach (var image in gameObject.GetComponentsInChildren<Image>()) {
            if (!Instance.grayedOutColors.ContainsKey(image)) Instance.grayedOutColors[image] = image.color;
            float gray = image.color.grayscale;
            image.color = new Color(gray, gray, gray, FadeOutAlphaValue);
        }
    }

    public void HandleChordTranscriptionClick() {
        // Each handler forwards the mode that the latest Show set for its slot.
        HandleTranscriptionClick(chordMode);
    }

    public void HandleEasyTranscriptionClick() {
        HandleTranscriptionClick(easyMelodyMode);
    }

    public void HandleIntermediateTranscriptionClick() {
        HandleTranscriptionClick(intermediateMelodyMode);
    }

    public void HandleAdvancedTranscriptionClick() {
        HandleTranscriptionClick(advancedMelodyMode);
    }

    private void HandleTranscriptionClick(TranscriptionService.TranscriptionMode mode) {
        // Undefined slots, whether hidden or grayed, do nothing when clicked.
        if(mode == TranscriptionService.TranscriptionMode.Undefined) {
            return;
        }

        if (youTubeVideo != null) {
            
            // Analytics get the video's id and title before the import starts.
            YouTubeAnalyticsController.SelectTranscriptionLevel(youTubeVideo.VideoId,youTubeVideo.Title);

            // The import source is the video's watch-page address, built from its id.
            ImportBackingTrack("https://www.youtube.com/watch?v=" + youTubeVideo.VideoId, mode);
        }

    }

    private void ImportBackingTrack(string sourceHttpUrl, TranscriptionService.TranscriptionMode mode) {
        // The file name is derived from that address and is used again for tracking once
        // transcription finishes.
        var fileName = SongFile.GetTranscriptionSourceFileNameFromHttpUrl(sourceHttpUrl);

        var onAfterImportCallback = new Action<bool, bool>((wasImportSuccessful, continueToLooping) => {
            OnAfterImportCallback(continueToLooping);
        });

        Action<Transcription.TranscribeVideoOutput> onCompleteCallback = (transcribeVideoOutput) => {
            // Tracking is told whether any events were transcribed (a count above zero) and which
            // mode produced them.
            transcribeVideoOutput.EditorScoreData.StartTracking(fileName, transcribeVideoOutput.TranscribedEventCount > 0, mode);
            // The as cast yields null when the exercise is not XmlExerciseData, and the save page
            // then receives null.
            SongSavePage.ShowForSong(transcribeVideoOutput.EditorScoreData.Song, transcribeVideoOutput.EditorScoreData.Exercise as XmlExerciseData);
        };
        // Progress text from the transcription goes to the waiting screen's string listener.
        var transcription = YouTubeController.ProcessYoutubeUtility(fileName, mode, ProfileManager.CurrentInstrument, GenericWaitingScreen.StringProgressListener);
        // ObserveOnMainThread delivers results and errors on Unity's main thread before the
        // callbacks touch the UI. AddTo(this) disposes the subscription when this page's
        // GameObject is destroyed.
        GenericWaitingScreen.ShowFor<Transcription.TranscribeVideoOutput>(transcription.ObserveOnMainThread(), onCompleteCallback, HandleException, "Importing backing track...", !PlatformDefines.Android, false).AddTo(this);
    }

    private void HandleException(Exception ex) {
        var msg = "Failed to import backing track.";

        // Only audio-analysis failures show their message to the user; any other exception is
        // logged as a warning, and the user sees the generic text.
        if (ex is YouTubeController.AudioAnalysisException) {
            msg += "\n\n" + ex.Message;
        } else {
            Debug.LogWarning("Failed to import backing track, error = " + ex);
        }

        // Close is handed to the error popup as its callback.
        GenericErrorPopup.Show(msg, Close);
    }

    private void OnAfterImportCallback(bool continueToLooping = false) {
        // Closes the page first; with continueToLooping it then opens the MySongs song list.
        Close();

        if(continueToLooping){
            SongMenuPage.Show(SongPageType.MySongs);
        }
    }
}
