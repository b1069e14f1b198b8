/*
 * Acts as a grid cell that holds a reference to at most one note and colors its background and
 * shadow by status. While a note is dragged, each slot's Update claims or releases the static
 * TargetPuzzleSlot as the cursor enters or leaves it. It shrinks its resident note under the
 * cursor and grows that note back afterward. EarPuzzleNote reads TargetPuzzleSlot when the note is
 * dropped.
 */
using UnityEngine;
using UnityEngine.UI;
#pragma warning disable 649

public class EarPuzzleSlot : EarPuzzleNode
{
    public enum SlotStatus
    {
        Occupied,
        Empty,
        Success,
        Error,
        Locked,
    }

    /// <summary>
    /// These statics are shared by all slots and notes; only one drag is in progress at a time.
    /// </summary>
    public static EarPuzzleSlot SourcePuzzleSlot;
    public static bool NoteDragging;

    public Image BackgroundImage;
    public Image ShadowImage;
    [Space(5f)]
    public Color BGColor;
    public Color BGShadowColor;
    [Space(5f)]
    public Color BGOccupiedColor;
    public Color BGOccupiedShadowColor;
    [Space(5f)]
    public Color BGSuccessColor;
    public Color BGSuccessShadowColor;
    [Space(5f)]
    public Color BGFailColor;
    public Color BGFailShadowColor;
    [Space(5f)]
    public Color BGLockedColor;
    public Color BGLockedShadowColor;
    [Space(5f)]
    [SerializeField]
    private EarPuzzleNote activeNote;
    private SlotStatus slotState = SlotStatus.Empty;

    public EarPuzzleNote ActiveNote
    {
        get
        {
            return activeNote;
        }
        set
        {
            activeNote = value;
            // Assigning or clearing a note always resets the status to Occupied or Empty,
            // replacing any Success, Error or Locked coloring.
            SlotState = HasNote ? SlotStatus.Occupied : SlotStatus.Empty;
        }
    }

    public bool HasNote
    {
        get
        {
            return ActiveNote != null;
        }
    }

    public SlotStatus SlotState
    {
        get
        {
            return slotState;
        }
        set
        {
            slotState = value;
            switch (slotState)
            {
                case SlotStatus.Success:
                    BackgroundImage.color = BGSuccessColor;
                    ShadowImage.color = BGSuccessShadowColor;
                    break;

                case SlotStatus.Empty:
                    BackgroundImage.color = BGColor;
                    ShadowImage.color = BGShadowColor;
                    break;

                case SlotStatus.Error:
                    BackgroundImage.color = BGFailColor;
                    ShadowImage.color = BGFailShadowColor;
                    break;

                case SlotStatus.Locked:
                    BackgroundImage.color = BGLockedColor;
                    ShadowImage.color = BGLockedShadowColor;
                    break;

                case SlotStatus.Occupied:
                    BackgroundImage.color = BGOccupiedColor;
                    ShadowImage.color = BGOccupiedShadowColor;
                    break;
            }
        }
    }

    public static EarPuzzleSlot TargetPuzzleSlot = null;

    private void Update()
    {
        // On entering this slot it claims the target; its note is not shrunk if that note is the
        // one being dragged from here.
        if (NoteDragging && ComponentRect.Contains(Input.mousePosition) && TargetPuzzleSlot != this)
        {
            TargetPuzzleSlot = this;
            if (HasNote && ActiveNote.State != EarPuzzleNote.NoteState.Dragged)
            {
                ActiveNote.Shrink();
            }
        }
        else if (NoteDragging && !ComponentRect.Contains(Input.mousePosition) && TargetPuzzleSlot == this)
        {
            TargetPuzzleSlot = null;
            if (HasNote && ActiveNote.State != EarPuzzleNote.NoteState.Dragged)
            {
                ActiveNote.Grow();
            }
        }
        else if (NoteDragging && HasNote && TargetPuzzleSlot != this && ActiveNote.State == EarPuzzleNote.NoteState.Shrunk)
        {
            ActiveNote.Grow();
        }
    }

    public override void Activate()
    {
        base.Activate();

        if (HasNote)
        {
            ActiveNote.Activate();
        }
    }

    public override void Reset()
    {
        base.Reset();
        // Clears Success or Error coloring after the level is checked.
        SlotState = HasNote ? SlotStatus.Occupied : SlotStatus.Empty;
    }

    public override void Prepare()
    {
        base.Prepare();
        // A slot with outgoing connections shows as Locked; setting ActiveNote later would replace
        // that status.
        if (HasOutgoingConnections)
            SlotState = SlotStatus.Locked;
    }
}
