/*
 * Drives the create-content menu. It shows or hides the new-song and file-import options by
 * platform and current instrument, then sends a click either to a blank song in the editor or to a
 * score file import. A chosen file is read as bytes and parsed either as MusicXML or as Guitar
 * Pro; .gpx files are first converted to gp5 by a server request. The result is kept in
 * scoreBeingImported. The track selection menu then lists every non-drum track with a difficulty
 * estimate. Picking a track either runs instrument and string-count checks before opening the
 * editor, or, for users who are not string instrument users, enters gameplay directly in import
 * preview mode.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;
using MusicRepresentations;
using MusicScore;
using Newtonsoft.Json;
using UniRx;
using UnityEngine;
using Zenject;
using PhoneGuitarTab.Tablature.GuitarPro;
using BestHTTP;
using LanleTor;
using UnityEngine.UI;


public class CreateContentMenuPage : SimpleMenuPage<CreateContentMenuPage>
{
    private const string MusicXmlExtension = ".xml";
    private const string CompressedMusicXmlExtension = ".mxl";
    private const string GuitarProHelpUrl = "https://support.example/hc/en-us/articles/202536141";
    private const string MusicXmlHelpUrl = "https://support.example/hc/en-us/articles/207247365";

    [SerializeField] private GameObject newSongDescription;
    [SerializeField] private GameObject importFileDescription;
    [SerializeField] private Text importDescriptionText;
    [SerializeField] private Button newSongButton;
    [SerializeField] private GameObject importFileElement;

    /// <summary>
    /// Holds the score parsed from the last chosen file. The track menu's click handlers and the
    /// instrument and string-count checks read it later, so it must stay set until a track is
    /// opened.
    /// </summary>
    private IScore scoreBeingImported;
    
    protected override void Awake() {
        base.Awake();
        SetupMenu();
        
        // Standalone Linux has no native dialog, so the chosen path arrives through this static
        // event instead. The matching removal in OnDestroy stops the event from keeping a
        // reference to this page after it is destroyed.
        if (PlatformDefines.StandaloneLinux) {
            LinuxFileBrowserMenuPage.OnFileSelected += HandleScoreFileImporting;
        }
    }

    protected override void OnDestroy() {
        base.OnDestroy();
        
        if (PlatformDefines.StandaloneLinux) {
            LinuxFileBrowserMenuPage.OnFileSelected -= HandleScoreFileImporting;
        }
    }
    
    // MenuPage
    protected override void Close() {
        base.Close();
        
        // Clears the imported score so that nothing from one import carries over to the next time
        // the menu is used.
        scoreBeingImported = null;
    }
    
    // ReSharper disable once UnusedMember.Local - Exclude from ReSharper inspection to not get CI build errors
    [Obfuscation(Exclude = true)]
    public void OnCreateNewCollectionClicked() {
        EditCollectionPage.Show(new CollectionDetails(), null);
        Close();
    }

    // ReSharper disable once UnusedMember.Local - Exclude from ReSharper inspection to not get CI build errors
    [Obfuscation(Exclude = true)]
    public void OnCreateNewSongClicked() {
        DoForward(false);
    }

    // ReSharper disable once UnusedMember.Local - Exclude from ReSharper inspection to not get CI build errors
    [Obfuscation(Exclude = true)]
    public void OnUploadSongClicked() {
        DoForward(true);
    }

    // ReSharper disable once UnusedMember.Local - Exclude from ReSharper inspection to not get CI build errors
    [Obfuscation(Exclude = true)]
    public void OnImportHelpButtonPressed() {
        // Piano profiles get the MusicXML help page and every other instrument gets the Guitar Pro
        // one. This matches the file types offered in GetSupportedFileExtensions.
        var url = ShouldUseMusicXmlInsteadOfGuitarPro() ? MusicXmlHelpUrl : GuitarProHelpUrl;
        Application.OpenURL(url);
    }

    /// <summary>
    /// Chooses the check by score type. A parsed Score is judged by its tuning notes. A GpFile
    /// first uses the MIDI instrument of the track's channel and falls back to tuning notes when
    /// that instrument is not a guitar, bass or ukulele. Any other IScore throws
    /// NotImplementedException.
    /// </summary>
    private static Instrument GuessInstrumentFromScore(IScore score, int trackIndex) {
        var instrument = TypeHelpers.Match(score,
            (Score s) => InstrumentUtilities.GuessInstrumentFromTuningNotes(s.GetTuningNotes(trackIndex)),
            (GpFile gpFile) => {
                // The track stores only a channel index, which is looked up in the header's MIDI
                // channel table to get the instrument number.
                var channelIndex = gpFile.Body.Tracks[trackIndex].Channel;
                var midiInstrument = gpFile.Header.AdditionalInfo.MidiChannels[channelIndex].Instrument;
                if (MidiUtilities.InstrumentIsGuitar(midiInstrument)) {
                    return Instrument.Guitar;
                } else if (MidiUtilities.InstrumentIsBass(midiInstrument)) {
                    return Instrument.Bass;
                } else if (MidiUtilities.InstrumentIsUkulele(midiInstrument)) {
                    return Instrument.Ukulele;
                } else {
                    return InstrumentUtilities.GuessInstrumentFromTuningNotes(gpFile.GetTuningNotes(trackIndex));
                }
            },
            (IScore otherScore) => {
                throw new NotImplementedException("Need to have all exercise data loaded");
            }
        );

        return instrument;
    }

    /// <summary>
    /// For a GpFile this uses the track's string count. Otherwise it counts only the tuning entries
    /// greater than -1, so entries of -1 do not count as strings. For example, a tuning of
    /// {40,45,50,55,59,64,-1} counts 6 strings and returns false.
    /// </summary>
    private static bool HasMoreThanSixStrings(IScore score, int trackIndex) {
        return TypeHelpers.Match(score,
            (GpFile gpFile) => gpFile.GetStringCount(trackIndex) > 6,
            (IScore scoreWithTuning) => scoreWithTuning.GetTuningNotes(trackIndex).CountEntriesGreaterThan((sbyte)-1) > 6
        );
    }

    private static bool ShouldUseMusicXmlInsteadOfGuitarPro()
    {
        return ProfileManager.CurrentInstrument == Instrument.Piano;
    }

    private void SetupMenu() {
        // Import is shown when a native file dialog exists or on standalone Linux, which uses its
        // own browser page. It is never shown for drums.
        var showFileImport = (FileDialogFactory.Create() != null || PlatformDefines.StandaloneLinux)
                             && ProfileManager.CurrentInstrument != Instrument.Drums;
        
        var showNewSong = InstrumentUtilities.IsStringInstrumentUser;

        importDescriptionText.text = ShouldUseMusicXmlInsteadOfGuitarPro() ? "Upload a MusicXML file." : "Upload a .gp3, .gp4, .gp5 or .gpx file.";
        
        importFileDescription.SetActive(showFileImport);
        importFileElement.SetActive(showFileImport);
        newSongDescription.SetActive(showNewSong);
        newSongButton.gameObject.SetActive(showNewSong);
    }

    private void DoForward(bool uploadClicked) {
        // On iOS and Android only string instrument users may go on; everyone else gets a notice
        // popup. Other platforms skip this check.
        if (PlatformDefines.IOS || PlatformDefines.Android) {
            if (InstrumentUtilities.IsStringInstrumentUser) {
                if (uploadClicked) {
                    HandleImportScoreFileButtonClicked();
                } else {
                    HandleNewSongClicked();
                }
            } else {
                GenericChoicePopup.Show("This feature is not yet available on your platform.", 
                    "Song importing is currently only available in Mac and Windows.", 
                    new[] {"OK"}, 
                    null);
            }
        } else {
            if (uploadClicked) {
                HandleImportScoreFileButtonClicked();
            } else {
                HandleNewSongClicked();
            }
        }
    }
    
    private void HandleNewSongClicked() {
        KochavaController.TrackNewSongCreated();
        // Opens the editor on a blank song for the current profile instrument, then hides this
        // page.
        EditorUICanvas.ShowSong(SongUpload.CreateNewForInstrument(ProfileManager.CurrentInstrument));
        Hide();
    }

    private void HandleImportScoreFileButtonClicked() {
        KochavaController.TrackSongImportStarted();
        
        // The extension map depends on the instrument: MusicXML types for piano and Guitar Pro
        // types otherwise.
        var extensions = GetSupportedFileExtensions();

        var platformInterfaceBridge = FileDialogFactory.Create();
        
        // A native dialog passes the chosen path to HandleScoreFileImporting. On Linux without a
        // native dialog, the browser page raises OnFileSelected instead, which reaches the same
        // handler through the subscription made in Awake.
        if (platformInterfaceBridge != null) {
            platformInterfaceBridge.OpenFileDialog("Upload a score file", extensions, HandleScoreFileImporting);
        } else if (PlatformDefines.StandaloneLinux) {
            LinuxFileBrowserMenuPage.Show();
        }
    }

    private void HandleScoreFileImporting(string filePath) {
        // A null or empty path ends the import without any message.
        if(string.IsNullOrEmpty(filePath)) {
            return;
        }

        // Keeps only the text after the last '/' or '\'. If neither appears, LastIndexOfAny
        // returns -1 and the whole path is kept. For example, "C:\scores\song.gp5" gives
        // "song.gp5".
        string fileName = filePath.Substring(filePath.LastIndexOfAny(new char[] { '/', '\\' }) + 1);
        byte[] fileBytes;
        using(var fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read)) {
            using(var reader = new BinaryReader(fileStream)) {
                fileBytes = reader.ReadBytes((int)fileStream.Length);
            }
        }

        // An empty file stops here with a generic error instead of reaching a parser.
        if(fileBytes.Length == 0) {
            GenericErrorPopup.Show("Unfortunately something went wrong with file import.");
            return;
        }

        // MusicXML must be first uncompressed and then compressed to MXL format
        if (filePath.ToLower().EndsWith(MusicXmlExtension)) {
            fileBytes = MusicScore.Utilities.CompressMusicXmlToMxl(fileName, fileBytes);
        }

        // A plain .xml file has already been turned into MXL above, so both MusicXML forms reach
        // the same extraction step. All extension checks compare the lower-cased path.
        var isMusicXmlFile = filePath.ToLower().EndsWith(MusicXmlExtension) || filePath.ToLower().EndsWith(CompressedMusicXmlExtension);
        if (isMusicXmlFile) {
            var xmlBytes = MusicScore.Utilities.ExtractMusicXmlFromCompressedMxl(fileBytes);
            XmlDocument xmlDocument = PrivarenMusicXmlParser.GetXmlDocumentFromXmlBytes(xmlBytes);
            Score musicXmlFileScore = PrivarenMusicXmlParser.GetScoreFromXmlDocument(xmlDocument);
            scoreBeingImported = musicXmlFileScore;

            foreach (var musicxmlScorePart in musicXmlFileScore.Parts)
            {
                // This runs before the track menu is built, and that menu estimates difficulty
                // from this score.
                musicxmlScorePart.CreateTiedNoteReferences();
            }

            ShowTrackSelectionMenuForImportedScore(scoreBeingImported);
        } else {
            var isGpxFile = filePath.ToLower().EndsWith(".gpx");

            if (isGpxFile) {
                // A .gpx file is not parsed locally. Its bytes are sent base64-encoded to the
                // conversion endpoint, asking for gp5 back, while a waiting screen covers this
                // page.
                var data = Convert.ToBase64String(fileBytes);
                GenericWaitingScreen.StartWaiting(gameObject, "Processing...", false);
                var request = new ApiRequest("/songs/gp/convert", HTTPMethods.Post);
                request.AddParameter("data_base64", data);
                request.AddParameter("input_format", "gpx");
                request.AddParameter("output_format", "gp5");
                request.Execute<GpxProcessorResponse>(response => {
                    GenericWaitingScreen.StopWaiting(gameObject);
                    // The conversion counts only if the request succeeded, returned non-empty data
                    // and reports the format "gp5". Anything else shows an error and does not
                    // assign scoreBeingImported.
                    if(response.IsSuccess && !string.IsNullOrEmpty(response.Data.Base64DataString) && response.Data.Format == "gp5") {
                        fileBytes = Convert.FromBase64String(response.Data.Base64DataString);
                        scoreBeingImported = ImportGuitarProDataAndAddChordsAndDiagrams(fileBytes);
                        ShowTrackSelectionMenuForImportedScore(scoreBeingImported);
                    } else {
                        GenericErrorPopup.Show("Gpx file processing failed. Please try another format.", () => { });
                    }
                });
            } else {
                // Every extension other than .xml, .mxl and .gpx, such as .gp3, .gp4 and .gp5,
                // goes straight to the Guitar Pro importer.
                scoreBeingImported = ImportGuitarProDataAndAddChordsAndDiagrams(fileBytes);
                ShowTrackSelectionMenuForImportedScore(scoreBeingImported);
            }
        }
    }

    /// <summary>
    /// Response body of the conversion request. Its JSON keys carry the converted file as base64
    /// and the name of its format.
    /// </summary>
    public class GpxProcessorResponse {
        [JsonProperty("data_base64")]
        public string Base64DataString;
        
        [JsonProperty("format")]
        public string Format;
    }
    
    /// <summary>
    /// Parses the Guitar Pro bytes into a GpFile. It then adds detected chords and diagrams to that
    /// same object before returning it as an IScore.
    /// </summary>
    private IScore ImportGuitarProDataAndAddChordsAndDiagrams(byte[] fileBytes)
    {
        GpFile gpFile = GuitarProFileTool.ImportGuitarProData(fileBytes);
        GuitarProFileTool.DetectChordsAndAddDiagrams(gpFile);
        return gpFile;
    }

    /// <summary>
    /// Adds one menu entry for each non-drum track. Drum tracks are skipped, so an entry's position
    /// can differ from its track index; this is why each entry's click handler captures its own
    /// index.
    /// </summary>
    private void ShowTrackSelectionMenuForImportedScore(IScore score) {
        scoreBeingImported = score;
        
        TrackSelectionMenu.Show();
        
        // Here trackIndex holds the track count, which is read once before the loop starts.
        for (int trackIndex = score.TrackCount, i = 0; i < trackIndex; i++) {
            // Copied on each pass because the click handler runs later. A lambda that captured i
            // directly would see its value after the loop, which is the track count.
            var currentTrackIndex = i;

            if (score.IsDrumsTrack(i)) {
                continue;
            }

            var trackName = score.GetTrackName(i);
            
            //Score uploaded from PC might have track names null
            if (string.IsNullOrEmpty(trackName))
            {
                // Unnamed tracks are numbered from one; for example, index 0 becomes "Track 1".
                trackName = "Track " + (i + 1);
            }
            
            var difficultyEstimate = DifficultyEstimates.NotCalculatedDifficultyEstimate;
            
            try
            {
                // A MusicXML Score is used as it is. A GpFile is converted to a Score for the
                // estimator, once for each listed track.
                var trackScore = scoreBeingImported as Score ?? GuitarProToMusicScoreConverter.ConvertGuitarProToMusicScore((GpFile)scoreBeingImported);
                difficultyEstimate = Drasaren.WelEvaluator.ExerciseDifficulty.GetExerciseDifficulty(trackScore, ProfileManager.CurrentInstrument, i, null);
            }
            catch(NotImplementedException) {
                YLog.UnityLogger(YLog.Level.Warning, "Difficulty estimation not implemented for " + ProfileManager.CurrentInstrument);
                difficultyEstimate = DifficultyEstimates.NotCalculatedDifficultyEstimate;
            }
            MenuPage<TrackSelectionMenu>.Instance.ShowTrack(trackName, difficultyEstimate, () => OpenUpTrack(currentTrackIndex, difficultyEstimate));
        }
    }
    
    /// <summary>
    /// closeMenus hides both the track menu and this page. It is handed down so that it runs only
    /// at the end of whichever path is taken.
    /// </summary>
    private void OpenUpTrack(int trackIndex, float difficultyEstimate) {
        Action closeMenus = () => {
            TrackSelectionMenu.Hide();
            Hide();
        };
        var upload = SongUpload.CreateFromScoreMaintainingTrackIndex(scoreBeingImported, trackIndex, difficultyEstimate);

        if (InstrumentUtilities.IsStringInstrumentUser) {
            InstrumentCheckAndWarningPopup(upload, trackIndex, closeMenus);
        } else {
            // Instead of trying to imitate the level loading process of normal song import, go directly to the gameplay
            var scenesForCurrentInstrument = MainGameplayController.ScenesForCurrentInstrument();

            var song = upload.Song;
            var exerciseInfo = ExerciseDataNew.CustomSongFromScore(song, scoreBeingImported);
            ExerciseData exerciseData = exerciseInfo.ToExerciseEvents(null, null, false, null, true);
            
            var request = new LoadedSongData(song, exerciseInfo, null, exerciseData, null, null);
            
            // The menus are closed only when the gameplay-entry observable emits, so they stay up
            // until gameplay has been entered.
            MainGameplayController.Instance.EnterMainGameplay(new EvaluationInput(request, scenesForCurrentInstrument) { ImportPreviewMode = true}).Subscribe(_ => closeMenus());
        }
    }

    /// <summary>
    /// Keys are filter labels and values are extensions without dots; the map is passed to the
    /// native file dialog.
    /// </summary>
    private Dictionary<string, List<string>> GetSupportedFileExtensions() {
        var result = new Dictionary<string, List<string>>();

        if (ShouldUseMusicXmlInsteadOfGuitarPro())
        {
            result.Add("MusicXML", new List<string>() { "xml", "mxl" });
        }
        else
        {
            result.Add("GuitarPro", new List<string>() { "gp3", "gp4", "gp5", "gpx" });
        }
        
        return result;
    }
    
    /// <summary>
    /// If the guessed instrument differs from the profile instrument, the user can choose "OK"
    /// (result 0) to go on to the string-count check. Any other result only closes the menus. A
    /// matching instrument goes straight to the string-count check.
    /// </summary>
    private void InstrumentCheckAndWarningPopup(SongUpload upload, int trackIndex, Action callback) {
        var instrument = GuessInstrumentFromScore(scoreBeingImported, trackIndex);
        if (instrument != ProfileManager.CurrentInstrument) {
            var instrumentName = ProfileManager.CurrentInstrument.DisplayString().ToLower();
            var message = string.Format("This does not seem to be a {0} track. Continue anyway?", instrumentName);
            GenericChoicePopup.Show("Wrong instrument detected", 
                message, 
                new[] { "OK", "Cancel" },
                result => {
                    if (result == 0) {
                        StringCountCheckAndWarningPopup(upload, trackIndex, callback);
                    } else {
                        callback();
                    }
                });
        } else {
            StringCountCheckAndWarningPopup(upload, trackIndex, callback);
        }
    }
    
    private void StringCountCheckAndWarningPopup(SongUpload upload, int trackIndex, Action callback) {
        if (HasMoreThanSixStrings(scoreBeingImported, trackIndex)) {
            // Tracks with more than six strings show an error and hand callback to the popup, so
            // the editor is never opened for them.
            GenericErrorPopup.Show("Tabs with more than 6 strings are not supported", callback);
        } else {
            // The editor offers no track selection, so the upload's chosen track is what it opens.
            EditorUICanvas.ShowSong(upload);
            callback();
        }
    }
}
