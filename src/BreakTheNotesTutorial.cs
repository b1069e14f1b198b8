/*
 * Runs a scripted tutorial for a voice-controlled paddle-and-ball game by building an ordered list
 * of TutorialNoteAreaState steps for the TutorialBase machinery. Each step pairs optional guide
 * text and a screen position with an optional completion observable and two callbacks. The
 * callbacks move the paddle, throw, pause, release or fade the ball, highlight notes and play
 * reference tones. Steps complete on voice evaluation (singing nearer the high or low end of the
 * range), on timers, or when the ball lines up horizontally with the paddle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Drasaren.WelEvaluator;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public class BreakTheNotesTutorial : TutorialBase
{
    /// <summary>
    /// Built once by DefineTutorialSteps from the constructor; Steps hands out this same list
    /// rather than a copy.
    /// </summary>
    private List<TutorialNoteAreaState> steps;
    private const string HighlightColor = "#6FC13EFF";
    private GuideStepsContent guideContent;
    private WelEvaluator evaluator;
    private BreakOutPaddle paddle;
    private BreakOutNoteRange noteRange;
    private BreakOutBall ball;
    private BreakOutVoiceMagnet voiceMagnet;
    private BreakOutScore score;
    private ISynth synth;
    private Action onTutorialDone;
    /// <summary>
    /// A voice evaluation counts toward a higher or lower step only when its activity level is
    /// strictly above this.
    /// </summary>
    private const float ActivityThreshold = 0.7f;

    public BreakTheNotesTutorial(GuideStepsContent guideContent, WelEvaluator evaluator, BreakOutNoteRange noteRange, BreakOutPaddle paddle, BreakOutBall ball, BreakOutVoiceMagnet voiceMagnet, BreakOutScore score, ISynth synth, Action onTutorialDone)
    {
        this.guideContent = guideContent;
        this.evaluator = evaluator;
        this.paddle = paddle;
        this.noteRange = noteRange;
        this.ball = ball;
        this.voiceMagnet = voiceMagnet;
        this.score = score;
        this.synth = synth;
        this.onTutorialDone = onTutorialDone;
        // Must run after the assignments above, because the step list converts methods on paddle
        // and ball into delegates and reads evaluator.VoiceEvaluationUpdated right away.
        DefineTutorialSteps();
    }

    public bool TutorialVisible
    {
        // Dereferences guideContent, so it must not be set after DisposeTutorial clears that
        // field.
        set { guideContent.gameObject.SetActive(value); }
    }

    /// <summary>
    /// Lets the guide content dispose its own tutorial state, then drops the reference.
    /// </summary>
    public void DisposeTutorial()
    {
        guideContent.DisposeTutorial();
        guideContent = null;
    }

    public override List<TutorialNoteAreaState> Steps
    {
        get { return steps; }
    }

    /// <summary>
    /// The observables are created here, but as cold UniRx sequences their timers and their voice
    /// or frame checks start only when a step subscribes to them. Steps five to nine and ten to
    /// fourteen form two scripted rounds. Each round throws the ball, pauses it once it lines up
    /// with the paddle, waits for the matching voice, releases the ball, fades it and then waits
    /// off screen.
    /// </summary>
    protected override void DefineTutorialSteps()
    {
        steps = new List<TutorialNoteAreaState>();
        steps.Add(new TutorialNoteAreaState("This is the <color=#6FC13EFF>paddle.</color> You\ncan control it with\nyour <color=#6FC13EFF>voice.</color>", null, TutorialNoteAreaState.ScreenPosition.CenterOfScreen, true, null, SetupNoteRange, paddle.TutorialStepStopGlow, 1f));
        steps.Add(new TutorialNoteAreaState("Sing <color=#6FC13EFF>higher</color> to move\nthe paddle up.", null, TutorialNoteAreaState.ScreenPosition.CenterOfScreen, false, WaitForHigherVoice(), delegate
        {
            // Reactivates the note range that SetupNoteRange hid at the end of the first step.
            noteRange.gameObject.SetActive(true);
            HighlightHigherNote();
            paddle.TutorialStepMoveDown();
        }, paddle.TutorialStepMoveUp, 1f));
        steps.Add(new TutorialNoteAreaState("Sing <color=#6FC13EFF>lower</color> to move\nthe paddle down.", null, TutorialNoteAreaState.ScreenPosition.CenterOfScreen, false, WaitForLowerVoice(), delegate
        {
            noteRange.HighlightNote(0);
            // Highlights index 0 and plays the smallest real step for 1.5 seconds as a pitch to
            // imitate.
            synth.PlayMidiNote(noteRange.RealSteps.Min(), TimeSpan.FromSeconds(0), TimeSpan.FromSeconds(1.5), 1);
        }, paddle.TutorialStepMoveDown, 1f));
        steps.Add(new TutorialNoteAreaState("Sweet! Now deflect the\nball with the paddle.", null, TutorialNoteAreaState.ScreenPosition.CenterOfScreen, false, WaitForSeconds(3.5), delegate
        {
            noteRange.EndHighlight();
        }, null, 1f));
        steps.Add(new TutorialNoteAreaState(null, null, TutorialNoteAreaState.ScreenPosition.CenterOfScreen, false, WaitForBallAlignedWithPaddle(), delegate
        {
            paddle.TutorialStepMoveCenter();
            ball.TutorialStepThrowTowardsBottomCorner();
        }, ball.Pause, 1f));
        steps.Add(new TutorialNoteAreaState(null, null, TutorialNoteAreaState.ScreenPosition.CenterOfScreen, false, WaitForLowerVoice(), HighlightLowerNote, delegate
        {
            paddle.TutorialStepMoveDown();
            ball.TutorialHideInstructionTexts();
        }, 1f));
        // Half a second after the lower voice is heard, the paused ball is released. It is then
        // faded over a two-second step and followed by a one-second off-screen wait.
        steps.Add(new TutorialNoteAreaState(null, null, TutorialNoteAreaState.ScreenPosition.OutOfScreen, false, WaitForSeconds(0.5), null, ball.ReleaseBall, 1f));
        steps.Add(new TutorialNoteAreaState(null, null, TutorialNoteAreaState.ScreenPosition.CenterOfScreen, false, WaitForSeconds(2), delegate
        {
            noteRange.EndHighlight();
        }, ball.FadeOut, 1f));
        steps.Add(new TutorialNoteAreaState(null, null, TutorialNoteAreaState.ScreenPosition.OutOfScreen, false, WaitForSeconds(1.0), null, null, 1f));
        steps.Add(new TutorialNoteAreaState(null, null, TutorialNoteAreaState.ScreenPosition.CenterOfScreen, false, WaitForBallAlignedWithPaddle(), ThrowBallTowardsTopCorner, ball.Pause, 1f));
        steps.Add(new TutorialNoteAreaState(null, null, TutorialNoteAreaState.ScreenPosition.CenterOfScreen, false, WaitForHigherVoice(), HighlightHigherNote, delegate
        {
            paddle.TutorialStepMoveUp();
            ball.TutorialHideInstructionTexts();
        }, 1f));
        steps.Add(new TutorialNoteAreaState(null, null, TutorialNoteAreaState.ScreenPosition.CenterOfScreen, false, WaitForSeconds(0.5), null, ball.ReleaseBall, 1f));
        steps.Add(new TutorialNoteAreaState(null, null, TutorialNoteAreaState.ScreenPosition.CenterOfScreen, false, WaitForSeconds(2), delegate
        {
            noteRange.EndHighlight();
        }, ball.FadeOut, 1f));
        steps.Add(new TutorialNoteAreaState(null, null, TutorialNoteAreaState.ScreenPosition.OutOfScreen, false, WaitForSeconds(1.0), null, null, 1f));
        // Final step: records completion in user settings and invokes the caller's callback.
        steps.Add(new TutorialNoteAreaState("That's it! Now collect\nall the gems to win!", null, TutorialNoteAreaState.ScreenPosition.CenterOfScreen, true, null, MarkTutorialDone, onTutorialDone, 1f));
    }

    private void ThrowBallTowardsTopCorner()
    {
        ball.TutorialStepThrowTowardsTopCorner();
    }

    /// <summary>
    /// Treats index 0 as the low target, while HighlightHigherNote pairs index 1 with HighestNote.
    /// Shows the ball's lower-note text and plays LowestNote for 1.5 seconds.
    /// </summary>
    private void HighlightLowerNote()
    {
        noteRange.StartHighlight();
        noteRange.HighlightNote(0);
        ball.TutorialStepShowLowerText();
        synth.PlayMidiNote(noteRange.LowestNote, TimeSpan.FromSeconds(0), TimeSpan.FromSeconds(1.5), 1);
    }

    private void HighlightHigherNote()
    {
        noteRange.StartHighlight();
        noteRange.HighlightNote(1);
        ball.TutorialStepShowHigherText();
        synth.PlayMidiNote(noteRange.HighestNote, TimeSpan.FromSeconds(0), TimeSpan.FromSeconds(1.5), 1);
    }

    /// <summary>
    /// Prepares the scene for the first step. It hides the score, computes a middle note range and
    /// passes it to the voice magnet, sizes the paddle to the number of real steps and starts the
    /// paddle's glow.
    /// </summary>
    private void SetupNoteRange()
    {
        score.gameObject.SetActive(false);
        var lowestNote = 0;
        var highestNote = 0;
        // lowestNote and highestNote are outputs of this call and go straight to the voice magnet.
        noteRange.GetNoteRange(NoteRangePosition.Middle, new[] { 0, 2 }, out lowestNote, out highestNote);
        noteRange.UpdateNoteRangeLabels();
        voiceMagnet.SetNoteRange(lowestNote, highestNote);
        // The positions array is parallel to RealSteps, so the magnet gets one Y position per MIDI
        // step.
        voiceMagnet.SetMidiValuesAndPositions(noteRange.RealSteps, GetNotePositions());
        paddle.SetVisibleNotesAmount(noteRange.RealSteps.Count);
        paddle.FadeIn();
        paddle.TutorialStepStartGlow();
        // Stays hidden until the second step turns it back on.
        noteRange.gameObject.SetActive(false);
    }

    /// <summary>
    /// Maps each voice evaluation to true when the pitch is closer to HighestNote than to
    /// LowestNote and activity is high enough. Buffer(10, 1) then slides a ten-item window one
    /// evaluation at a time, and the first all-true window completes the wait. With a range of 60
    /// to 64, a value of 63 is 1 from the top and 3 from the bottom, so it counts, while 62 is a
    /// tie and counts for neither. A single miss means ten further consecutive hits are needed.
    /// </summary>
    private IObservable<Unit> WaitForHigherVoice()
    {
        return evaluator.VoiceEvaluationUpdated.Select(state =>
        {
            var distanceToHighest = Mathf.Abs(noteRange.HighestNote - state.AccurateMidiValue);
            var distanceToLowest = Mathf.Abs(noteRange.LowestNote - state.AccurateMidiValue);
            return distanceToHighest < distanceToLowest && state.ActivityLevel > ActivityThreshold;
        }).Buffer(10, 1).Where(buffer => buffer.All(value => value == true)).Take(1).AsUnitObservable();
    }

    /// <summary>
    /// Mirror of WaitForHigherVoice: needs ten consecutive evaluations strictly closer to
    /// LowestNote with activity above the threshold.
    /// </summary>
    private IObservable<Unit> WaitForLowerVoice()
    {
        return evaluator.VoiceEvaluationUpdated.Select(state =>
        {
            var distanceToHighest = Mathf.Abs(noteRange.HighestNote - state.AccurateMidiValue);
            var distanceToLowest = Mathf.Abs(noteRange.LowestNote - state.AccurateMidiValue);
            return distanceToLowest < distanceToHighest && state.ActivityLevel > ActivityThreshold;
        }).Buffer(10, 1).Where(buffer => buffer.All(value => value == true)).Take(1).AsUnitObservable();
    }

    private IObservable<Unit> WaitForContinueOrTimeout(double seconds)
    {
        return new List<IObservable<Unit>>
        {
            guideContent.ContinueButton.OnClickAsObservable().Take(1).AsUnitObservable(), Observable.Timer(TimeSpan.FromSeconds(seconds)).Take(1).AsUnitObservable()
        }.Merge();
    }

    /// <summary>
    /// Emits one Unit after the given delay, measured from subscription, then completes.
    /// </summary>
    private IObservable<Unit> WaitForSeconds(double seconds)
    {
        return Observable.Timer(TimeSpan.FromSeconds(seconds)).Take(1).AsUnitObservable();
    }

    /// <summary>
    /// Polls every frame and completes on the first frame where the ball and paddle X positions
    /// differ by less than 1; Y is ignored.
    /// </summary>
    private IObservable<Unit> WaitForBallAlignedWithPaddle()
    {
        const float maxDistance = 1f;
        return Observable.EveryUpdate().Select(frame =>
        {
            var distance = Mathf.Abs(ball.TutorialGetPositionX() - paddle.TutorialGetPositionX());
            return distance < maxDistance;
        }).Where(aligned => aligned == true).Take(1).AsUnitObservable();
    }

    /// <summary>
    /// Samples the note range's Y position for each index from 0 to RealSteps.Count minus one; an
    /// empty range yields an empty array.
    /// </summary>
    private float[] GetNotePositions()
    {
        var positions = new float[noteRange.RealSteps.Count];
        for (var i = 0; i < positions.Length; i++)
        {
            positions[i] = noteRange.GetNoteYPos(i);
        }

        return positions;
    }

    /// <summary>
    /// Stores that the tutorial was finished by setting the settings flag's Value to true.
    /// </summary>
    private static void MarkTutorialDone()
    {
        UserSettings.BreakTheNotesTutorialDone.Value = true;
    }
}
