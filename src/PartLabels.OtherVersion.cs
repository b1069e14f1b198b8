/*
 * Places one text label for each time section at the x position where that section's first measure
 * starts, shifted by 0.2, and hands texts and positions to the label grid. Labels are rebuilt when
 * the notation changes, when exercise data loads and when the position mapper recalculates. When
 * tab and staff are both visible, every label is an empty string.
 */
using System.Linq;
using UniRx;
using Zenject;

public sealed class PartLabels : UnityEngine.MonoBehaviour {

    [UnityEngine.SerializeField]
    private TextTimeGrid labelGrid;

    [UnityEngine.SerializeField]
    private PlaybackTimeTo3DPositionMapper timeToPositionMapper;

    private INotationState notationState;

    [UnityEngine.SerializeField]
    private float verticalPosition = 1.9f;

    // Dependency injection
    [Inject]
    public void Initialize(INotationState _notationState) {
        notationState = _notationState;
    }

    void Start() {
        // These are static events, so OnDestroy unsubscribes from them to keep a destroyed
        // component from being called.
        NotationState.OnNotationChanged += UpdateLabels;
        MainGameplayController.OnExerciseDataLoaded += HandleExerciseDataLoaded;
        timeToPositionMapper.OnPositionsRecalculated += UpdateLabels;

        // handle case when script is added after the needed data is loaded
        if (MainGameplayController.Instance.SongData != null && MainGameplayController.Instance.LoadedExerciseData != null)
            HandleExerciseDataLoaded(MainGameplayController.Instance.SongData, MainGameplayController.Instance.LoadedExerciseData);
    }

    private void OnDestroy() {
        MainGameplayController.OnExerciseDataLoaded -= HandleExerciseDataLoaded;
        NotationState.OnNotationChanged -= UpdateLabels;

        // Unity's overloaded null check is also true for a destroyed mapper, so the unsubscribe is
        // skipped in that case.
        if (timeToPositionMapper != null)
            timeToPositionMapper.OnPositionsRecalculated -= UpdateLabels;
    }

    private void HandleExerciseDataLoaded(SongData songData, ExerciseData exerciseData) {
        UpdateLabels(exerciseData.TimeSections, exerciseData.TimeGrid, timeToPositionMapper);
    }

    private void UpdateLabels() {
        //this covers refresh button from dev mode, cheat mode change, subtle changes in player etc.
        if (MainGameplayController.Instance != null && MainGameplayController.Instance.LoadedExerciseData != null) {
            var exerciseData = MainGameplayController.Instance.LoadedExerciseData;
            UpdateLabels(exerciseData.TimeSections, exerciseData.TimeGrid, timeToPositionMapper);
        }
    }

    private void UpdateLabels(System.Collections.Generic.IList<MusicScoreTimeSection> timeSections, MusicScoreTimeGrid musicScoreGrid, IPositionMapper<float> timeToPositionMapping) {
        var labels = timeSections.Select(sectioni => notationState.CurrentVisibleNotations == NotationState.Notations.TabAndStaff
            ? string.Empty
            : sectioni.SectionId).ToArray();
        var labelPositions = timeSections.Select(sectioni =>
            // set position slighly later, so text won't overlap line
            timeToPositionMapping.GetPosition(musicScoreGrid.GetAudioTimeForMusicScoreTime(sectioni.FirstMeasureIndex, 0)) + 0.2f).ToArray();

        labelGrid.SetTexts(labels, labelPositions, verticalPosition);
    }
}
