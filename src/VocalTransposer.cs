/*
 * Lets the singer shift an exercise into their voice range and draws both ranges as bars. Start
 * reads the user's range from settings and the exercise's min, max and median from the note
 * helper, then sets the drawing scale. A shift is split into two parts. A semitone value in -6..6
 * is sent by ApplySongTransposition to both the audio track and the evaluator. An octave count is
 * kept in the static TransposeMenuPage.VisualOctaveShift, which here moves the drawn bar and
 * bounds the buttons. Every change raises OnSongTransposed and redraws.
 */
using System.Linq;
using DG.Tweening;
using MusicScore;
using Drasaren.WelEvaluator;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class VocalTransposer : MonoBehaviour
{
    public delegate void SongTransposedHandler();

    public static event SongTransposedHandler OnSongTransposed;
    
    private const int MaximumTranspositionSteps = 6;
    /// <summary>
    /// The octave search covers -5..+5 around the exercise, half this count each way.
    /// </summary>
    private const int OctavesToBeChecked = 10;
    
    /// <summary>
    /// Height in UI units that the padded combined range is scaled to fit.
    /// </summary>
    private const float RangeLineMaxHeight = 460;

    [SerializeField]
    private Text songTranspositionCount;
    
    [SerializeField]
    private Text songTranspositionString;

    [SerializeField]
    private RectTransform vocalNoteRangeRect;

    [SerializeField]
    private RectTransform songNoteRangeRect;

    private float exerciseMiddleNote;
    private int exerciseMinNote;
    private int exerciseMaxNote;

    private float userMiddleNote;
    private int userMaxNote;
    private int userMinNote;

    private VoiceEvaluator voiceEvaluator;
    private ExerciseAudioTrack exerciseAudioTrack;
    private EvaluationInput args;
    private EvaluationEventsState voiceNoteHelper;

    /// <summary>
    /// Backed by a static, so the value is shared and kept across instances of this component.
    /// </summary>
    public int ClosestOctaveShiftBetweenUserAndSong
    {
        get { return TransposeMenuPage.VisualOctaveShift; }
        set { TransposeMenuPage.VisualOctaveShift = value; }
    }

    private int SongTransposedMaxNote
    {
        get { return exerciseMaxNote + voiceEvaluator.ExerciseTranspositionSemitonesInstance; }
    }

    private int SongTransposedMinNote
    {
        get { return exerciseMinNote + voiceEvaluator.ExerciseTranspositionSemitonesInstance; }
    }

    private float SongTransposedMiddleNote
    {
        get { return voiceNoteHelper.GetCenterBetween(SongTransposedMinNote, SongTransposedMaxNote); }
    }

    [Inject]
    public void Initialize(VoiceEvaluator evaluator, ExerciseAudioTrack audioTrack, EvaluationInput songArgs, EvaluationEventsState noteHelper)
    {
        voiceEvaluator = evaluator;
        exerciseAudioTrack = audioTrack;
        args = songArgs;
        voiceNoteHelper = noteHelper;
    }

    private void Start()
    {
        userMaxNote = PrivarenSettings.VoiceHighestMidiValue;
        userMinNote = PrivarenSettings.VoiceLowestMidiValue;
        userMiddleNote = voiceNoteHelper.GetCenterBetween(userMinNote, userMaxNote);

        exerciseMiddleNote = voiceNoteHelper.GetMedianNoteValue();
        voiceNoteHelper.GetMinAndMaxNoteValues(ref exerciseMinNote, ref exerciseMaxNote);

        // An initial octave is picked only when the exercise does not fit, nothing is transposed
        // yet and no shift is stored, so a kept shift is not overwritten.
        if (!IsExerciseInUserRange() && voiceEvaluator.ExerciseTranspositionSemitonesInstance == 0 &&
            ClosestOctaveShiftBetweenUserAndSong == 0)
        {
            ClosestOctaveShiftBetweenUserAndSong = FindClosestOctaveShift(exerciseMiddleNote, userMiddleNote);
        }

        // Must run after both ranges are read, since the scale depends on them; until then the
        // field keeps its value of 10.
        lineScalingFactor = CalculateLineScalingFactor();
        
        UpdateUI(false);
    }

    public void OnAutoSongTransposeButtonPress()
    {
        UpdateAutomaticTransposition();
    }

    public void OnSongTransposeUpButtonPress()
    {
        int octaveShiftSemitones = ClosestOctaveShiftBetweenUserAndSong * 12;
        // Stepping up is allowed while the shifted song's lowest note stays below the user's top
        // note.
        if (SongTransposedMinNote + octaveShiftSemitones < userMaxNote)
        {
            if (voiceEvaluator.ExerciseTranspositionSemitonesInstance < 6)
            {
                ApplySongTransposition(voiceEvaluator.ExerciseTranspositionSemitonesInstance + 1);
            }
            else if (voiceEvaluator.ExerciseTranspositionSemitonesInstance == 6)
            {
                ClosestOctaveShiftBetweenUserAndSong++;
                ApplySongTransposition(-5);
            }
        }
    }

    public void OnSongTransposeDownButtonPress()
    {
        int octaveShiftSemitones = ClosestOctaveShiftBetweenUserAndSong * 12;
        // Mirror of stepping up: allowed while the shifted song's top note stays above the user's
        // lowest note, wrapping from -6 to octave-1 with +5.
        if (SongTransposedMaxNote + octaveShiftSemitones > userMinNote)
        {
            if (voiceEvaluator.ExerciseTranspositionSemitonesInstance > -6)
            {
                ApplySongTransposition(voiceEvaluator.ExerciseTranspositionSemitonesInstance - 1);
            }
            else if (voiceEvaluator.ExerciseTranspositionSemitonesInstance == -6)
            {
                ClosestOctaveShiftBetweenUserAndSong--;
                ApplySongTransposition(5);
            }
        }
    }

    private void UpdateUI(bool animate = true)
    {
        UpdateTranspositionTexts(animate);
        UpdateNoteRanges(animate);
    }

    private void UpdateTranspositionTexts(bool animate = true)
    {
        UpdateSelectedTranspositionTexts(GetExercisePart(), animate);
    }

    private void UpdateSelectedTranspositionTexts(Part part, bool animate = true)
    {
        // The key root comes from the first start key of the part's first measure.
        KeySignature originalKey = part.Measures.First().StartKeys[0];
        string originalMode = part.Measures.First().StartKeys[0].Mode;

        var instrumentKey = new KeySignature(originalKey.Fifths, originalKey.Mode);

        int transposedPitchClass =
            ChordLibrary.GetPitchClassForChordName(instrumentKey.GetKeySignatureRootNoteName());
        
        transposedPitchClass += voiceEvaluator.ExerciseTranspositionSemitonesInstance;

        var mode = originalKey.Fifths >= 0;
        // Wraps into 0..11. For example, root 1 with -3 gives -2; -2 % 12 is -2 in C#, so 12 is
        // added to give 10.
        transposedPitchClass %= 12;
        if (transposedPitchClass < 0)
        {
            transposedPitchClass += 12;
        }
        else if (transposedPitchClass >= 12)
        {
            transposedPitchClass -= 12;
        }

        var transposedKey = MusicScore.Utilities.GetPitchForMidiNote(transposedPitchClass, mode);
        songTranspositionString.text = $"{transposedKey.GetNoteName(false)} {originalMode}";

        // Reads the shown count back from the label, so the label must hold an integer. Jumps of
        // more than one semitone count up over 0.12 s; single steps are set directly.
        var diff = Mathf.Abs(int.Parse(songTranspositionCount.text) - voiceEvaluator.ExerciseTranspositionSemitonesInstance);
        if (animate && diff > 1)
        {
            DOTween.
                To(
                    () => int.Parse(songTranspositionCount.text), 
                    value => songTranspositionCount.text = Mathf.RoundToInt(value).ToString(), 
                    voiceEvaluator.ExerciseTranspositionSemitonesInstance, 
                    0.12f
                );
        }
        else
        {
            songTranspositionCount.text = voiceEvaluator.ExerciseTranspositionSemitonesInstance.ToString();
        }
    }

    private float lineScalingFactor = 10;

    private void UpdateNoteRanges(bool animate = true)
    {
        float userRangeHeight =  (userMaxNote - userMinNote) * lineScalingFactor;
        float songRangeHeight =  (SongTransposedMaxNote - SongTransposedMinNote) * lineScalingFactor;
        UIRectTransformUtility.SetSizeDeltaY(vocalNoteRangeRect, userRangeHeight);
        UIRectTransformUtility.SetSizeDeltaY(songNoteRangeRect, songRangeHeight);

        // The octave shift adds 12 per octave to the song's midpoint. For example, midpoint 64,
        // shift -1 and user midpoint 55 give -3 semitones, which is then multiplied by the scale.
        float songMiddleNote = SongTransposedMiddleNote + 12 * ClosestOctaveShiftBetweenUserAndSong;

        float middleNoteDifference = songMiddleNote - userMiddleNote;
        float songRangeOffset = middleNoteDifference * lineScalingFactor;

        if (animate)
        {
            songNoteRangeRect.DOLocalMoveY(songRangeOffset, 0.12f).SetEase(Ease.OutQuad);
        }
        else
        {
            UIRectTransformUtility.SetLocalPositionY(songNoteRangeRect, songRangeOffset);
        }

        // The user bar stays anchored at zero, and only the song bar is offset.
        UIRectTransformUtility.SetLocalPositionY(vocalNoteRangeRect, 0f);
    }

    private int FindClosestOctaveShift(float exerciseNote, float userNote)
    {
        int result = 0;
        float closestDistance = MidiUtilities.MaximumMidiNoteNumber;
        // Ties keep the lower octave. For example, with exercise 72 and user 55, -1 gives 60
        // (distance 5) and -2 gives 48 (distance 7), so the result is -1.
        for (int i = -OctavesToBeChecked / 2; i <= OctavesToBeChecked / 2; i++)
        {
            float shiftedNote = exerciseNote + i * 12;
            float distance = Mathf.Abs(shiftedNote - userNote);
            if (distance < closestDistance)
            {
                closestDistance = distance;
                result = i;
            }
        }
        return result;
    }

    private Part GetExercisePart()
    {
        Score score = args.LoadedSongData.SongAndScore.Score;
        int exerciseTrackId = args.LoadedSongData.SongAndScore.ExerciseTrackId;
        return score.Parts[exerciseTrackId];
    }

    private void UpdateAutomaticTransposition()
    {
        // The fit test uses the untransposed range; when it fits, transposition resets to 0 and
        // the octave shift is left as is.
        if (IsExerciseInUserRange())
        {
            ApplySongTransposition(0);
            return;
        }
        int semitoneCorrection = GetAutomaticSemitoneCorrection();

        ApplySongTransposition(semitoneCorrection);
    }

    private int GetAutomaticSemitoneCorrection()
    {
        // A wider exercise cannot fit, so its low notes are aligned; otherwise the semitones
        // outside the user's range are minimised.
        if (IsExerciseRangeLargerThanUserRange())
        {
            return GetLowNotesMatchingTransposition();
        }
        return GetMinimumRangeExceededTransposition();
    }
    
    private int GetMinimumRangeExceededTransposition()
    {
        // Resets the octave first, then tries every semitone from -6 to 6 on the octave-shifted
        // range, with ties favouring the smaller shift. For example, with user 50–70 and shifted
        // exercise 48–66, +2 through +4 all exceed by 0, so +2 is chosen.
        ClosestOctaveShiftBetweenUserAndSong = FindClosestOctaveShift(exerciseMiddleNote, userMiddleNote);
        int shiftedMinNote = exerciseMinNote + ClosestOctaveShiftBetweenUserAndSong * 12;
        int shiftedMaxNote = exerciseMaxNote + ClosestOctaveShiftBetweenUserAndSong * 12;
        int bestTransposition = 6;
        int lowestExceededCount = MidiUtilities.MaximumMidiNoteNumber;
        for (int i = -6; i <= 6; i++)
        {
            int totalRangeExceededCount = GetTotalRangeExceededCount(i, shiftedMinNote, shiftedMaxNote);
            if (totalRangeExceededCount < lowestExceededCount || (totalRangeExceededCount == lowestExceededCount && Mathf.Abs(i) < Mathf.Abs(bestTransposition)))
            {
                lowestExceededCount = totalRangeExceededCount;
                bestTransposition = i;
            }
        }
        // Returns 0 whenever staying put is as good as the best shift.
        int untransposedExceededCount = GetTotalRangeExceededCount(0, shiftedMinNote, shiftedMaxNote);
        if (untransposedExceededCount <= lowestExceededCount)
        {
            return 0;
        }
        return bestTransposition;
    }

    private int GetLowNotesMatchingTransposition()
    {
        // The octave part rounds toward zero, then the remainder (which takes the dividend's sign
        // in C#) is folded into -6..6. For example, a difference of 20 gives octave 1 and
        // remainder 8, which becomes octave 2 and -4, since 24-4=20.
        int semitoneDifference = userMinNote - exerciseMinNote;
        ClosestOctaveShiftBetweenUserAndSong = semitoneDifference < 0 ? 
            Mathf.CeilToInt(semitoneDifference / (float)12) : 
            Mathf.FloorToInt(semitoneDifference / (float)12);
        semitoneDifference %= 12;
        if (semitoneDifference > 6)
        {
            ClosestOctaveShiftBetweenUserAndSong++;
            return semitoneDifference - 12;
        }
        if (semitoneDifference < -6)
        {
            ClosestOctaveShiftBetweenUserAndSong--;
            return semitoneDifference + 12;
        }
        return semitoneDifference;
    }

    /// <summary>
    /// Counts the semitones by which the transposed range passes below the user's low note plus
    /// those above the high note, each floored at zero.
    /// </summary>
    private int GetTotalRangeExceededCount(int transposition, int minNote, int maxNote)
    {
        int transposedMinNote = minNote + transposition;
        int transposedMaxNote = maxNote + transposition;
        int belowRangeCount = Mathf.Clamp(userMinNote - transposedMinNote, 0, MidiUtilities.MaximumMidiNoteNumber);
        int aboveRangeCount = Mathf.Clamp(transposedMaxNote - userMaxNote, 0, MidiUtilities.MaximumMidiNoteNumber);
        return belowRangeCount + aboveRangeCount;
    }

    private bool IsExerciseRangeLargerThanUserRange()
    {
        int exerciseRange = exerciseMaxNote - exerciseMinNote;
        int userRange = userMaxNote - userMinNote;
        return exerciseRange > userRange;
    }
    
    private bool IsExerciseInUserRange()
    {
        return exerciseMinNote >= userMinNote && exerciseMaxNote <= userMaxNote;
    }

    private int GetCurrentOctaveCorrectionInSemitones()
    {
        return voiceEvaluator.PitchCurveTranspositionSemitonesInstance;
    }

    /// <summary>
    /// The audio and the evaluator receive the same semitone value, and subscribers are told before
    /// the UI redraws.
    /// </summary>
    private void ApplySongTransposition(int semitones)
    {
        exerciseAudioTrack.TransposeSemitones = semitones;
        voiceEvaluator.ExerciseTranspositionSemitonesInstance = semitones;
            
        if (OnSongTransposed != null)
        {
            OnSongTransposed();
        }
        
        UpdateUI();
    }

    private float CalculateLineScalingFactor()
    {
        // Pads the combined span by 18 semitones on each side. For example, exercise 60–72 and
        // user 48–67 give 30..90, so 460/60 ≈ 7.67 units per semitone.
        int range = 6 + 12;
        int maxNote = Mathf.Max(exerciseMaxNote, userMaxNote) + range;
        int minNote = Mathf.Min(exerciseMinNote, userMinNote) - range;
        int difference = maxNote - minNote;
        return RangeLineMaxHeight / difference;
    }
}
