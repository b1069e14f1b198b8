/*
 * Lets the user pick which kind of transcription to generate for a YouTube video, then imports the
 * video as a backing track and offers to save it. Each Show rebuilds the four choices: it restores
 * colours grayed earlier, picks modes from a remote config setting and the user's master level,
 * hides or grays unavailable slots, and applies bass and ukulele overrides. A click with a defined
 * mode and a video copies the video to the clipboard and imports it behind a waiting screen. The
 * import leads to the save page or an error popup, and each of these is given a way to close this
 * page.
 */
using UnityEngine.UI;
using UnityEngine;
using UniRx;
using System;
using System.Collections.Generic;

public class YouTubeTranscriptionLevelMenuPage : AnimatedMenuPage<YouTubeTranscriptionLevelMenuPage>
{
    [SerializeField] private GameObject chordButton;
    [SerializeField] private GameObject chordLine;
    [SerializeField] private Text chordText;
    [SerializeField] private GameObject easyMelodyButton;
    [SerializeField] private GameObject easyMelodyLine;
    [SerializeField] private GameObject intermediateMelodyButton;
    [SerializeField] private GameObject intermediateMelodyLine;
    [SerializeField] private GameObject advancedMelodyButton;
    [SerializeField] private GameObject advancedMelodyLine;
    [SerializeField] private Text advancedText;

    private Transcription.ChartUsage chordMode;
    private Transcription.ChartUsage easyMelodyMode;
    private Transcription.ChartUsage intermediateMelodyMode;
    private Transcription.ChartUsage advancedMelodyMode;

    private YouTubeVideo youTubeVideo;

    /// <summary>
    /// The colours GrayOutObjectAndChildrenColors replaced, put back at the next showing.
    /// </summary>
    private readonly Dictionary<Graphic, Color> grayedOutColors = new Dictionary<Graphic, Color>();

    private const float FadeOutAlphaValue = 0.3f; // experimented to find the vibe

    /// <summary>
    /// The video is optional; with none, every mode click does nothing.
    /// </summary>
    public static void Show(YouTubeVideo youTubeVideo = null)
    {
        CreateInstance(null).ShowInstance(youTubeVideo);
    }

    private void ShowInstance(YouTubeVideo youTubeVideo)
    {
        this.youTubeVideo = youTubeVideo;

        SetupAvailableModesBasedOnUserLevelAndInstrument();
        Open();
    }

    private void SetupAvailableModesBasedOnUserLevelAndInstrument()
    {
        // Every mode starts Undefined, so a slot left unset by the chosen case counts as
        // unavailable in the hide and gray steps.
        chordMode = Transcription.ChartUsage.Undefined;
        easyMelodyMode = Transcription.ChartUsage.Undefined;
        intermediateMelodyMode = Transcription.ChartUsage.Undefined;
        advancedMelodyMode = Transcription.ChartUsage.Undefined;

        // An earlier showing of this kept page may have grayed slots that this one enables.
        foreach (var grayedOut in grayedOutColors)
        {
            grayedOut.Key.color = grayedOut.Value;
        }
        grayedOutColors.Clear();

        switch (RemoteConfig.Current.YouTubeTranscriptionChoicesMode.Value)
        {
            // Default and any unrecognized value share this case.
            case YouTubeTranscriptionChoices.Mode.Default:
            default:
            YLog.UnityLogger(YLog.Level.Debug, "Default");

            // all modes available regardless of level
            chordMode = Transcription.ChartUsage.Chords;
            easyMelodyMode = Transcription.ChartUsage.ChordBasedMelody;
            intermediateMelodyMode = Transcription.ChartUsage.TransposedBass;
            advancedMelodyMode = Transcription.ChartUsage.Melody;
            // Shows again what an earlier showing of this kept page hid.
            HideDisabledModes();
            break;

            case YouTubeTranscriptionChoices.Mode.LevelDependentWithHideInActive:
            YLog.UnityLogger(YLog.Level.Debug, "LevelDependentWithHideInActive");

            // level dependent - hide disbaled modes
            chordMode = Transcription.ChartUsage.Chords;
            easyMelodyMode = Transcription.ChartUsage.ChordBasedMelody;

            // Levels up to and including 3 get only chord and easy melody. For example, 3.0 leaves
            // intermediate and advanced Undefined, while 3.5 enables them.
            if (LegacySingleton<ProgressManager>.Instance.Current.MasterLevel <= 3f)
            {
                intermediateMelodyMode = Transcription.ChartUsage.Undefined;
                advancedMelodyMode = Transcription.ChartUsage.Undefined;
            }
            else
            {
                intermediateMelodyMode = Transcription.ChartUsage.TransposedBass;
                advancedMelodyMode = Transcription.ChartUsage.Melody;
            }

            HideDisabledModes();
            break;

            case YouTubeTranscriptionChoices.Mode.LevelDependentWithShowInActive:
            YLog.UnityLogger(YLog.Level.Debug, "LevelDependentWithShowInActive");

            // level dependent but show all disabled ones in ash version
            chordMode = Transcription.ChartUsage.Chords;
            easyMelodyMode = Transcription.ChartUsage.ChordBasedMelody;

            if (LegacySingleton<ProgressManager>.Instance.Current.MasterLevel <= 3f)
            {
                intermediateMelodyMode = Transcription.ChartUsage.Undefined;
                advancedMelodyMode = Transcription.ChartUsage.Undefined;
            }
            else
            {
                intermediateMelodyMode = Transcription.ChartUsage.TransposedBass;
                advancedMelodyMode = Transcription.ChartUsage.Melody;
            }

            // Graying leaves every slot's visibility as it was, so a slot hidden by an earlier
            // showing in a hiding mode stays hidden here.
            GrayOutDisabledModes();
            break;
        }

        // Instrument specific overrides
        HideInstrumentSpecifidModes();
    }

    /// <summary>
    /// Runs last, so these settings replace whatever the config case chose. For a bass player, the
    /// chord slot still yields Chords but is labelled as the easy bass line, the advanced slot
    /// yields Bass, and the easy and intermediate melody slots are hidden. The labels are not set
    /// back for other instruments. Hidden slots are shown again only by HideDisabledModes on a
    /// later showing.
    /// </summary>
    private void HideInstrumentSpecifidModes()
    {
        //If Bass Player
        if (ProgressManager.LegacyCurrentInstrument == Instrument.BASS)
        {
            chordText.text = "Bass line - Easy";
            advancedText.text = "Bass line - Advanced";

            // Set regardless of level, so for a bass player the advanced slot always yields Bass,
            // even where the level check left it Undefined and the slot was grayed.
            advancedMelodyMode = Transcription.ChartUsage.Bass;

            easyMelodyButton.SetActive(false);
            easyMelodyLine.SetActive(false);
            intermediateMelodyButton.SetActive(false);
            intermediateMelodyLine.SetActive(false);
        }

        //If Ukulele Player, advanced mode is not available
        if (ProgressManager.LegacyCurrentInstrument == Instrument.UKULELE)
        {
            // Only hides the slot; advancedMelodyMode keeps its value.
            advancedMelodyButton.SetActive(false);
            advancedMelodyLine.SetActive(false);
        }
    }

    /// <summary>
    /// Each button and its line follow the same test, so this also resets visibility left over from
    /// the instrument overrides of an earlier showing.
    /// </summary>
    private void HideDisabledModes()
    {
        chordButton.SetActive(chordMode != Transcription.ChartUsage.Undefined);
        chordLine.SetActive(chordMode != Transcription.ChartUsage.Undefined);
        easyMelodyButton.SetActive(easyMelodyMode != Transcription.ChartUsage.Undefined);
        easyMelodyLine.SetActive(easyMelodyMode != Transcription.ChartUsage.Undefined);
        intermediateMelodyButton.SetActive(intermediateMelodyMode != Transcription.ChartUsage.Undefined);
        intermediateMelodyLine.SetActive(intermediateMelodyMode != Transcription.ChartUsage.Undefined);
        advancedMelodyButton.SetActive(advancedMelodyMode != Transcription.ChartUsage.Undefined);
        advancedMelodyLine.SetActive(advancedMelodyMode != Transcription.ChartUsage.Undefined);
    }

    /// <summary>
    /// When this runs, only intermediate and advanced can be Undefined, because the gray case sets
    /// chord and easy melody first. Each grayed colour's original is recorded in grayedOutColors
    /// for the next showing.
    /// </summary>
    private void GrayOutDisabledModes()
    {
        if (chordMode == Transcription.ChartUsage.Undefined)
        {
            GrayOutObjectAndChildrenColors(chordButton);
        }
        if (easyMelodyMode == Transcription.ChartUsage.Undefined)
        {
            GrayOutObjectAndChildrenColors(easyMelodyButton);
            GrayOutObjectAndChildrenColors(easyMelodyLine);
        }
        if (intermediateMelodyMode == Transcription.ChartUsage.Undefined)
        {
            GrayOutObjectAndChildrenColors(intermediateMelodyButton);
            GrayOutObjectAndChildrenColors(intermediateMelodyLine);
        }
        if (advancedMelodyMode == Transcription.ChartUsage.Undefined)
        {
            GrayOutObjectAndChildrenColors(advancedMelodyButton);
            GrayOutObjectAndChildrenColors(advancedMelodyLine);
        }
    }

    /// <summary>
    /// Each Text and Image becomes its own grayscale value at alpha 0.3. Example: red (1,0,0,1)
    /// turns into about (0.299,0.299,0.299,0.3). GetComponentsInChildren also returns the object's
    /// own components, so those are converted twice. A gray color maps to itself, so the result is
    /// unchanged. Each color before graying is kept, so the next showing can put it back.
    /// </summary>
    private static void GrayOutObjectAndChildrenColors(GameObject go)
    {
        foreach (var text in go.GetComponents<Text>())
        {
            // Only the first colour seen is stored. When GetComponentsInChildren revisits the
            // object's own components, the true original is kept rather than the gray one.
            if (!Instance.grayedOutColors.ContainsKey(text)) Instance.grayedOutColors[text] = text.color;
            Color grayColor = text.color;
            grayColor = new Color(grayColor.grayscale, grayColor.grayscale, grayColor.grayscale, FadeOutAlphaValue);
            text.color = grayColor;
        }

        foreach (var image in go.GetComponents<Image>())
        {
            if (!Instance.grayedOutColors.ContainsKey(image)) Instance.grayedOutColors[image] = image.color;
            Color grayColor = image.color;
            grayColor = new Color(grayColor.grayscale, grayColor.grayscale, grayColor.grayscale, FadeOutAlphaValue);
            image.color = grayColor;
        }

        foreach (var text in go.GetComponentsInChildren<Text>())
        {
            if (!Instance.grayedOutColors.ContainsKey(text)) Instance.grayedOutColors[text] = text.color;
            Color grayColor = text.color;
            grayColor = new Color(grayColor.grayscale, grayColor.grayscale, grayColor.grayscale, FadeOutAlphaValue);
            text.color = grayColor;
        }

        foreach (var image in go.GetComponentsInChildren<Image>())
        {
            if (!Instance.grayedOutColors.ContainsKey(image)) Instance.grayedOutColors[image] = image.color;
            Color grayColor = image.color;
            grayColor = new Color(grayColor.grayscale, grayColor.grayscale, grayColor.grayscale, FadeOutAlphaValue);
            image.color = grayColor;
        }
    }

    public void HandleChordTranscriptionClick()
    {
        HandleTranscriptionClick(chordMode);
    }

    public void HandleEasyTranscriptionClick()
    {
        HandleTranscriptionClick(easyMelodyMode);
    }

    public void HandleIntermediateTranscriptionClick()
    {
        HandleTranscriptionClick(intermediateMelodyMode);
    }

    public void HandleAdvancedTranscriptionClick()
    {
        HandleTranscriptionClick(advancedMelodyMode);
    }

    private void HandleTranscriptionClick(Transcription.ChartUsage hallOfFameChartUsageParam)
    {
        // Grayed slots still receive clicks; their Undefined mode is dropped here, so nothing
        // happens.
        if (hallOfFameChartUsageParam == Transcription.ChartUsage.Undefined)
            return;

        if (youTubeVideo != null)
        {
            YouTubePlaybackPage.WriteYouTubeToClipboard(youTubeVideo.VideoId, youTubeVideo.Title);
            ImportBackingTrack("https://www.youtube.com/watch?v=" + youTubeVideo.VideoId, hallOfFameChartUsageParam);
        }
    }

    private void ImportBackingTrack(string remoteUrl, Transcription.ChartUsage hallOfFameChartUsage)
    {
        // The same link object is passed to the importer and written into the result's score data,
        // so both use one source.
        var backingType = AudioLink.FromUrl(remoteUrl);

        Action<Transcription.ImportResult> onSuccess = result =>
        {
            // The transcribed-notes flag is true only when the import produced at least one event;
            // for example, zero events marks the song as having no transcribed notes.
            result.EditorScoreData.SetAudioLinkAndTranscribedNotesInfo(backingType, result.TranscribedEventCount > 0, hallOfFameChartUsage);

            // The save page reports whether the song went into My Songs; only then does the
            // callback go there after closing.
            SongSavePage.Show(EditorSong.BuildFrom(result.EditorScoreData), true, (_, savedIntoMySongs) => OnAfterImportCallback(savedIntoMySongs));
        };

        var progressListener = GenericWaitingScreen.StringProgressListener;

        var operation = BackingTrackImporter.ImportBackingTrackToEditor(backingType, hallOfFameChartUsage, ProgressManager.LegacyCurrentInstrument, progressListener);
        // Results are moved onto the main thread before the waiting screen's success or error
        // handler touches Unity objects.
        var observable = Observable.ObserveOnMainThread(operation);
        // AddTo ties the subscription to this page, so it is disposed when the page's object is
        // destroyed.
        GenericWaitingScreen.ShowFor(observable, onSuccess, HandleException, "Importing backing track...", !PlatformDefines.Android, false).AddTo(this);
    }

    private void HandleException(Exception exception)
    {
        var message = "Failed to import backing track.";

        // Importer errors show their message to the user. Any other exception gets only the
        // generic text and is logged as a warning.
        if (exception is BackingTrackImporter.ImportException)
            message += "\n\n" + exception.Message;
        else
            Debug.LogWarning("Failed to import backing track, error = " + exception);

        // Close is handed to the popup rather than called here, so the page stays open until the
        // popup uses it.
        GenericErrorPopup.Show(message, Close);
    }

    private void OnAfterImportCallback(bool savedIntoMySongs = false)
    {
        // Closes whether or not the song was saved.
        Close();

        if (savedIntoMySongs)
        {
            SongMenuPage.GoToMySongs(true);
        }
    }
}
