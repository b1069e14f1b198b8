/*
 * Tab view that loads a song's exercise data asynchronously and draws every played note onto a
 * chord diagram sized to the range of frets used. Initialize stores the song and calls Reload,
 * which switches the loading, failure and content faders around a UniRx subscription. On success
 * the handler extracts the beats and either shows a no-fretmap label or plots the notes.
 */
using UnityEngine;
using UnityEngine.UI;

using System;
using System.Collections.Generic;

using UniRx;

using Beat = PhoneGuitarTab.Tablature.GuitarPro.Beat;

public class SongFretmap : MonoBehaviour
{
	#region Fields

	[SerializeField]
	private Fader loadingIndicator;

	[SerializeField]
	private Fader loadingFailed;

	[SerializeField]
	private Fader content;

	[SerializeField]
	private SongChordsDiagramView chordVisualizer;

	[SerializeField]
	private Text noFretmapLabel;

	[SerializeField]
	public ChallengeColoring challengeColoring;
	#endregion

	#region Properties

	public Song SongData
	{
		get;
		private set;
	}
	#endregion

	#region Public methods

	public void Initialize( Song songData )
	{
		this.SongData = songData;

		this.challengeColoring.Populate( songData.WeeklyChallenge );

		this.Reload();
	}

	public void Reload()
	{
		this.loadingIndicator.Show();
		this.loadingFailed.Hide();
		this.content.Hide();

		// DoOnTerminate hides the spinner on success or error, and AddTo ties the subscription to
		// this component's lifetime.
		ExerciseDataLoader.LoadExerciseData( this.SongData )
			.DoOnTerminate( this.loadingIndicator.Hide )
			.Subscribe( this.HandleExerciseDataLoaded, ex => this.loadingFailed.Show() )
			.AddTo( this );
	}
	#endregion

	#region Implementation

	private void HandleExerciseDataLoaded( ExerciseDataNew data )
	{
		this.loadingIndicator.Hide();
		this.content.Show();

		var tabEvents = GuitarFreaksDiagramsHelper.GetChordDiagramBeatsList( data );

		var shouldPopulateFretmap = tabEvents != null && tabEvents.Count > 0;
		this.noFretmapLabel.gameObject.SetActive( !shouldPopulateFretmap );
		this.chordVisualizer.gameObject.SetActive( shouldPopulateFretmap );

		if( shouldPopulateFretmap )
		{
			this.chordVisualizer.InitializeDiagram( this.SongData.Instrument );
			this.PopulateNotes( tabEvents );
		}
	}

	private void PopulateNotes( List<Beat> tabEvents )
	{
		int minFret = 25;
		int maxFret = 0;

		// This buffer is reused and refilled for each beat; negative entries are skipped as
		// unplayed strings.
		sbyte[] frets = new sbyte[6];

		for( int i = 0; i < tabEvents.Count; i++ )
		{
			GuitarProFileTool.GetFretsAndActions( tabEvents[i], frets, null, null, null );

			for( int j = 0; j < frets.Length; j++ )
			{
				int fret = frets[j];

				if( fret >= 0 )
				{
					if( fret < minFret )
					{
						minFret = fret;
					}

					if( fret > maxFret )
					{
						maxFret = fret;
					}
				}
			}
		}


		// The window starts one fret below the lowest used fret and spans at least five frets, so
		// frets 3 to 7 give start 2 and 6 frets; with no played fret, start is 24 and the width is
		// 5.
		int startFret = minFret - 1;

		if( startFret < 0 )
			startFret = 0;


		int shownFrets = maxFret - startFret + 1;

		if( shownFrets < 5 )
			shownFrets = 5;

		this.chordVisualizer.InitializeDiagram( this.SongData.Instrument );
		this.chordVisualizer.ShowEmpty( shownFrets, startFret );

		for( int i = 0; i < tabEvents.Count; i++ )
		{
			GuitarProFileTool.GetFretsAndActions( tabEvents[i], frets, null, null, null );

			for( int j = 0; j < frets.Length; j++ )
			{
				int fret = frets[j];

				if( fret >= 0 )
				{
					// The row index is relative to the window, so fret 3 with start 2 lands in row
					// 0.
					this.chordVisualizer.AddNote( j, fret - startFret - 1, 0, NoteController.Mode.Playable );
				}
			}
		}
	}
	#endregion

	#region Event handlers

	public void OnPlayClicked()
	{
		SongLoader.PlaySong( SongData );
	}

	public void OnPracticeClicked()
	{
		SongLoader.PlaySong( SongData, true );
	}
	#endregion
}
