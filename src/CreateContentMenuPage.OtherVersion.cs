/*
 * Lets the user start a new song collection, create a blank song or import a score file, then
 * opens the result in the editor or a gameplay preview. Both song buttons pass through DoForward,
 * which gates by platform, editor rights and subscription before calling HandleNewSongClicked or
 * HandleImportScoreFileButtonClicked. An import goes through the file dialog into
 * HandleScoreFileImporting, which parses the file and fills the track selection menu. OpenUpTrack
 * then runs for the track the user picks. Both paths keep the song in dataBeingImported, which
 * OpenUpTrack reads and Close releases.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml;
using MusicScore;
using LanleTor;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public class CreateContentMenuPage : SimpleMenuPage<CreateContentMenuPage>
{
    /// <summary>
    /// Compared against the lowercased file path, so ".XML" and ".Xml" match as well.
    /// </summary>
    private const string MusicXmlExtension = ".xml";
    private const string CompressedMusicXmlExtension = ".mxl";

    private const string GuitarProHelpUrl = "https://support.example/hc/en-us/articles/202536141";
    private const string MusicXmlHelpUrl = "https://support.example/hc/en-us/articles/207247365";

    public Transform BottomButtonRoot;

    [SerializeField] GameObject newSongDescription;
    [SerializeField] GameObject importFileDescription;
    [SerializeField] Text importDescriptionText;
    [SerializeField] Button newSongButton;

    [SerializeField] GameObject importFileElement;

    /// <summary>
    /// Song being created or imported; set by HandleNewSongClicked or HandleScoreFileImporting,
    /// read by OpenUpTrack and released in Close.
    /// </summary>
    private LoadedSongData dataBeingImported;


    protected override void Awake()
    {
        base.Awake();
        SetupMenu();
    }

    protected override void Close()
    {
        base.Close();
        // Releases the pending song data once the base page has closed.
        Disposable.SafeDispose(ref dataBeingImported);
    }

    [ObfuscationAttribute(Exclude = true)]
    public void OnCreateNewCollectionClicked()
    {
        // Opens the collection editor on a fresh, empty collection and closes this page.
        EditCollectionPage.Show(new SongCollection(), null);
        Close();
    }

    [ObfuscationAttribute(Exclude = true)]
    public void OnCreateNewSongClicked()
    {
        DoForward(false);
    }

    [ObfuscationAttribute(Exclude = true)]
    public void OnUploadSongClicked()
    {
        DoForward(true);
    }

    [ObfuscationAttribute(Exclude = true)]
    public void OnImportHelpButtonPressed()
    {
        // Keyboard players get the MusicXML help page and every other instrument the GuitarPro
        // one, matching the file types offered by GetSupportedFileExtensions.
        string url = ShouldUseMusicXmlInsteadOfGuitarPro() ? MusicXmlHelpUrl : GuitarProHelpUrl;
        Application.OpenURL(url);
    }


    /// <summary>
    /// Picks an instrument for one track by the exercise's concrete type. MusicXML scores are
    /// judged by their tuning notes. GuitarPro tracks are judged first by the MIDI instrument of
    /// their channel. Any other exercise type throws.
    /// </summary>
    private static Instrument GuessInstrumentFromLoadedSongData(LoadedSongData songData, int trackId)
    {
        return TypeHelpers.Match<Instrument, SongExercise, MusicXmlExercise, GuitarProExercise>(songData.Exercise,
            musicXml => EditorUserTools.InstrumentFromTuningNotes(musicXml.GetTuningNotes()),
            guitarPro =>
            {
                // The track's channel number indexes the header's MIDI channel table, which holds
                // the instrument assigned to that channel.
                var trackNum = guitarPro.GuitarProFile.Body.Tracks[trackId].Channel;
                var instrumentId = guitarPro.GuitarProFile.Header.AdditionalInfo.MidiChannels[trackNum].Instrument;
                if (MidiUtilities.InstrumentIsGuitar(instrumentId))
                {
                    return Instrument.Guitar;
                }
                if (MidiUtilities.InstrumentIsBass(instrumentId))
                {
                    return Instrument.Bass;
                }
                if (MidiUtilities.InstrumentIsUkulele(instrumentId))
                {
                    return Instrument.Ukulele;
                }
                // No guitar, bass or ukulele MIDI instrument matched, so the guess falls back to
                // the track's tuning.
                return EditorUserTools.InstrumentFromTuningNotes(guitarPro.GetTuningNotes());
            },
            exercise => { throw new NotImplementedException("Need to have all exercise data loaded"); });
    }

    private static bool ShouldUseMusicXmlInsteadOfGuitarPro()
    {
        // Keyboard is the only instrument that uses MusicXML; all others use GuitarPro files.
        return ProfileManager.CurrentInstrument == Instrument.Keyboard;
    }

    private void SetupMenu()
    {
        // Import is offered only when the platform provides a file access service; the same check
        // guards the file dialog later.
        bool hasWriteAccessToLocalFiles = FileAccessProvider.GetFileAccess() != null;
        // Creating a blank song is shown only to string-instrument users.
        bool showNewSongCreation = EditorUserTools.IsStringInstrumentUser;

        importDescriptionText.text = ShouldUseMusicXmlInsteadOfGuitarPro()
            ? "Upload a MusicXML file."
            : "Upload a .gp3, .gp4 or .gp5 file.";


        importFileDescription.SetActive(hasWriteAccessToLocalFiles);
        importFileElement.SetActive(hasWriteAccessToLocalFiles);

        newSongDescription.SetActive(showNewSongCreation);
        newSongButton.gameObject.SetActive(showNewSongCreation);
    }

    /// <summary>
    /// On iOS and Android only string-instrument editor users who are not on keyboard proceed, with
    /// no subscription check; subscribers get a not-available popup and everyone else the
    /// subscription offer. On other platforms any subscriber proceeds. Non-subscribers get the
    /// offer, and this page closes.
    /// </summary>
    private void DoForward(bool isImport)
    {
        if (PlatformDefines.IOS || PlatformDefines.Android)
        {
            if (EditorUserTools.IsUgcStringInstrumentEditorUser && ProfileManager.CurrentInstrument != Instrument.Keyboard) 
            {
                if (isImport)
                {
                    this.HandleImportScoreFileButtonClicked();
                }
                else
                {
                    this.HandleNewSongClicked();
                }
            }
            else if (SingletonBehaviour<ProfileManager>.Instance.Current.HasSubscription())
            {
                GenericChoicePopup.Show("This feature is not yet available on your platform.", "Song importing is currently only available in Mac and Windows.", new string[]
                {
                    "OK"
                });
            }
            else
            {
                SubscriptionOffer.Open(true, null);
                this.Close();
            }
        }
        else if (SingletonBehaviour<ProfileManager>.Instance.Current.HasSubscription())
        {
            if (isImport)
            {
                this.HandleImportScoreFileButtonClicked();
            }
            else
            {
                this.HandleNewSongClicked();
            }
        }
        else
        {
            SubscriptionOffer.Open(true, null);
            this.Close();
        }
    }

    private void HandleNewSongClicked()
    {
        Analytics.TrackNewSongClicked();
        // Builds a blank song stored as MXL around a default empty score for the current
        // instrument, then opens it in the editor and hides this page.
        Song song = Song.CreateNew();
        song.EFType = Song.FileType.MXL;
        var exercise = new MusicXmlExercise(song, MusicScore.Utilities.CreateDefaultEmptyScore(4, 96, ProfileManager.CurrentInstrument), null);
        dataBeingImported = new LoadedSongData(song, exercise, null, null);
        EditorUICanvas.ShowSong(dataBeingImported);
        CreateContentMenuPage.Hide();
    }

    private void HandleImportScoreFileButtonClicked()
    {
        Analytics.TrackImportClicked();
        var FilterExtensions = this.GetSupportedFileExtensions();
        var fileAccess = FileAccessProvider.GetFileAccess();
        if (fileAccess != null)
        {
            // The dialog calls HandleScoreFileImporting with the chosen path; the filter shows
            // only the extensions for the current instrument.
            fileAccess.OpenFileDialog("Upload a score file", FilterExtensions, HandleScoreFileImporting);
        }
    }

	private void HandleScoreFileImporting(string filePath)
	{
        // An empty path means nothing was chosen, so nothing happens.
        if (string.IsNullOrEmpty(filePath))
            return;

        
        // Keeps the part after the last forward or back slash, so "songs/tune.xml" gives
        // "tune.xml"; with no slash, LastIndexOfAny returns -1 and the whole path is kept.
        string fileName = filePath.Substring(filePath.LastIndexOfAny(new[] { '/', '\\' }) + 1);

        byte[] fileBuffer = null;

        using (var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
        using (var reader = new BinaryReader(stream))
        {
            fileBuffer = reader.ReadBytes((int)stream.Length);
        }
            
        if (fileBuffer == null)
        {
            GenericErrorPopup.Show("Unfortunately something went wrong with file import.", null);
            return;
        }

        // Plain MusicXML is packed into the compressed MXL form first, so both XML extensions go
        // through the same extraction step below.
        if (filePath.ToLower().EndsWith(MusicXmlExtension))
        {
            fileBuffer = Utilities.CompressMusicXmlToMxl(fileName, fileBuffer);
        }

        // Any file whose extension is neither .xml nor .mxl is parsed as GuitarPro.
        bool wasOriginallyMusicXml = filePath.ToLower().EndsWith(MusicXmlExtension) || filePath.ToLower().EndsWith(CompressedMusicXmlExtension);

        SongExercise songData;
        var t = Song.CreateNew();
        if (wasOriginallyMusicXml)
        {
            var xmlData = Utilities.ExtractMusicXmlFromCompressedMxl(fileBuffer);
            XmlDocument doc = PrivarenMusicXmlParser.GetXmlDocumentFromXmlBytes(xmlData);
            var xmlSong = new MusicXmlExercise(t, PrivarenMusicXmlParser.GetScoreFromXmlDocument(doc),
                null);
            t.EFType = Song.FileType.MXL;
            songData = xmlSong;

            // Each part of the parsed score gets its tied-note references built before the song is
            // handed on.
            foreach (var part in xmlSong.MusicXmlScore.Parts)
            {
                Utilities.CreateTiedNoteReferences(part);
            }
        }
        else
        {
            // Not MusicXml so assume GuitarPro.
            var gpSong = new GuitarProExercise(t, fileBuffer);
            songData = gpSong;
            t.EFType = Song.FileType.GP;

            // Add chord diagrams
            GuitarProFileTool.DetectChordsAndAddDiagrams(gpSong.GuitarProFile);
        }
        
        // Stores the parsed song for OpenUpTrack, then lists its tracks; picking one calls
        // OpenUpTrack with that track's index.
        dataBeingImported = new LoadedSongData(t, songData, null, null);
        TrackSelectionMenu.Show();

		for (int k = songData.TrackCount, i=0; i < k; ++i)
		{
			// Drum tracks are left out of the list, but the remaining tracks keep their original
			// index.
			if (songData.IsDrumsTrack(i))
				continue;

			string trackName = songData.GetTrackName(i);
			if (string.IsNullOrEmpty(trackName))
			{
				// Unnamed tracks are labelled by their 1-based position, so index 2 shows as
				// "Track 3".
				trackName = "Track " + (i + 1);
			}

			var estimator = LanleTor.DifficultyEstimation.CreateEstimator();


            // Difficulty is estimated only for guitar, bass and keyboard; other instruments get
            // the not-calculated value.
            var difficulty = (ProfileManager.CurrentInstrument == Instrument.Guitar ||
                              ProfileManager.CurrentInstrument == Instrument.Bass ||
                              ProfileManager.CurrentInstrument == Instrument.Keyboard)
		        ? estimator.CalculateTrackDifficulty(songData, i)
		        : TrackDifficulty.NotCalculatedDifficultyEstimate;


			// Copies the loop index because a for loop's i is one shared variable, and a lambda
			// capturing it would see the final count when any track is picked.
			var trackId = i;
			TrackSelectionMenu.Instance.ShowTrack(trackName, difficulty, () => this.OpenUpTrack(trackId, difficulty));
		}
	}

    /// <summary>
    /// Records the picked track and a level on the song, then either opens the editor or starts a
    /// gameplay preview.
    /// </summary>
    private void OpenUpTrack(int trackId, float difficultyEstimate)
    {
        var song = dataBeingImported.Song;
        song.ExerciseTrackId = trackId;
        // The level is the difficulty truncated toward zero, so an estimate of 4.7 becomes level
        // 4.
        song.Level = (int)difficultyEstimate;
        dataBeingImported.Exercise.SelectTrack(trackId);

		// Hides both the track menu and this page, whether the song was opened or the warning was
		// cancelled.
		Action closeMenus = () =>
        {
			TrackSelectionMenu.Hide();
			CreateContentMenuPage.Hide();
		};

		// String-instrument editor users open the song in the editor, with a warning first when
		// the guessed instrument differs from the current one. Other users get an import preview
		// in gameplay.
		if (EditorUserTools.IsUgcStringInstrumentEditorUser)
        {
            if (GuessInstrumentFromLoadedSongData(dataBeingImported, trackId) != ProfileManager.CurrentInstrument)
            {
                GenericChoicePopup.Show("Wrong instrument detected", string.Format("This does not seem to be a {0} track. Continue anyway?", ProfileManager.CurrentInstrument.DisplayString().ToLower()), new[] { "OK", "Cancel" }, id =>
                {
                    // Choice 0 is "OK", which opens the editor anyway; "Cancel" only closes the
                    // menus.
                    if (id == 0)
                    {
                        EditorUICanvas.ShowSong(dataBeingImported);
						closeMenus();
                    }
					else
					{
						closeMenus();
					}
				});
            }
            else
            {
                EditorUICanvas.ShowSong(dataBeingImported);
				closeMenus();
			}
        }
        else
        {
            var scene = MainGameplayController.ScenesForCurrentInstrument();

            // The menus close only once the gameplay entry sequence emits.
            MainGameplayController.Instance.EnterMainGameplay(new GameplayLaunchParameters(dataBeingImported, scene) { ImportPreviewMode = true }).Subscribe(unit => closeMenus());
        }
    }

    /// <summary>
    /// Returns one file-dialog filter group for the current instrument, keyed by its display name,
    /// with extensions given without leading dots.
    /// </summary>
    private Dictionary<string, List<string>> GetSupportedFileExtensions()
    {
        var FilterExtensions = new Dictionary<string, List<string>>();

        if (ShouldUseMusicXmlInsteadOfGuitarPro())
        {
            FilterExtensions.Add("MusicXML", new List<string> { "xml", "mxl" });
        }
        else
        {
            FilterExtensions.Add("GuitarPro", new List<string> { "gp3", "gp4", "gp5" });
        }
        return FilterExtensions;
    }
}
