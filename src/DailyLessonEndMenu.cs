/*
 * Shows the end-of-lesson results: it plays a highscore sound and fills in note and chord hit
 * rates from the lesson metrics.
 */
using UnityEngine;
using UnityEngine.UI;

public class DailyLessonEndMenu : DailyLessonMenu {

    public GameObject NoteStatsRoot;

    public GameObject ChordStatsRoot;

    public Text NoteStatsText;

    public Text ChordStatsText;

    public override void Show() {
        base.Show();

        SoundClips.LoadSoundClip(AudioEngine.Instance, SoundClips.ClipId.SES_Highscore).Play(1f, false, false);

        var metrics = DailyLesson.LessonMetrics;
        var hasNoteStats = metrics.EvaluatedNotes != 0;
        var hasChordStats = metrics.EvaluatedChords != 0;

        // The hit rate is a percentage truncated to an int: 45 of 60 gives 75, and 2 of 3 gives
        // 66. With nothing evaluated, the block is hidden and no division happens.
        var noteScore = hasNoteStats ? 100f * metrics.SuccessfulNotes / metrics.EvaluatedNotes : 100f;
        NoteStatsText.text = hasNoteStats ? string.Format("{0} notes\n{1}% hit rate", metrics.SuccessfulNotes, (int) noteScore) : string.Empty;
        NoteStatsRoot.SetActive(hasNoteStats);

        var chordScore = hasChordStats ? 100f * metrics.SuccessfulChords / metrics.EvaluatedChords : 100f;
        ChordStatsText.text = hasChordStats ? string.Format("{0} chords\n{1}% hit rate", metrics.SuccessfulChords, (int) chordScore) : string.Empty;
        ChordStatsRoot.SetActive(hasChordStats);
    }
}
