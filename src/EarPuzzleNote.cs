/*
 * Handles a draggable note tile in a puzzle grid: a tap plays its pitch, and holding past a short
 * delay picks it up so it follows the pointer. Dropping it onto another slot swaps it with that
 * slot's note, and dropping it elsewhere sends it back to its own slot. A small state machine
 * (NoteState) drives both the drag and the animations. Drag state is shared with the slots through
 * static fields on EarPuzzleSlot: SourcePuzzleSlot, TargetPuzzleSlot and NoteDragging. While a
 * note is dragged, the slots update TargetPuzzleSlot and shrink or grow their own notes, and
 * OnPointerUp reads that target to decide where the note lands.
 */
using System;
using System.Collections;
using MusicRepresentations;
using UnityEngine;
using UnityEngine.UI;
#pragma warning disable 649

public class EarPuzzleNote : EarPuzzleComponent
{
    public static string[] NoteNames = { "C", "C#", "D", "D#", "E", "F", "F#", "G", "G#", "A", "A#", "B" };

    public int Pitch;
    public Image NoteImage;
    public Text NoteText;

    public EarPuzzleSlot ActiveSlot;

    public NoteState State { get; set; }
    public EarPuzzleNoteData NoteData { get; private set; }

    private const float AnimationSpeed = 5f;
    private const float FollowEasing = 0.5f;
    private const float WaitBeforeDrag = 0.1f;

    private readonly Vector3 shrinkScale = new Vector3(0.5f, 0.5f);
    private readonly Vector3 growScale = new Vector3(1f, 1f);

    private IEnumerator scaleRoutine;

    public float TimeToWaitBeforeMoving;

    /// <summary>
    /// Maps a pitch to one of twelve names by pitch % 12 and appends the integer quotient as the
    /// octave, e.g. 61 gives "C#" and, with the octave, "C#5".
    /// </summary>
    public static string PitchToNoteName(int pitch, bool withOctave)
    {
        var noteName = NoteNames[pitch % NoteNames.Length];
        if (withOctave)
        {
            noteName += Mathf.FloorToInt(pitch / NoteNames.Length).ToString();
        }
        return noteName;
    }

    public void SetData(EarPuzzleNoteData data)
    {
        // Pitch is replaced only when MidiNote has a value, so otherwise the serialized Pitch
        // stays in use; ShowName false leaves the label blank.
        NoteData = data;
        if (data.MidiNote.HasValue)
            Pitch = data.MidiNote.Value;

        NoteText.text = data.ShowName ? PitchToNoteName(Pitch, false) : string.Empty;
        NoteImage.color = EarPuzzleMenuPage.HexToColor(data.HexColor);
    }

    public void InitializeAnimation(Action onComplete)
    {
        // Does nothing when no slot has been assigned; followSlot keeps retargeting to the slot
        // each frame so the note lands where the slot is by the time the delay ends.
        if (ActiveSlot != null)
        {
            State = NoteState.Animating;
            StartCoroutine(AnimateToTargetRoutine(ActiveSlot.RectTransform.position, TimeToWaitBeforeMoving, true, true, onComplete));
        }
    }

    public void OnPointerDown()
    {
        // The drag starts only when both this note and the level are idle, but the note sounds on
        // every press either way.
        if (State == NoteState.Idle && puzzleLevel.GameFSM.ActiveState == EarPuzzleLevel.GameState.Idle)
        {
            State = NoteState.Pressed;
            EarPuzzleSlot.SourcePuzzleSlot = ActiveSlot;
            StartCoroutine(DragAnimationRoutine());
        }
        puzzleLevel.PlayMidiNote(Pitch, RectTransform.position, NoteImage.color);
    }

    public void OnPointerUp()
    {
        // Every note's Update calls this on any mouse release, so only the pressed or dragged note
        // reacts; a release before the drag delay just returns it to Idle.
        switch (State)
        {
            case NoteState.Pressed:
            {
                State = NoteState.Idle;
                break;
            }

            case NoteState.Dragged:
            {
                EarPuzzleSlot.NoteDragging = false;

                // With no target, the slot under the cursor was never claimed, so the note is sent
                // back to its own slot.
                if (EarPuzzleSlot.TargetPuzzleSlot == null || EarPuzzleSlot.TargetPuzzleSlot == ActiveSlot)
                {
                    // drop in empty space
                    if (EarPuzzleSlot.TargetPuzzleSlot == null)
                    {
                        EarPuzzleSlot.TargetPuzzleSlot = ActiveSlot;
                    }

                    // drop in own cell, or no cell
                    SetSlot(EarPuzzleSlot.TargetPuzzleSlot);
                }
                else if (EarPuzzleSlot.TargetPuzzleSlot != null && EarPuzzleSlot.TargetPuzzleSlot != ActiveSlot)
                {
                    // drop in another cell
                    var sourceSlot = ActiveSlot;
                    var targetSlot = EarPuzzleSlot.TargetPuzzleSlot;

                    // The target's note must be read before SetSlot below overwrites
                    // targetSlot.ActiveNote; it is moved into the source slot and plays as it
                    // arrives.
                    if (targetSlot.HasNote)
                    {
                        targetSlot.ActiveNote.SetSlot(sourceSlot, true);
                    }
                    SetSlot(targetSlot);
                }

                break;
            }
        }
    }

    public void SetSlot(EarPuzzleSlot slot, bool playNote = false)
    {
        // The old slot is cleared only if it still points to this note, so in a swap the note that
        // was already moved into it is not erased.
        if (ActiveSlot != null && ActiveSlot.ActiveNote == this)
        {
            // remove from old node
            ActiveSlot.ActiveNote = null;
        }

        slot.ActiveNote = this;
        ActiveSlot = slot;

        // Grow sets the state to Idle, which the next line overrides with Animating for the move.
        if (State == NoteState.Shrunk)
        {
            Grow();
        }

        State = NoteState.Animating;
        StartCoroutine(AnimateToTargetRoutine(slot.RectTransform.position, 0f, playNote));
    }

    public override void Activate()
    {
        puzzleLevel.PlayMidiNote(Pitch, RectTransform.position, NoteImage.color);
    }

    public override void Reset()
    {
    }

    public void Clear()
    {
        // Stops every running move and scale routine, then snaps the note to full size on its
        // slot; ActiveSlot must already be set.
        StopAllCoroutines();
        State = NoteState.Idle;
        RectTransform.localScale = growScale;
        RectTransform.position = ActiveSlot.RectTransform.position;
    }

    public override void Prepare()
    {
    }

    private void Update()
    {
        if (Input.GetMouseButtonDown(0))
        {
            // A press counts only inside ComponentRect, but a release goes to OnPointerUp wherever
            // the cursor is.
            if (ComponentRect.Contains(Input.mousePosition))
            {
                OnPointerDown();
            }
        }
        else if (Input.GetMouseButtonUp(0))
        {
            OnPointerUp();
        }
    }

    private IEnumerator DragAnimationRoutine()
    {
        yield return new WaitForSeconds(WaitBeforeDrag);

        // The note is raised to draw above its siblings even when the drag is then cancelled.
        transform.SetAsLastSibling();
        if (State != NoteState.Pressed)
        {
            yield break;
        }

        State = NoteState.Dragged;
        puzzleLevel.ResetAllComponents();
        EarPuzzleSlot.NoteDragging = true;

        while (State == NoteState.Dragged)
        {
            // Moving halfway to the cursor each frame closes a 100 px gap to 50, then 25, and so
            // on, so the tile trails the pointer.
            RectTransform.position = Vector3.Lerp(RectTransform.position, Input.mousePosition, FollowEasing);
            yield return null;
        }
    }

    private IEnumerator AnimateToTargetRoutine(Vector3 targetPosition, float delay = 0f, bool playNote = false, bool followSlot = false, Action onComplete = null)
    {
        if (delay > 0f)
        {
            yield return new WaitForSeconds(delay);
        }

        var beg = RectTransform.position;
        var t = 0f;

        while (t < 1)
        {
            // t advances about 5 per second, so a move takes roughly 0.2 s, about 12 frames at 60
            // fps.
            t += Time.smoothDeltaTime * AnimationSpeed;
            t = Mathf.Clamp(t, 0f, 1f);
            RectTransform.position = Vector3.Lerp(beg, targetPosition, t);

            if (followSlot)
            {
                // The target is updated after the lerp, so the next frame lerps from the start
                // toward the slot's new position.
                targetPosition = ActiveSlot.transform.position;
            }
            yield return null;
        }

        RectTransform.position = targetPosition;
        PositionChanged = true;

        if (playNote)
        {
            puzzleLevel.PlayMidiNote(Pitch, RectTransform.position, NoteImage.color);
        }

        if (onComplete != null)
        {
            onComplete();
        }

        // Idle is set after onComplete runs, so a callback that reads State still sees Animating.
        State = NoteState.Idle;
    }

    public void Shrink()
    {
        if (State != NoteState.Shrunk)
        {
            State = NoteState.Shrunk;
            // Only one scale routine is kept; the old one is stopped so shrink and grow never
            // fight, though the new one restarts from its fixed start scale.
            if (scaleRoutine != null)
                StopCoroutine(scaleRoutine);

            scaleRoutine = ShrinkAnimationRoutine();
            StartCoroutine(scaleRoutine);
        }
    }

    public void Grow()
    {
        if (State == NoteState.Shrunk)
        {
            State = NoteState.Idle;
            if (scaleRoutine != null)
                StopCoroutine(scaleRoutine);

            scaleRoutine = GrowAnimationRoutine();
            StartCoroutine(scaleRoutine);
        }
    }

    private IEnumerator ShrinkAnimationRoutine()
    {
        var t = 0f;
        while (t < 1)
        {
            t += Time.smoothDeltaTime * AnimationSpeed;
            t = Mathf.Clamp(t, 0f, 1f);
            RectTransform.localScale = Vector3.Lerp(growScale, shrinkScale, t);

            yield return null;
        }

        RectTransform.localScale = shrinkScale;
    }

    private IEnumerator GrowAnimationRoutine()
    {
        var t = 0f;
        while (t < 1)
        {
            t += Time.smoothDeltaTime * AnimationSpeed;
            t = Mathf.Clamp(t, 0f, 1f);
            RectTransform.localScale = Vector3.Lerp(shrinkScale, growScale, t);

            yield return null;
        }

        RectTransform.localScale = growScale;
    }

    public enum NoteState
    {
        Invalid = -1,
        Idle = 0,
        Pressed = 1,
        Dragged = 2,
        Animating = 3,
        Shrunk = 4,
    }
}
