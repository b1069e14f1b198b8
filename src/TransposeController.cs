/*
 * Chooses and applies a semitone transposition plus an octave shift so an exercise's note range
 * fits the user's saved vocal range. The constructor reads the user range from settings and the
 * exercise min, max and median from the evaluation state, picks an initial octave shift, then
 * restores the last transposition if it belongs to the loaded song or clears it. Semitones stay
 * within ±MaximumTranspositionSteps and reach further through the octave shift, which lives in the
 * static TransposeMenuPage.VisualOctaveShift. Changes go through ApplyTransposition or
 * ClearTransposition, which update the audio track, the voice evaluator and the remembered
 * per-song value, and publish the amount on SongTransposed.
 */
using UnityEngine;
using Drasaren.WelEvaluator;
using UniRx;

public class TransposeController
{
    private const int POSSIBLE_HARMONIZATION_OCTAVE_SHIFT_RANGE = 10;

    public int ExerciseMinNote;
    public int ExerciseMaxNote;
    public float UserMiddleNote;
    public int UserMaxNote;
    public int UserMinNote;

    private readonly VoiceEvaluator voiceEvaluator;
    private readonly ExerciseAudioTrack playableTrack;
    private readonly MidiSongPlayback midiSongPlayback;
    /// <summary>
    /// Source of the exercise's min, max and median notes and of the center-between helper used for
    /// both user and song ranges.
    /// </summary>
    private readonly EvaluationEventsState vx_TranspositionCommon;
    /// <summary>
    /// Bounds the semitone transposition to -6..+6; anything further is expressed through the
    /// octave shift, so the ends overlap (+6 at one octave sounds the same as -6 at the next).
    /// </summary>
    public readonly int MaximumTranspositionSteps = 6;

    /// <summary>
    /// Median note of the exercise, used instead of the range midpoint as the song's center when
    /// choosing the closest octave shift.
    /// </summary>
    private float DeviceMedialVoiceNote;

    /// <summary>
    /// Static, so every controller publishes on one stream; SongTransposed subscribers receive the
    /// new semitone amount from whichever instance last changed it, 0 on clear.
    /// </summary>
    private static readonly Subject<int> songTransposedSubject = new Subject<int>();

    public static readonly IObservable<int> SongTransposed = songTransposedSubject.AsObservable();

    public TransposeController
    (
        VoiceEvaluator voiceEvaluator,
        ExerciseAudioTrack playableTrack,
        MidiSongPlayback midiSongPlayback,
        EvaluationEventsState vx_TranspositionCommon
    )
    {
        this.voiceEvaluator = voiceEvaluator;
        this.playableTrack = playableTrack;
        this.midiSongPlayback = midiSongPlayback;
        this.vx_TranspositionCommon = vx_TranspositionCommon;

        // The user range is read once here; later settings changes are not seen by this instance.
        UserMaxNote = GlobalModelHolder.GlobalInstance.ModifyingUserSettingsModel.VoiceHighestMidi.Value;
        UserMinNote = GlobalModelHolder.GlobalInstance.ModifyingUserSettingsModel.VoiceLowestMidi.Value;
        UserMiddleNote = vx_TranspositionCommon.GetCenterBetween(UserMinNote, UserMaxNote);

        DeviceMedialVoiceNote = vx_TranspositionCommon.GetMedianNoteValue();

        // Fills ExerciseMinNote and ExerciseMaxNote by reference; these stay untransposed and are
        // not updated afterwards.
        vx_TranspositionCommon.GetMinAndMaxNoteValues(ref ExerciseMinNote, ref ExerciseMaxNote);

        // The octave shift is static UI state, so a nonzero value left from earlier is kept; a
        // fresh one is computed only when it is 0 and the raw exercise does not already fit the
        // user.
        if (!IsSongWithinUserRange() && ClosestOctaveShiftBetweenUserAndSong == 0)
        {
            ClosestOctaveShiftBetweenUserAndSong =
                GetClosestOctaveShift(DeviceMedialVoiceNote, UserMiddleNote);
        }

        // Runs last because restoring needs the fields above and ApplyTransposition notifies
        // subscribers.
        PreLoadTransposition();
    }

    /// <summary>
    /// Backed by TransposeMenuPage.VisualOctaveShift, so the value is shared with that page and
    /// every other controller and outlives this instance. Callers multiply it by MidiNotesPerOctave
    /// before adding it to notes.
    /// </summary>
    public int ClosestOctaveShiftBetweenUserAndSong
    {
        get
        {
            return TransposeMenuPage.VisualOctaveShift;
        }

        set
        {
            TransposeMenuPage.VisualOctaveShift = value;
        }
    }

    /// <summary>
    /// Includes the evaluator's semitone transposition but not the octave shift; callers add
    /// ClosestOctaveShiftBetweenUserAndSong * MidiNotesPerOctave themselves.
    /// </summary>
    public int SongTransposedMaxNote => ExerciseMaxNote + voiceEvaluator.ExerciseTranspositionSemitonesInstance;

    public int SongTransposedMinNote => ExerciseMinNote + voiceEvaluator.ExerciseTranspositionSemitonesInstance;

    public float SongTransposedMiddleNote => vx_TranspositionCommon.GetCenterBetween(SongTransposedMinNote, SongTransposedMaxNote);

    /// <summary>
    /// The track plays shifted, the evaluator expects the same shift, the value is remembered under
    /// the loaded song's id for PreLoadTransposition, and subscribers are notified. The octave
    /// shift is left untouched.
    /// </summary>
    private void ApplyTransposition(int semitonesTransposition)
    {
        playableTrack.TransposeSemitones = semitonesTransposition;
        voiceEvaluator.ExerciseTranspositionSemitonesInstance = semitonesTransposition;

        GlobalModelHolder.Instance.NonPersistentGlobalSettingsModel.PreviousSongTransposition = new SongTransposition(midiSongPlayback.LoadedSongData.Song.SongId, semitonesTransposition);
        songTransposedSubject.OnNext(semitonesTransposition);
    }

    /// <summary>
    /// Raises pitch one semitone while the song's lowest note, with transposition and octave shift,
    /// is still below the user's top note. At +6 it rolls to the next octave at -5: octave 0 at +6
    /// (6 semitones) becomes octave 1 at -5 (12 - 5 = 7), one higher; -6 is skipped because it
    /// would repeat the previous pitch.
    /// </summary>
    public void TransposeNoteUp()
    {
        var octaveShiftSemitones = ClosestOctaveShiftBetweenUserAndSong * MidiUtilities.MidiNotesPerOctave;
        if (SongTransposedMinNote + octaveShiftSemitones < UserMaxNote)
        {
            if (voiceEvaluator.ExerciseTranspositionSemitonesInstance <
                MaximumTranspositionSteps)
            {
                ApplyTransposition(voiceEvaluator.ExerciseTranspositionSemitonesInstance + 1);
            }
            else if (voiceEvaluator.ExerciseTranspositionSemitonesInstance == MaximumTranspositionSteps)
            {
                ClosestOctaveShiftBetweenUserAndSong++;
                ApplyTransposition(-MaximumTranspositionSteps + 1);
            }
        }
    }

    /// <summary>
    /// Mirror of TransposeNoteUp: lowers one semitone while the song's highest note stays above the
    /// user's bottom note, and at -6 rolls to the previous octave at +5 (-12 + 5 = -7).
    /// </summary>
    public void TransposeNoteDown()
    {
        var octaveShiftSemitones = ClosestOctaveShiftBetweenUserAndSong * MidiUtilities.MidiNotesPerOctave;
        if (SongTransposedMaxNote + octaveShiftSemitones > UserMinNote)
        {
            if (voiceEvaluator.ExerciseTranspositionSemitonesInstance >
                -MaximumTranspositionSteps)
            {
                ApplyTransposition(voiceEvaluator.ExerciseTranspositionSemitonesInstance - 1);
            }
            else if (voiceEvaluator.ExerciseTranspositionSemitonesInstance == -MaximumTranspositionSteps)
            {
                ClosestOctaveShiftBetweenUserAndSong--;
                ApplyTransposition(MaximumTranspositionSteps - 1);
            }
        }
    }

    /// <summary>
    /// A remembered transposition is reused only when its song id equals the loaded song's; the
    /// octave shift is not part of the record and stays as the constructor left it.
    /// </summary>
    private void PreLoadTransposition()
    {
        if (GlobalModelHolder.GlobalInstance.NonPersistentGlobalSettingsModel.PreviousSongTransposition.SongId ==
            midiSongPlayback.LoadedSongData.Song.SongId)
        {
            ApplyTransposition(
                GlobalModelHolder.GlobalInstance.NonPersistentGlobalSettingsModel.PreviousSongTransposition
                    .Semitones);
        }
        else
        {
            ClearTransposition();
        }
    }

    /// <summary>
    /// Resets evaluator and track directly instead of through ApplyTransposition, stores a record
    /// with an empty id and zero semitones, then publishes 0.
    /// </summary>
    private void ClearTransposition()
    {
        voiceEvaluator.ResetTransposition();
        playableTrack.TransposeSemitones = 0;

        GlobalModelHolder.Instance.NonPersistentGlobalSettingsModel.PreviousSongTransposition =
            new SongTransposition(string.Empty, 0);

        songTransposedSubject.OnNext(0);
    }

    /// <summary>
    /// Tries octave shifts -5..+5 and returns the one bringing songMiddleNote nearest
    /// userMiddleNote; the strict comparison keeps the lower shift on a tie. Example with 12 notes
    /// per octave: song 72, user 55 gives distance 5 at -1 and 7 at -2, so -1.
    /// </summary>
    private int GetClosestOctaveShift(float songMiddleNote, float userMiddleNote)
    {
        int closestOctaveShiftToUser = 0;
        float minDistanceMidi = MidiUtilities.MaximumMidiNoteNumber;
        for (int octaveShift = -5; octaveShift <= 5; octaveShift++)
        {
            float currentSongNoteMiddleShiftedByOctaves = songMiddleNote + octaveShift * MidiUtilities.MidiNotesPerOctave;
            float distance =
                Mathf.Abs(currentSongNoteMiddleShiftedByOctaves - userMiddleNote);
            if (distance < minDistanceMidi)
            {
                minDistanceMidi = distance;
                closestOctaveShiftToUser = octaveShift;
            }
        }

        return closestOctaveShiftToUser;
    }

    /// <summary>
    /// Picks the score part at the index given by the loaded song's exercise track id.
    /// </summary>
    public MusicScore.Part GetExerciseTrackPart()
    {
        MusicScore.Score score = midiSongPlayback.LoadedSongData.SongAndScore.Score;
        int trackIndex = midiSongPlayback.LoadedSongData.SongAndScore.ExerciseTrackId;
        return score.Parts[trackIndex];
    }

    /// <summary>
    /// When the raw exercise fits, semitones reset to 0 and the octave shift is kept; otherwise the
    /// helpers also overwrite the octave shift before the semitones are applied.
    /// </summary>
    public void TransposeSongToClosestRangePositionToUser()
    {

        if (IsSongWithinUserRange())
        {
            ApplyTransposition(0);
            return;
        }
        int relativeSongTransposition = GetRelativeSongTransposition();
        ApplyTransposition(relativeSongTransposition);
    }

    private int GetRelativeSongTransposition()
    {
        // A song wider than the user cannot fit whole, so its lowest note is aligned to the user's
        // lowest; otherwise the range is slid to sit inside.
        if (IsSongRangeWiderThanUserRange()) return GetTranspositionByMinNote();
        return GetTranspositionByClosestRange();
    }

    /// <summary>
    /// Sets the octave shift from the median first, then scans -6..+6 for the least overflow
    /// outside the user range, ties going to the smaller absolute shift. Example: user 48–64,
    /// shifted song 45–58: at 0 the overflow is 3, and +3 is the smallest shift reaching 0 (48–61),
    /// so it returns 3.
    /// </summary>
    private int GetTranspositionByClosestRange()
    {
        ClosestOctaveShiftBetweenUserAndSong =
            GetClosestOctaveShift(DeviceMedialVoiceNote, UserMiddleNote);

        int SongMiddleOctaveShiftedMinNote = ExerciseMinNote +
                                             ClosestOctaveShiftBetweenUserAndSong * MidiUtilities.MidiNotesPerOctave;
        int SongMidOctaveShiftedMaxNote = ExerciseMaxNote +
                                          ClosestOctaveShiftBetweenUserAndSong * MidiUtilities.MidiNotesPerOctave;

        int transposeUpDownSemitones = MaximumTranspositionSteps;
        int minDistance = MidiUtilities.MaximumMidiNoteNumber;
        for (int semitonesTransposition = -MaximumTranspositionSteps; semitonesTransposition <= MaximumTranspositionSteps; semitonesTransposition++)
        {
            int distance = GetDistanceOutsideUserRange(semitonesTransposition, SongMiddleOctaveShiftedMinNote,
                SongMidOctaveShiftedMaxNote);
            if (distance < minDistance || (distance == minDistance && Mathf.Abs(semitonesTransposition) < Mathf.Abs(transposeUpDownSemitones)))
            {
                minDistance = distance;
                transposeUpDownSemitones = semitonesTransposition;
            }
        }
        // Staying untransposed wins whenever it is no worse than the best found.
        int currentTransposingMinDistance = GetDistanceOutsideUserRange(0, SongMiddleOctaveShiftedMinNote, SongMidOctaveShiftedMaxNote);
        if (currentTransposingMinDistance <= minDistance) transposeUpDownSemitones = 0;
        return transposeUpDownSemitones;
    }

    /// <summary>
    /// Splits the gap UserMinNote - ExerciseMinNote into whole octaves, truncated toward zero, and
    /// a same-signed remainder, folding a remainder beyond ±6 into the next octave. Example:
    /// exercise min 31, user min 50, gap 19: octave 1, remainder 7, so octave 2 and -5 (31 + 24 - 5
    /// = 50). Gap -21: octave -1, remainder -9, so octave -2 and +3.
    /// </summary>
    private int GetTranspositionByMinNote()
    {
        int adjustMinNote = UserMinNote - ExerciseMinNote;

        ClosestOctaveShiftBetweenUserAndSong = adjustMinNote < 0
                                                   ? Mathf.CeilToInt((float)adjustMinNote /
                                                                      (float)MidiUtilities.MidiNotesPerOctave)
                                                   : Mathf.FloorToInt(
                                                       (float)adjustMinNote /
                                                       (float)MidiUtilities.MidiNotesPerOctave);

        // The C# remainder takes the dividend's sign, so the result stays in -11..11 with the
        // gap's sign.
        adjustMinNote %= MidiUtilities.MidiNotesPerOctave;

        if (adjustMinNote > MaximumTranspositionSteps)
        {
            ClosestOctaveShiftBetweenUserAndSong++;
            return adjustMinNote - MidiUtilities.MidiNotesPerOctave;
        }

        if (adjustMinNote < -MaximumTranspositionSteps)
        {
            ClosestOctaveShiftBetweenUserAndSong--;
            return adjustMinNote + MidiUtilities.MidiNotesPerOctave;
        }

        return adjustMinNote;
    }

    /// <summary>
    /// Sums how far the transposed minimum lies below UserMinNote and the transposed maximum above
    /// UserMaxNote; each part is clamped at 0, so a song fully inside scores 0.
    /// </summary>
    private int GetDistanceOutsideUserRange(int semitonesTransposition, int SongMiddleOctaveShiftedMinNote,
        int SongMidOctaveShiftedMaxNote)
    {
        int songPitchUp = SongMiddleOctaveShiftedMinNote + semitonesTransposition;
        int songPitchDown = SongMidOctaveShiftedMaxNote + semitonesTransposition;

        int distanceMinNoteToUserMinNote = Mathf.Clamp(UserMinNote - songPitchUp, 0,
            MidiUtilities.MaximumMidiNoteNumber);
        int distanceMaxNoteToUserMinNote = Mathf.Clamp(songPitchDown - UserMaxNote, 0,
            MidiUtilities.MaximumMidiNoteNumber);

        return distanceMinNoteToUserMinNote + distanceMaxNoteToUserMinNote;
    }

    /// <summary>
    /// Compares spans only, not where each range sits.
    /// </summary>
    private bool IsSongRangeWiderThanUserRange()
    {
        int voiceRange = ExerciseMaxNote - ExerciseMinNote;
        int userRange = UserMaxNote - UserMinNote;
        return voiceRange > userRange;
    }

    /// <summary>
    /// Uses raw exercise notes with no transposition or octave shift; both bounds are inclusive.
    /// </summary>
    private bool IsSongWithinUserRange()
    {
        return ExerciseMinNote >= UserMinNote &&
               !(ExerciseMaxNote > UserMaxNote);
    }

    private int GetPitchCurveTransposition()
    {
        return voiceEvaluator.PitchCurveTranspositionSemitonesInstance;
    }

    /// <summary>
    /// Immutable pair of a song id and the semitones applied to it, kept in the non-persistent
    /// global settings.
    /// </summary>
    public struct SongTransposition
    {
        public readonly string SongId;
        public readonly int Semitones;

        public SongTransposition(string songId, int semitones)
        {
            SongId = songId;
            Semitones = semitones;
        }
    }
}
