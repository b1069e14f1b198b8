/*
 * Menu page where the user pastes a backing track link. The static Show opens the page, fills the
 * field and switch, and words the transcription label for the current instrument. The submit
 * handler cleans and validates the text, and rejects or redirects some YouTube cases. It then
 * records the source type for analytics and hands the link to the editor canvas, first creating an
 * empty song if none is open.
 */
using UnityEngine;
using System;
using System.Text.RegularExpressions;
using UnityEngine.UI;

public class BackingTrackMenuPage : SimpleMenuPage<BackingTrackMenuPage>
{
    public Button SubmitBackgroundTrackUrlButton;
    public InputField SubmitBackgroundTrackUrlField;
    public Switch TranscriptionSwitch;
    [SerializeField] private Text TranscriptionLabel;

    //
    // Static methods
    //

    public static void Show(string url, bool transcription = false)
    {
        Show();
        Instance.Populate(url, transcription);

        string instrumentName = ProfileManager.CurrentInstrument == Instrument.Bass ? "bass notes" : "chords";
        Instance.TranscriptionLabel.text = string.Format("Automatically detect the {0} and create an exercise", instrumentName);
    }

    public void Populate(string url, bool transcription)
    {
        // An empty url keeps whatever text the field already holds.
        if (!string.IsNullOrEmpty(url))
        {
            SubmitBackgroundTrackUrlField.text = url;
        }

        TranscriptionSwitch.Value = transcription;
    }

    //
    // Handlers
    //

    public void HandleSubmitUrlButtonOnClick()
    {
        string trimmedUrl = SubmitBackgroundTrackUrlField.text.Trim();
        int startIndex = trimmedUrl.LastIndexOf("http");
        if (startIndex > 0)
        {
            trimmedUrl = trimmedUrl.Substring(0, startIndex);
        }

        if (ValidateUrl(trimmedUrl))
        {
            string urlType;
            VideoUrlParser parser = VideoUrlParser.Parse(trimmedUrl);

            if (parser.AudioUrlType == VideoUrlParser.AudioUrlTypes.YouTube)
            {
                if (DevKeys.YouTubeLinksInEditor.IsDisabled)
                {
                    GenericErrorPopup.Show("Failed to process audio file.");
                    return;
                }

                if (PlatformDefines.StandaloneLinux) // YTDL does not work on Linux
                {
                    MobileBackingTrackManager.Open();
                    return;
                }
            }

            if (parser.DomainType == VideoUrlParser.DomainTypes.Unknown)
                urlType = VideoUrlParser.GetHostDomain(parser.AudioURL); // Use domain URL as type if domain is unknown
            else
                urlType = parser.DomainType.ToString().ToLower();
            AnalyticsEvidenceHelper.BackingTrackSourceChoice(urlType);

            CloseAndLoadBackingTrack(trimmedUrl, TranscriptionSwitch.Value);
        }
        else
        {
            // Records the invalid-URL error unless it is already the last one; the popup then
            // shows the last error's message.
            if (ErrorFactory.GetLastError().code != ErrorCode.URL_INVALID)
            {
                ErrorFactory.SetErrorToReport(ErrorCode.URL_INVALID);
            }

            ShowErrorMessage(ErrorFactory.GetLastError().GetMessage());
        }
    }

    //
    // Private methods
    //

    static bool ValidateUrl(string url)
    {
        if (string.IsNullOrEmpty(url))
            return false;

        // RegExp: Validating URL
        // http://stackoverflow.com/a/6181420
        return Regex.IsMatch(url, @"^(https?):\/\/[^\s/$.?#].[^\s]*$", RegexOptions.Singleline | RegexOptions.IgnoreCase);
    }

    void ShowErrorMessage(string message)
    {
        GenericErrorPopup.Show(message);
    }

    void CloseAndLoadBackingTrack(string url, bool transcription)
    {
        // With no song open, it builds empty MIDI-based song data marked as MXL with a default
        // empty score and shows it, so LoadBackingTrack below has a song to load into.
        if (!EditorUICanvas.HasSongData)
        {
            var data = SongData.CreateEmptyDataForMIDI();
            data.EFType = SongData.EFTypes.MXL;
            var score = new SongScore(data, MusicScore.Utilities.CreateDefaultEmptyScore(), null);

            EditorUICanvas.ShowSong(new LocalSong(data, score));
        }

        EditorUICanvas.Instance.LoadBackingTrack(url, transcription);
        Close();
    }
}
