/*
 * A drop slot in an ear puzzle whose SlotState drives the colours of its background and shadow
 * images, and which shrinks or grows the note it holds as a dragged note passes over it. Setting
 * ActiveNote recomputes the state from whether a note is present, and the SlotState setter applies
 * the matching colour pair at once. Each frame, while the shared static NoteDragging flag is set,
 * Update tests the mouse against ComponentRect and moves the shared TargetPuzzleSlot, so all slots
 * coordinate through these statics. Activate, Reset and Prepare run the base behaviour first, then
 * adjust the note or the state.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Occupied is explicitly 0, so default(SlotState) is Occupied even though a slot's own field
/// starts as Empty.
/// </summary>
public enum SlotState
{
    Occupied = 0,
    Empty,
    Success,
    Error,
    Locked
}

public class EarPuzzleSlot : EarPuzzleNode
{
    #region Declarations

    #endregion

    #region Properties

    public EarPuzzleNote ActiveNote
    {
        get { return this.activeNote; }
        set
        {
            this.activeNote = value;
            // Any note change overwrites Success, Error or Locked with Occupied or Empty.
            this.SlotState = HasNote ? SlotState.Occupied : SlotState.Empty;
        }
    }

    public bool HasNote { get { return this.ActiveNote != null; } }
    public SlotState SlotState
    {
        get { return this.slotState; }
        set
        {
            // Each assignment, even of the same state, repaints both images, so BackgroundImage
            // and ShadowImage must be set before any state is assigned.
            this.slotState = value;

            switch (this.slotState)
            {
                case SlotState.Success:
                    this.BackgroundImage.color = BGSuccessColor;
                    this.ShadowImage.color = BGSuccessShadowColor;
                    break;

                case SlotState.Empty:
                    this.BackgroundImage.color = BGColor;
                    this.ShadowImage.color = BGShadowColor;
                    break;

                case SlotState.Error:
                    this.BackgroundImage.color = BGFailColor;
                    this.ShadowImage.color = BGFailShadowColor;
                    break;

                case SlotState.Locked:
                    this.BackgroundImage.color = BGLockedColor;
                    this.ShadowImage.color = BGLockedShadowColor;
                    break;

                case SlotState.Occupied:
                    this.BackgroundImage.color = BGOccupiedColor;
                    this.ShadowImage.color = BGOccupiedShadowColor;
                    break;
            }
        }
    }
    #endregion

    #region Variables

    /// <summary>
    /// Static and shared by all slots, so only one drag can be tracked at a time.
    /// </summary>
    public static EarPuzzleSlot SourcePuzzleSlot;
	public static EarPuzzleSlot TargetPuzzleSlot = null;
    public static bool NoteDragging;

	public Image BackgroundImage;
	public Image ShadowImage;

    /// <summary>
    /// One background and shadow colour pair per SlotState, read by the SlotState setter.
    /// </summary>
    [Space(5)]
    public Color BGColor;
	public Color BGShadowColor;

	[Space(5)]
	public Color BGOccupiedColor;
	public Color BGOccupiedShadowColor;

	[Space(5)]
	public Color BGSuccessColor;
	public Color BGSuccessShadowColor;

	[Space(5)]
	public Color BGFailColor;
	public Color BGFailShadowColor;

	[Space(5)]
	public Color BGLockedColor;
	public Color BGLockedShadowColor;

    [SerializeField]
    [Space(5)]
    private EarPuzzleNote activeNote;

    /// <summary>
    /// The initializer bypasses the setter, so no colours are applied until SlotState or ActiveNote
    /// is first assigned.
    /// </summary>
    private SlotState slotState = SlotState.Empty;

    #endregion

    #region Unity Methods

    void Update()
    {
        // Mouse "enters" this slot:
        if (NoteDragging
            && ComponentRect.Contains(Input.mousePosition) 
            && TargetPuzzleSlot != this)
        {
            // Only one slot is the target at a time, and taking it here does not notify the
            // previous target.
            TargetPuzzleSlot = this;

            // The dragged note is skipped so it does not shrink over its own source slot.
            if (HasNote && ActiveNote.State != EarPuzzleNote.NoteState.Dragged)
            {
                ActiveNote.Shrink();
            }
        }
        // Mouse leave this slot:
        else if(NoteDragging
            && !ComponentRect.Contains(Input.mousePosition) 
            && TargetPuzzleSlot == this)
        {
            TargetPuzzleSlot = null;

            if (HasNote && ActiveNote.State != EarPuzzleNote.NoteState.Dragged)
            {
                ActiveNote.Grow();
            }
        }
        else if(NoteDragging && HasNote && TargetPuzzleSlot != this)
        {
            if (ActiveNote.State == EarPuzzleNote.NoteState.Shrunk)
            {
                ActiveNote.Grow();
            }
        }
    }
    #endregion

    #region Helpers
    public override void Activate()
    {
        base.Activate();

        // activate the attached note as well
        if (this.HasNote)
        {
            // The note is activated after the slot's own base activation.
            this.ActiveNote.Activate();
        }
    }

    public override void Reset()
    {
        base.Reset();
        // Clears any result colouring back to the occupancy state.
        this.SlotState = this.HasNote ? SlotState.Occupied : SlotState.Empty;
    }
    #endregion

	#region Unused Methods

	public override void Prepare()
	{
        base.Prepare();

        // A slot with outgoing connections is shown locked.
        if (HasOutgoingConnections)
        {
            // Locked is never cleared here; a later ActiveNote assignment or Reset replaces it
            // with Occupied or Empty.
            SlotState = SlotState.Locked;
        }
	}

	#endregion
}
