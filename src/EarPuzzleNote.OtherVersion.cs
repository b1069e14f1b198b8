/*
 * Drives one draggable note tile in the ear puzzle: it shows a name and colour from its note data,
 * plays its pitch when touched and moves between slots. Update turns mouse button edges into
 * OnPointerDown and OnPointerUp. A press still held after a short delay becomes a drag that
 * follows the pointer. On release the note either returns to its slot or swaps with the note in
 * the slot under the pointer. The static EarPuzzleSlot fields SourcePuzzleSlot, TargetPuzzleSlot
 * and NoteDragging carry the drag between note and slots, State gates input, and slot moves end in
 * AnimateToTargetRoutine, which returns State to Idle.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class EarPuzzleNote : EarPuzzleComponent
{
	#region Declarations
	public static string[] NoteNames = { "C", "C#", "D", "D#", "E", "F", "F#", "G", "G#", "A", "A#", "B" };
    /// <summary>
    /// Rate for the move and scale tweens: t grows by smoothDeltaTime times this, so each tween
    /// lasts about 0.2 seconds.
    /// </summary>
    private const float AnimationSpeed = 5f;
    /// <summary>
    /// Fraction of the remaining gap to the pointer covered each frame while dragging, so 0.5
    /// halves the gap every frame.
    /// </summary>
    private const float FollowEasing = 0.5f;
    /// <summary>
    /// A press must still be held after this many seconds to become a drag; an earlier release is a
    /// tap that only plays the note.
    /// </summary>
    private const float WaitBeforeDrag = 0.1f;
    #endregion

    #region Properties
	public enum NoteState
	{
		Invalid = -1,
		Idle = 0,
		Pressed,
		Dragged,
		Animating,
		Shrunk
	}

    public NoteState State { get; set; }

	public Models.Exercises.NoteData NoteData { get; private set; }
	#endregion

	#region Variables

    /// <summary>
    /// MIDI note number; SetData overwrites it only when the data carries a MidiNote, otherwise the
    /// value set on the component stays.
    /// </summary>
    public int Pitch;

    public Image NoteImage;
	public Text NoteText;
    /// <summary>
    /// SetSlot keeps this field and the slot's ActiveNote pointing at each other.
    /// </summary>
    public EarPuzzleSlot ActiveSlot;

    /// <summary>
    /// Running Shrink or Grow routine, kept so the next one can stop it before starting.
    /// </summary>
    private IEnumerator scaleRoutine;
    public float TimeToWaitBeforeMoving;
    private readonly Vector3 shrinkScale = new Vector3(0.5f, 0.5f);
    private readonly Vector3 growScale = new Vector3(1.0f, 1.0f);
	#endregion
	#region  Setup Note

	/// <summary>
	/// Name from pitch % 12, octave from pitch / 12 with integer division: 61 gives C#, or C#5 with
	/// showOctave.
	/// </summary>
	public static string PitchToNoteName(int pitch, bool showOctave)
	{
		var name = NoteNames[pitch % NoteNames.Length];
		if (showOctave)
		{
			name += Mathf.FloorToInt((pitch / NoteNames.Length)).ToString();
		}
		
		return name;
	}

	public void SetData(Models.Exercises.NoteData noteData)
    {
        NoteData = noteData;

        if (noteData.MidiNote.HasValue)
        {
            Pitch = noteData.MidiNote.Value;
        }

	    // The label is left blank when ShowName is false.
	    this.NoteText.text = noteData.ShowName ? PitchToNoteName(Pitch, false) : string.Empty;
	    this.NoteImage.color = EarPuzzleMenuPage.HexToColor(noteData.HexColor);
    }
	#endregion
    #region Setup puzzle
	public override void Initialize(EarPuzzleLevel level)
    {
        base.Initialize(level);

        // Only a note pre-assigned to a slot animates in: it waits TimeToWaitBeforeMoving, plays
        // its pitch on arrival and keeps tracking the slot if that moves.
        if (ActiveSlot != null)
        {
            State = NoteState.Animating;
            StartCoroutine(AnimateToTargetRoutine(ActiveSlot.RectTransform.position, TimeToWaitBeforeMoving, true, true));
        }
    }
    #endregion
    #region Pointer events (note dragging)
    public void OnPointerDown()
    {
        // A drag starts only from Idle and while the level is Idle, but the pitch below plays on
        // every press.
        if (State == NoteState.Idle // we are not either pressed or dragged
            && puzzleLevel.GameFSM.ActiveState == EarPuzzleLevel.AppState.Idle)
        {
            State = NoteState.Pressed;
            // Records where the drag began, in a static shared with the slots.
            EarPuzzleSlot.SourcePuzzleSlot = this.ActiveSlot;
            StartCoroutine(DragAnimationRoutine());
        }

        puzzleLevel.PlayMidiNote(Pitch, RectTransform.position, NoteImage.color);
    }

    public void OnPointerUp()
    {
        switch (State)
	    {
		    // Released before DragAnimationRoutine promoted the press, so nothing moves.
		    case NoteState.Pressed:
                State = NoteState.Idle;
			    break;

            case NoteState.Dragged:
				EarPuzzleSlot.NoteDragging = false;
	            var startSlot = this.ActiveSlot;
				var endSlot = EarPuzzleSlot.TargetPuzzleSlot;

				if (endSlot == null || endSlot == startSlot)
	            {
		            // animate back to start position:
		            if (endSlot == null) EarPuzzleSlot.TargetPuzzleSlot = startSlot;
	                SetSlot(EarPuzzleSlot.TargetPuzzleSlot);
	            }
				else if (endSlot != null && endSlot != startSlot)
	            {
					var note = endSlot;
		            // Swap: the occupant moves to the start slot first and plays its pitch. Its
		            // SetSlot clears endSlot.ActiveNote and claims startSlot, so when this note's
		            // SetSlot runs next, startSlot no longer points here and keeps the other note.
		            if (note.HasNote)
		            {
						note.ActiveNote.SetSlot(startSlot, true);
		            }
		            SetSlot(endSlot);
	            }
			    break;
	    }
    }

    public void SetSlot(EarPuzzleSlot slot, bool playMidiNote = false)
    {
        // Clears the old slot only if it still holds this note, so a slot already taken over in a
        // swap keeps its new occupant.
        if (ActiveSlot != null && ActiveSlot.ActiveNote == this)
        {
            ActiveSlot.ActiveNote = null;
        }
        slot.ActiveNote = this;
        ActiveSlot = slot;

        // Grow must run before State becomes Animating because it acts only on Shrunk; the Idle it
        // sets is overwritten just below.
        if (this.State == NoteState.Shrunk)
        {
            this.Grow();   
        }

        State = NoteState.Animating;
        StartCoroutine(AnimateToTargetRoutine(slot.RectTransform.position, 0f, playMidiNote));
    }
    #endregion

    #region Helpers
    public override void Activate()
	{
		this.puzzleLevel.PlayMidiNote(Pitch, RectTransform.position, NoteImage.color);
	}

    public override void Reset()
    {
    }

    /// <summary>
    /// Stops every running drag, move and scale routine, snaps to the slot and sets State back to
    /// Idle. ActiveSlot must be set.
    /// </summary>
    public void Clear()
    {
        StopAllCoroutines();
        State = NoteState.Idle;
        RectTransform.localScale = growScale;
        RectTransform.position = ActiveSlot.RectTransform.position;
    }
	#endregion
	#region Unused Methods

	public override void Prepare()
	{
		
	}

	#endregion

	#region Unity Methods

	void Update()
    {
        // A press reaches only the note whose ComponentRect holds the pointer, but a release goes
        // to every note; OnPointerUp ignores notes that are neither Pressed nor Dragged.
        if (Input.GetMouseButtonDown(0))
        {
            if (this.ComponentRect.Contains(Input.mousePosition))
            {
                OnPointerDown();
            }
        }
        else if(Input.GetMouseButtonUp(0))
        {
            OnPointerUp();
        }
    }
    #endregion

    #region Coroutines

    IEnumerator DragAnimationRoutine()
    {
        yield return new WaitForSeconds(WaitBeforeDrag);

        // Brings the note to the front so it draws over its siblings.
        transform.SetAsLastSibling();

        if (this.State == NoteState.Pressed)
        {
            State = NoteState.Dragged;
            puzzleLevel.ResetAllComponents();
            EarPuzzleSlot.NoteDragging = true;

            // Follows the pointer until OnPointerUp calls SetSlot, which sets State to Animating
            // and ends this loop.
            while(State == NoteState.Dragged)
            {
                RectTransform.position = Vector3.Lerp(RectTransform.position, Input.mousePosition, FollowEasing);
                yield return null;
            }
        }
    }

    /// <summary>
    /// Tweens from the current position to endPostion, then sets PositionChanged, optionally plays
    /// the pitch and sets State back to Idle.
    /// </summary>
    IEnumerator AnimateToTargetRoutine(Vector3 endPostion, float waitTime = 0f, bool playMidiNote = false, bool followSlot = false)
    {
        if (waitTime > 0f)
        {
            yield return new WaitForSeconds(waitTime);
        }

        var startPosition = RectTransform.position;
        var t = 0f;
        while (t < 1.0f)
        {
            t += Time.smoothDeltaTime * AnimationSpeed;
            t = Mathf.Clamp(t, 0f, 1f);

            RectTransform.position = Vector3.Lerp(startPosition, endPostion, t);

            // With followSlot the target is re-read from ActiveSlot after each step, so the next
            // frame lerps toward where the slot is now.
            if (followSlot)
            {
                endPostion = ActiveSlot.transform.position;
            }

            yield return null;
        }

        RectTransform.position = endPostion;

        PositionChanged = true;
        if (playMidiNote)
        {
            puzzleLevel.PlayMidiNote(Pitch, RectTransform.position, NoteImage.color);
        }

        State = NoteState.Idle;
    }
    #endregion

	#region Shrink/Grow Note

	public void Shrink()
	{
		// Repeated calls while Shrunk do nothing; the tween always starts from full size, whatever
		// the current scale.
		if (this.State != NoteState.Shrunk)
		{
			this.State = NoteState.Shrunk;

			if (this.scaleRoutine != null)
			{
				this.StopCoroutine(this.scaleRoutine);
			}
			this.scaleRoutine = ShrinkAnimationRoutine();
			StartCoroutine(this.scaleRoutine);
		}
	}

	public void Grow()
	{
        // Only a Shrunk note grows, and growing hands it back to Idle.
        if (State == NoteState.Shrunk)
		{
            State = NoteState.Idle;

            if (this.scaleRoutine != null)
            {
                this.StopCoroutine(this.scaleRoutine);
            }
			this.scaleRoutine = GrowAnimationRoutine();
		    StartCoroutine(this.scaleRoutine);
		}
	}

    private IEnumerator ShrinkAnimationRoutine()
    {
        var t = 0f;
        while (t < 1.0f)
        {
            t += Time.smoothDeltaTime * AnimationSpeed;
            t = Mathf.Clamp(t, 0f, 1f);

            this.RectTransform.localScale = Vector3.Lerp(this.growScale, this.shrinkScale, t);
            yield return null;
        }

        this.RectTransform.localScale = this.shrinkScale;
    }

    private IEnumerator GrowAnimationRoutine()
    {
        var t = 0f;
        while (t < 1.0f)
        {
            t += Time.smoothDeltaTime * AnimationSpeed;
            t = Mathf.Clamp(t, 0f, 1f);

            this.RectTransform.localScale = Vector3.Lerp(this.shrinkScale, this.growScale, t);
            yield return null;
        }

        this.RectTransform.localScale = this.growScale;
	}
    #endregion
}
