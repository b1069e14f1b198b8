/*
 * Loads a song's exercise data and draws every fretted note of its non-chord beats on one fret
 * diagram. Initialize and Reload follow the same loading-fader flow as the chord tab, and on
 * success the beats are filtered to non-chords. PopulateNotes then makes two passes over them: the
 * first finds the lowest and highest fret used to size the diagram window, and the second adds
 * each note inside that window.
 */
using System;
using System.Collections.Generic;
using PhoneGuitarTab.Tablature.GuitarPro;
using UnityEngine;
using UnityEngine.UI;
using UniRx;

public class SongFretmap : MonoBehaviour
{
    //SongFretmap Elements
    [SerializeField]
    private Fader loadingIndicator;
    [SerializeField]
    private Fader loadingFailed;
    [SerializeField]
    private Fader content;
    
    //Chord Information
    [SerializeField]
    private SongChordsDiagramView chordVisualizer;
    [SerializeField]
    private SongPreviewDataAnalyser songPreviewDataAnalyser;
    [SerializeField]
    private Text noFretmapLabel;
    [SerializeField]
    public ChallengeColoring challengeColoring;
    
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

        songPreviewDataAnalyser.ExerciseData = data as GuitarProExerciseLoader.ExerciseData;
        loadingIndicator.Hide();
        content.Show();

        var song = songPreviewDataAnalyser.GetUniqueNoteGroups(-1);

        song = SongPreviewDataAnalyser.SelectNonChordsOnly(song);

        bool hasFretmap = song != null && song.Count > 0;

        noFretmapLabel.gameObject.SetActive(!hasFretmap);
        chordVisualizer.gameObject.SetActive(hasFretmap);
        if(hasFretmap)
        {
            chordVisualizer.InitializeDiagram(SongData.Instrument);
            PopulateNotes(song);
        }
    }


    private void PopulateNotes(List<PhoneGuitarTab.Tablature.GuitarPro.Beat> song)
    {
        // min starts above any expected fret and max starts at zero. If no beat has a fretted
        // note, min stays 25 and max stays 0, giving an offset of 24 and a count of -23, which the
        // five-fret floor raises to 5.
        var min = 25;
        var max = 0;
        // One six-slot buffer is reused for every beat in both passes; negative entries mark
        // unused strings and are skipped.
        var frets = new sbyte[6];
        for(int i=0; i<song.Count; i++)
        {
            GuitarProExerciseLoader.GetFretsAndActions(song[i], frets);

            for (int s = 0; s < frets.Length; s++)
            {
                var fret = frets[s];
                if (fret < 0)
                    continue;
                if (fret < min)
                    min = fret;
                if (fret > max)
                    max = fret;
            }
        }

        // The window starts one fret below the lowest fret used. For example, frets spanning 3 to
        // 7 give offset 2 and count 7-2+1 = 6, while frets spanning 5 to 6 give offset 4 and count
        // 3, raised to 5.
        var fretOffset = min-1;
        if (fretOffset < 0)
            fretOffset = 0;

        const int fixedFretCountOptions = 5;
        var fretCount = max - fretOffset + 1;
        if(fretCount < fixedFretCountOptions)
            fretCount = fixedFretCountOptions;

        var tuning = songPreviewDataAnalyser.GetTuningNotes();
        instrumentTuning = new sbyte[tuning.Length];
        Array.Copy(tuning, instrumentTuning, tuning.Length);

        chordVisualizer.InitializeDiagram(SongData.Instrument);
        chordVisualizer.ShowEmpty(fretCount, fretOffset);

        for(int i=0; i<song.Count; i++)
        {
            GuitarProExerciseLoader.GetFretsAndActions(song[i], frets);

            for(int j=0; j<frets.Length; j++)
            {
                var fret = frets[j];
                if (fret < 0)
                    continue;

                // Positions are relative to the window. With offset 2, fret 3 goes to position 0;
                // with offset 0, fret 1 goes to position 0 and an open string to -1.
                chordVisualizer.AddNote(j, fret - fretOffset - 1, 0, NoteController.State.Playable);
            }
        }
    }


    /// <summary>
    /// Callback used when the play button is pressed.
    /// </summary>
    public void OnPlayClicked()
    {
        PracticeSongSelection.ShowPracticeInstance(SongData);
    }


    /// <summary>
    /// Callback used when the practice button is pressed.
    /// </summary>
    public void OnPracticeClicked()
    {
        PracticeSongSelection.ShowPracticeInstance(SongData,hasBegginerDifficulty:true);
    }
}
