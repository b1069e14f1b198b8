/*
 * Loads a song's exercise data and shows the distinct chords in it: one list entry per chord name,
 * with the selected chord drawn on a fret diagram. Initialize stores the song and calls Reload,
 * which shows the loading fader and subscribes to the data request. On success
 * HandleExerciseDataLoaded filters the beats down to chords, toggles the empty-state label, and
 * fills chordData and the list. Every list entry calls OnChordClicked, which finds the selected
 * name in chordData by linear search and draws it, so chordData must be filled before any entry is
 * clicked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PhoneGuitarTab.Tablature.GuitarPro;
using UnityEngine;
using UnityEngine.UI;
using UniRx;

public class SongChords : MonoBehaviour
{
    //SongChords Elements
    [SerializeField]
    private Fader loadingIndicator;
    [SerializeField]
    private Fader loadingFailed;
    [SerializeField]
    private Fader content;
    [SerializeField]
    private Image colorCodeOnImage;
    
    //Chord Information
    [SerializeField]
    private ScrollList chordList;
    [SerializeField]
    private SongChordsDiagramView chordVisualizer;
    [SerializeField]
    private SongPreviewDataAnalyser songPreviewDataAnalyser;
    [SerializeField]
    private Text noChordLabel;
    [SerializeField]
    public ChallengeColoring challengeColoring;

    /// <summary>
    /// Frets and fingers for one chord, one entry per string; through IFrets it reads as its frets
    /// array, with Length 0 when frets is null.
    /// </summary>
    public class ChordContainer :IFrets
    {
        public string chordName;
        public sbyte[] frets;
        public sbyte[] fingers;

        public ChordContainer(string chordName, sbyte[] frets, sbyte[] fingers)
        {
            this.chordName = chordName;
            this.frets = frets;
            this.fingers = fingers;
        }


        #region IFrets implementation
        sbyte IFrets.this[int index] {
            get {
                return frets[index];
            }
        }

        int IFrets.Length {
            get {
                return frets==null?0:frets.Length;
            }
        }
        #endregion


    }


    List<ChordContainer> chordData;
    sbyte[] instrumentTuning;
    public SongData SongData { get; private set; }
    public void Initialize(SongData songData)
    {
        SongData = songData;
        challengeColoring.Populate(SongData.WeeklyChallenge);
        Reload();
    }
    public void Reload()
    {
        loadingIndicator.Show();
        loadingFailed.Hide();
        content.Hide();
        // DoOnTerminate hides the spinner on success and on error alike; AddTo ties the
        // subscription to this component so it is disposed when the component is destroyed.
        SongDataProvider.GetExerciseData(SongData)
            .DoOnTerminate(loadingIndicator.Hide)
            .Subscribe(HandleExerciseDataLoaded, ex =>
            {
                loadingFailed.Show();
            })
            .AddTo(this);

    }



    void HandleExerciseDataLoaded(ExerciseDataHolder data)
    {

        // The as cast leaves ExerciseData null when the loaded holder is not Guitar Pro exercise
        // data.
        songPreviewDataAnalyser.ExerciseData = data as GuitarProExerciseLoader.ExerciseData;
        content.Show();

        //Do not want to exclude things like fretmap in the future
        var song = songPreviewDataAnalyser.GetUniqueNoteGroups(-1);

        song = SongPreviewDataAnalyser.SelectChordsOnly(song);

        // A null or empty result from SelectChordsOnly shows only noChordLabel and skips the
        // diagram, the list and the color image.
        bool hasChords = song != null && song.Count > 0;

        noChordLabel.gameObject.SetActive(!hasChords);
        chordVisualizer.gameObject.SetActive(hasChords);
        chordList.gameObject.SetActive(hasChords);
        colorCodeOnImage.gameObject.SetActive(hasChords);
        if(hasChords)
        {
            chordVisualizer.InitializeDiagram(SongData.Instrument);
            PopulateChordList(song);
        }
    }


    private void PopulateChordList(List<PhoneGuitarTab.Tablature.GuitarPro.Beat> song)
    {
        // chordData is rebuilt from scratch, so a reload replaces every entry from an earlier
        // song.
        chordData=new List<ChordContainer>();
        var tuning = songPreviewDataAnalyser.GetTuningNotes();
        instrumentTuning = new sbyte[tuning.Length];
        Array.Copy(tuning, instrumentTuning, tuning.Length);
        var stringActions = new Dictionary<string, System.Action>();
        // Each beat gives one ChordContainer, even when its name repeats. stringActions keeps only
        // the first occurrence of a name, so a chord used three times appears once in the list,
        // and GetDataByName later resolves that name to its first container.
        for(int i=0; i<song.Count; i++)
        {
            {
                TabFingers.CreateChordFingerings(song[i]);
                // Six slots, one per string, filled by GetFretsAndActions.
                var frets = new sbyte[6];
                var fingers = new sbyte[6];//fingers depends on strings, not instrument
                GuitarProExerciseLoader.GetFretsAndActions(song[i], frets, stringFingers:fingers);
                var chordContainer = new ChordContainer( GuitarProFileTool.GetChordNameFromDiagram(song[i].ChordDiagram),frets,fingers );
                chordData.Add(chordContainer);

                if(!stringActions.ContainsKey(chordContainer.chordName))
                    stringActions.Add(chordContainer.chordName,OnChordClicked);
            }
        }

        chordList.AllowElementSnapping = true;
        // chordData[0] exists here because the caller runs this only when the beat list is
        // non-empty; the first chord is preselected, and OnChordClicked draws it right away.
        chordList.PopulateList(stringActions,chordData[0].chordName);
        OnChordClicked();

    }



    /// <summary>
    /// Callback used when either the play or practice button is pressed.
    /// </summary>
    public void OnPlayClicked()
    {
        PracticeSongSelection.ShowPracticeInstance(SongData);
    }


    /// <summary>
    /// Callback used when either the practice button is pressed.
    /// </summary>
    public void OnPracticeClicked()
    {
        PracticeSongSelection.ShowPracticeInstance(SongData,hasBegginerDifficulty:true);
    }



    //Callbacks from the chord list -----------------------------------
    public void OnChordClicked()
    {
        if(chordList.SelectedItem!=null)
        {
            var cc = GetDataByName(chordList.SelectedItem);
            chordVisualizer.ShowChord(cc,cc.fingers,songPreviewDataAnalyser.GetTuningNotes());
        }
    }

    /// <summary>
    /// Returns the first container whose name matches exactly, or null when none does.
    /// </summary>
    ChordContainer GetDataByName(string chordName)
    {
        foreach(var item in chordData)
        {
            if(item.chordName==chordName)
                return item;
        }
        return null;
    }

    //-------------------------------------------------------------------------



}
