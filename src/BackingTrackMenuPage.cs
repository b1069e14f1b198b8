/*
 * Menu page where the user pastes a backing track URL and chooses whether chords or bass notes are
 * transcribed. Show either skips the form and loads the link at once, or fills the field and
 * switch. On submit the URL is unwrapped, checked with a regex and reported to analytics by
 * domain. It is then passed to the editor canvas, which first gets a new song if none is loaded.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Text.RegularExpressions;

public class BackingTrackMenuPage : SimpleMenuPage<BackingTrackMenuPage>
{
    public Button SubmitBackgroundTrackUrlButton;
    public NativeEditBox SubmitBackgroundTrackUrlField;
    [SerializeField]
    private Switch chordTranscriptionSwitch;
    [SerializeField]
    private Text transcriptionLabel;

    /// <summary>
    /// Any contour other than Undefined turns the switch on; with showTranscriptionOption false the
    /// page opens, loads the link and closes, and that false is also passed as loadDefault.
    /// </summary>
    public static void Show(string link, MusicTyping.ChordContours contour = MusicTyping.ChordContours.Undefined, bool showTranscriptionOption = true)
    {
        SimpleMenuPage<BackingTrackMenuPage>.Show();

        if (!showTranscriptionOption)
        {
            Instance.CloseAndLoadBackingTrack(link, contour, showTranscriptionOption);
            return;
        }

        Instance.Populate(link, contour != MusicTyping.ChordContours.Undefined);

        // Bass gives "bass notes"; every other instrument gives "chords".
        string trackTypeLabel = (ProfileManager.CurrentInstrument == Instrument.Bass) ? "bass notes" : "chords";
        Instance.transcriptionLabel.text = string.Format("Automatically detect the {0} and create an exercise", trackTypeLabel);
    }

    public void Populate(string link, bool transcribeChords)
    {
        // A null or empty link keeps whatever text the field already holds.
        if (!string.IsNullOrEmpty(link))
        {
            SubmitBackgroundTrackUrlField.text = link;
        }

        chordTranscriptionSwitch.Value = transcribeChords;
    }

    public void HandleSubmitUrlButtonOnClick()
    {
        SubmitBackgroundTrackUrlField.SetFocus(false);
        string url = SubmitBackgroundTrackUrlField.text.Trim();

        // Some sources send a wrapped url like https://www.site.example/en/start?link=https://some_url
        var instancesOfHttp = url.LastIndexOf("http");
        if (instancesOfHttp > 0)
        {
            url = url.Substring(instancesOfHttp);
        }

        if (ValidateUrl(url))
        {
            var audioUrlResult = MediaUrlProcessor.ProcessUrl(url);
            // YouTube links on standalone Linux stop here with a dialog, before analytics or
            // loading.
            if (audioUrlResult.AudioUrlType == SongAudioLink.AudioLinkType.YouTube && PlatformDefines.StandaloneLinux)
            {
                DspApiManager.ShowStreamingNotAvailableOnLinuxDialog();
                return;
            }

            string urlDomain;
            // Known domain types are reported by their lowercase enum name, unknown ones by the
            // domain MediaUrlProcessor extracts.
            if (audioUrlResult.DomainType == SongAudioLink.AudioDomainType.Unknown)
            {
                urlDomain = MediaUrlProcessor.GetDomain(audioUrlResult.AudioURL);
            }
            else
            {
                urlDomain = audioUrlResult.DomainType.ToString().ToLower();
            }

            SongAnalytics.SongNewBackingTrack(urlDomain);

            if (chordTranscriptionSwitch.Value)
            {
                CloseAndLoadBackingTrack(url, MusicTyping.ChordContours.Chords, false);
            }
            else
            {
                CloseAndLoadBackingTrack(url, MusicTyping.ChordContours.Undefined, false);
            }
        }
        else
        {
            GenericErrorPopup.Show("Invalid URL", null);
        }
    }

    private static bool ValidateUrl(string url)
    {
        if (string.IsNullOrEmpty(url))
        {
            return false;
        }

        Regex regex = new Regex("^(https?):\\/\\/[^\\s/$.?#].[^\\s]*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        return regex.IsMatch(url);
    }

    private void CloseAndLoadBackingTrack(string link, MusicTyping.ChordContours contour, bool loadDefault)
    {
        // A backing track needs a song to attach to, so one is created for the current instrument.
        if (!EditorUICanvas.HasSongData)
        {
            EditorUICanvas.ShowSong(SongUpload.CreateNewForInstrument(ProfileManager.CurrentInstrument));
        }

        // Only the Chords contour requests transcription; every other value loads the track alone.
        EditorUICanvas.Instance.LoadBackingTrack(link, contour == MusicTyping.ChordContours.Chords);
        Close();
    }
}
