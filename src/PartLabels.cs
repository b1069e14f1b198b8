/*
 * Places section labels at the first measure of each time section. Labels are rebuilt whenever
 * exercise data loads, the notation view changes or the position mapper recalculates. Start
 * subscribes to all three events, and OnDestroy unsubscribes from them.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Controls positions and values of part labels in gameplay.
/// </summary>
public class PartLabels : MonoBehaviour {

	[SerializeField] private TextTimeGrid labelGrid;
	[SerializeField] private PlaybackTimeTo3DPositionMapper timeToPositionMapper;

	[SerializeField] private float verticalPosition = 1.9f;

	// Use this for initialization
	private void Start () {
		NotationManager.OnNotationChanged += this.UpdateLabels;
		MainGameplayController.OnExerciseDataLoaded += this.HandleExerciseDataLoaded;
		this.timeToPositionMapper.OnPositionsRecalculated += this.UpdateLabels;
		// If the data was loaded before this component started, the load event has already fired,
		// so the labels are drawn here at once.
		if (SingletonBehaviour<MainGameplayController>.Instance.LoadedSongData != null
		    && SingletonBehaviour<MainGameplayController>.Instance.LoadedExerciseData != null) {
			this.HandleExerciseDataLoaded(SingletonBehaviour<MainGameplayController>.Instance.LoadedSongData, SingletonBehaviour<MainGameplayController>.Instance.LoadedExerciseData);
		}
	}

	private void OnDestroy()
	{
		MainGameplayController.OnExerciseDataLoaded -= this.HandleExerciseDataLoaded;
		NotationManager.OnNotationChanged -= this.UpdateLabels;
		if (this.timeToPositionMapper != null) {
			this.timeToPositionMapper.OnPositionsRecalculated -= this.UpdateLabels;
		}
	}

	private void HandleExerciseDataLoaded(Song songData, ExerciseScoreData score) {
		this.UpdateLabels(score.TimeSections, SingletonBehaviour<MainGameplayController>.Instance.TimeGrid, this.timeToPositionMapper);
	}

	private void UpdateLabels() {
		ExerciseScoreData score = SingletonBehaviour<MainGameplayController>.Instance.LoadedExerciseData;
        this.UpdateLabels(score.TimeSections, SingletonBehaviour<MainGameplayController>.Instance.TimeGrid, this.timeToPositionMapper);
	}

	private void UpdateLabels(IList<MusicScoreTimeSection> sections, MusicScoreTimeGrid timeGrid, IPlaybackTimeMapper<float> positionMapper) {
		// When tab and staff are both visible, every label text becomes empty, but a position is
		// still computed for each section, so the arrays keep the same length.
		var sectionIds = sections.Select(x => NotationManager.Instance.CurrentVisibleNotations == NotationManager.VisibleNotations.TabAndStaff ? string.Empty : x.SectionId).ToArray();
		// Each label sits at the mapped 3D position of beat 0 of its section's first measure,
		// moved forward by 0.2 units.
		var firstMeasurePositions = sections.Select(x => positionMapper.GetPosition(timeGrid.GetAudioTimeForMusicScoreTime(x.FirstMeasureIndex, 0d)) + 0.2f).ToArray();
		this.labelGrid.SetTexts(sectionIds, firstMeasurePositions, this.verticalPosition);
	}
}
