/*
 * Displays the current song transposition for singing: the resulting key name, the semitone count,
 * and two vertical bars comparing the user's vocal range with the song's transposed range. Awake
 * computes a fixed units-per-semitone factor and subscribes to the transposer's SongTransposed
 * stream. Button presses only call VocalTransposer, and the display refreshes when that stream
 * reports the new transposition. Any playback status change hides the page.
 */
using System;
using System.Linq;
using DG.Tweening;
using MusicScore;
using Drasaren.WelEvaluator;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class TransposeMenuPage : SimpleMenuPage<TransposeMenuPage>
{
    [SerializeField]
    private Text songTranspositionCount;
    [SerializeField]
    private Text songTranspositionString;
    [SerializeField]
    private RectTransform vocalNoteRangeRect;
    [SerializeField]
    private RectTransform songNoteRangeRect;
    [SerializeField]
    private Button transposeUpButton;
    [SerializeField]
    private Button transposeDownButton;
    private const float RangeLineMaxHeight = 460f;
    private VocalTransposer vocalTransposer;
    private VoiceEvaluator voiceEvaluator;
    private float lineScalingFactor = 10;
    public static int VisualOctaveShift;

    [Inject]
    private void Initialize(VocalTransposer vocalTransposer, VoiceEvaluator voiceEvaluator)
    {
        this.vocalTransposer = vocalTransposer;
        this.voiceEvaluator = voiceEvaluator;
    }

    protected override void Awake()
    {
        base.Awake();
        lineScalingFactor = CalculateLineScalingFactor();
        // AddTo(this) ties both subscriptions to this component's lifetime, disposing them when it
        // is destroyed.
        VocalTransposer.SongTransposed.Subscribe(HandleOnSongTransposed).AddTo(this);
        MainGameplayController.PlayStatusChanged.Subscribe(HandleOnPlayStatusChanged).AddTo(this);
        // The false flag fills the values without tweening. The counter text is still parsed on
        // this first call, so it must already hold an integer.
        UpdateUI(voiceEvaluator.ExerciseTranspositionSemitonesInstance, false);
    }

    public static Button TransposeDownButtonRef()
    {
        // Reads through the static Instance, so a page instance must already exist.
        return Instance.transposeDownButton;
    }

    private void HandleOnPlayStatusChanged(PlaybackState obj)
    {
        Hide();
    }

    private void HandleOnSongTransposed(int obj)
    {
        UpdateUI(obj);
    }
    
    private void UpdateUI(int songTransposition, bool animate = true)
    {
        UpdateTranspositionTexts(songTransposition, animate);
        UpdateNoteRanges(animate);
    }

    private float CalculateLineScalingFactor()
    {
        // Both ends are widened by the maximum transposition and an octave, so that either bar
        // fits at any transposition. For example, top 76 and bottom 45 with 24 semitones of buffer
        // per side give 100 - 21 = 79 semitones, and 460 / 79 ≈ 5.82 units per semitone.
        var topNote = Mathf.Max(
                          vocalTransposer.ExerciseMaxNote,
                          vocalTransposer.UserMaxNote) +
                      vocalTransposer.MaximumTranspositionSteps +
                      MidiUtilities.MidiNotesPerOctave; // Give it an end of octave buffer so that ends of the lines don't touch the edges
        var bottomNote = Mathf.Min(
                             vocalTransposer.ExerciseMinNote,
                             vocalTransposer.UserMinNote) -
                         vocalTransposer.MaximumTranspositionSteps -
                         MidiUtilities.MidiNotesPerOctave; // Give it an end of octave buffer so that ends of the lines don't touch the edges
        var noteDistance = topNote - bottomNote;
        return RangeLineMaxHeight / noteDistance;
    }

    private void UpdateTranspositionTexts(int songTransposition, bool animate = true)
    {
        var selectedPart = vocalTransposer.GetSelectedPart();
        UpdateSelectedTranspositionTexts(selectedPart, songTransposition, animate);
    }

    private void UpdateSelectedTranspositionTexts(Part selectedPart, int songTransposition, bool animate = true)
    {
        var originalKeySignature = selectedPart.Measures.First().StartKeys.First();
        var baseKeySignature = selectedPart.Measures.First().StartKeys.First();
        var targetMajorKeySignature = new KeySignature(originalKeySignature.Fifths, originalKeySignature.Mode);

        var rootNoteName = ChordLibrary.GetPitchClassForChordName(targetMajorKeySignature.GetKeySignatureRootNoteName());
        rootNoteName += songTransposition;

        // Sharp-side and neutral keys (Fifths of zero or more) spell the new root with sharps, and
        // flat keys spell it with flats.
        var usesSharps = originalKeySignature.Fifths >= 0;
        
        // C#'s % keeps the sign, so a shifted value of -3 stays -3, and the next step adds an
        // octave to bring it into range.
        rootNoteName = rootNoteName % 12;
        if (rootNoteName < 0) {
            rootNoteName += MidiUtilities.MidiNotesPerOctave;
        } else if (rootNoteName >= MidiUtilities.MidiNotesPerOctave) {
            rootNoteName -= MidiUtilities.MidiNotesPerOctave;
        }
        
        var rootNote = Utilities.GetPitchForMidiNote(rootNoteName, usesSharps);
        songTranspositionString.text = string.Format("{0} {1}", rootNote.GetNoteName(false), baseKeySignature.Mode);
        
        // Only jumps of more than one step tween the counter, over 0.12 seconds. Single up or down
        // steps change the text at once.
        var shouldAnimate = Mathf.Abs(int.Parse(songTranspositionCount.text) - songTransposition) > 1;
        if (animate && shouldAnimate)
        {
            DOTween.To(() => int.Parse(songTranspositionCount.text),
                       x => songTranspositionCount.text = Mathf.RoundToInt(x).ToString(),
                       (float)songTransposition,
                       0.12f);
        }
        else
        {
            songTranspositionCount.text = songTransposition.ToString();
        }
    }

    private void UpdateNoteRanges(bool animate = true)
    {
        var vocalLineHeight = (vocalTransposer.UserMaxNote - vocalTransposer.UserMinNote) * lineScalingFactor;
        var songLineHeight = (vocalTransposer.SongTransposedMaxNote - vocalTransposer.SongTransposedMinNote) * lineScalingFactor;
        
        vocalNoteRangeRect.SetYSize(vocalLineHeight);
        songNoteRangeRect.SetYSize(songLineHeight);

        // The song's centre note is moved by the closest octave shift so that its bar sits near
        // the singer's range. The centre difference in semitones times the scaling factor becomes
        // the bar's Y offset; for example, 3 semitones at 5.82 gives about 17.5 units.
        var selectedVocalTransposedCenterNote = vocalTransposer.SongTransposedMiddleNote +
                                              (MidiUtilities.MidiNotesPerOctave * vocalTransposer.ClosestOctaveShiftBetweenUserAndSong);
        var actualCenterNoteDifference = selectedVocalTransposedCenterNote - vocalTransposer.UserMiddleNote;
        
        var newScaledDelta = actualCenterNoteDifference * lineScalingFactor;
        if (animate)
        {
            songNoteRangeRect.DOLocalMoveY(newScaledDelta, 0.12f).SetEase(Ease.OutQuad);
        }
        else
        {
            songNoteRangeRect.SetY(newScaledDelta);
        }
        // Vocal rect is being set by animator
        vocalNoteRangeRect.SetY(0);
    }
    
    public void OnAutoSongTransposeButtonPress()
    {
        // These only ask VocalTransposer to change; the labels and bars update when its
        // SongTransposed stream fires.
        vocalTransposer.AutoTranspose();
    }

    public void OnSongTransposeUpButtonPress()
    {
        vocalTransposer.TransposeUp();
    }

    public void OnSongTransposeDownButtonPress()
    {
        vocalTransposer.TransposeDown();
    }
}
