using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MusicScore;
using MusicXMLUtils.Structure;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// One tab event (a single note or a chord block) drawn in the tab editor. Its position and size
/// stand for the event's onset, duration and strings; FinalizeNote writes them back into
/// parentTabEvent. Selection and edits are announced to the editor through the static events.
/// </summary>
public class EditorTabEvent : MonoBehaviour
{
    public delegate void EditorTabEventHandler(EditorTabEvent sender, EventArgs e);

    /// <summary>Raised when an event is put into edit mode.</summary>
    public static event EditorTabEventHandler EditorTabEventSelected;

    /// <summary>Called when an event's model was changed from the editor.</summary>
    public static EditorTabEventHandler EditorTabEventModified;

    public enum EventType
    {
        SingleNote,
        Chord
    }

    public enum EditorActions
    {
        SynthPlaybackOn,
        SynthPlaybackOff,
        ClickPlaybackOn,
        ClickPlaybackOff
    }

    private const float CopiedFlashSeconds = 0.3f;
    private const float GhostAlpha = 0.5f;

    public Color normalColor = Color.white;
    public Color selectedNormalColor = Color.yellow;
    public Color outOfBoundsColor = Color.red;

    [SerializeField] private Image background;
    [SerializeField] private Text label;

    public TabEvent parentTabEvent;

    // The chord's root, bass and kind are the event's harmony in the score (made when first set), so a
    // chord picked here is saved and drawn again.
    public Pitch RootPitch
    {
        get { return Harmony == null ? null : Harmony.RootPitch; }
        set { ChordHarmony().RootPitch = value; }
    }

    public Pitch BassPitch
    {
        get { return Harmony == null ? null : Harmony.BassPitch; }
        set { ChordHarmony().BassPitch = value; }
    }

    public KindValue ChordType
    {
        get { return Harmony == null ? KindValue.None : Harmony.ChordType; }
        set { ChordHarmony().ChordType = value; }
    }

    private MusicScore.Harmony Harmony
    {
        get { return parentTabEvent.Frets.Harmony; }
    }

    // Made with the editor's default root (C, as the chord pop-up's preselection and EnsureChordProperties take an
    // unpicked chord), so the score, which the editor exports 0.2 s after each edit, never holds a chord without one.
    private MusicScore.Harmony ChordHarmony()
    {
        if (Harmony == null)
            parentTabEvent.Frets.Harmony = new MusicScore.Harmony(KindValue.None, null, null) { RootPitch = new Pitch(), BassPitch = new Pitch() };
        return Harmony;
    }

    private EventType eventType;
    private bool isSelected;
    private bool isGhost;
    private PropertySelectionPopup attachedPopup;
    private CoordsToStringIndexMapper coordsToStringIndexMapper;
    private CoordsToExerciseTimeConverter coordsToExerciseTimeConverter;
    private Action<EditorTabEvent> removeCallback;

    public bool IsSingleNote
    {
        get { return eventType == EventType.SingleNote; }
    }

    public bool IsChordBlock
    {
        get { return eventType == EventType.Chord; }
    }

    public bool IsSelected
    {
        get { return isSelected; }
        set
        {
            isSelected = value;
            ApplyBackgroundColor();
        }
    }

    public float NoteWidth
    {
        get { return RectTransform.sizeDelta.x; }
        set { RectTransform.sizeDelta = new Vector2(value, RectTransform.sizeDelta.y); }
    }

    public float NoteHeight
    {
        get { return RectTransform.sizeDelta.y; }
        set { RectTransform.sizeDelta = new Vector2(RectTransform.sizeDelta.x, value); }
    }

    private RectTransform RectTransform
    {
        get { return GetComponent<RectTransform>(); }
    }

    /// <summary>The remove callback may be null (ghost paste events have no removal).</summary>
    public void InjectDependencies(CoordsToStringIndexMapper coordsToStringIndexMapper,
        CoordsToExerciseTimeConverter coordsToExerciseTimeConverter, Action<EditorTabEvent> removeCallback)
    {
        this.coordsToStringIndexMapper = coordsToStringIndexMapper;
        this.coordsToExerciseTimeConverter = coordsToExerciseTimeConverter;
        this.removeCallback = removeCallback;
    }

    public void SetType(EventType type)
    {
        eventType = type;
    }

    /// <summary>
    /// Vertical centre of the strings the event covers. The string lines are centred on y = 0 with
    /// string 0 on top: with 6 strings 60 apart, string 0 is at 150 and string 5 at -150.
    /// </summary>
    public float GetCenterPositionBasedOnStrings()
    {
        var strings = StringIndexes();
        if (strings.Count == 0)
            return 0f;
        float spacing = coordsToStringIndexMapper.GetWidthOfOneString();
        float stringCount = TabEditorCanvas.Instance.StringCount;
        float middleIndex = (strings.Min() + strings.Max()) / 2f;
        return spacing * (stringCount / 2f - middleIndex - 0.5f);
    }

    /// <summary>Shows the chord name; after an edit (changed) the change is announced.</summary>
    public void ApplyChordColors(bool changed)
    {
        SetType(EventType.Chord);
        ApplyBackgroundColor();
        if (label != null)
            label.text = RootPitch != null ? RootPitch.GetNoteName(false) + ChordSuffix(ChordType) : string.Empty;
        if (changed)
            NotifyModified();
    }

    /// <summary>Shows the fret of the single note ("X" when muted).</summary>
    public void ApplySingleNoteColors()
    {
        SetType(EventType.SingleNote);
        ApplyBackgroundColor();
        if (label != null && parentTabEvent != null && parentTabEvent.Frets.Notes.Count > 0)
        {
            var stringAndFret = parentTabEvent.Frets.Notes[0].StringAndFret;
            label.text = stringAndFret.IsMuted ? TabFrets.MutedStringChar : stringAndFret.Fret.ToString();
        }
    }

    public void SetSingleNoteFretNumber(int fret, bool changed)
    {
        foreach (var note in parentTabEvent.Frets.Notes)
            note.StringAndFret.Fret = fret;
        ApplySingleNoteColors();
        if (changed)
            NotifyModified();
    }

    /// <summary>Sets the width from the pointer's offset to the note start (e.g. a start at 100 and
    /// the pointer at 160 give 60).</summary>
    public void ChangeNoteWidth(float width)
    {
        NoteWidth = width;
    }

    public bool HasChangedStringIndexes(List<int> stringIndexes)
    {
        return !StringIndexes().SequenceEqual(stringIndexes);
    }

    /// <summary>Makes the event cover exactly these strings, all on fret 0 (a chord block when more
    /// than one).</summary>
    public void SpecifyStrings(List<int> stringIndexes)
    {
        parentTabEvent.Frets.Notes = stringIndexes.Select(index => new TabNote(new StringAndFret(index, 0, false))).ToList();
        NoteHeight = coordsToStringIndexMapper.GetTotalHeight(stringIndexes.Count);
        SetType(stringIndexes.Count > 1 ? EventType.Chord : EventType.SingleNote);
        // A chord block is a chord of the score: its harmony, which the chord pop-up fills in.
        if (IsChordBlock)
            ChordHarmony();
        var position = transform.localPosition;
        position.y = GetCenterPositionBasedOnStrings();
        transform.localPosition = position;
    }

    /// <summary>
    /// Writes the view back into parentTabEvent: the onset and strings from the position when
    /// moved, the duration from the width when resized; then announces the change.
    /// With propertiesEdited the labels are refreshed from the model.
    /// </summary>
    public void FinalizeNote(bool propertiesEdited = true, bool moved = false, bool resized = false)
    {
        var canvas = TabEditorCanvas.Instance;
        if (moved)
        {
            canvas.UpdateTabEventOnset(parentTabEvent, transform);
            if (IsSingleNote)
            {
                foreach (var note in parentTabEvent.Frets.Notes)
                    canvas.UpdateNoteString(note.StringAndFret, transform);
            }
            else
            {
                canvas.UpdateNoteStringsUsingZeroFrets(parentTabEvent.Frets.Notes, this);
            }
        }

        if (resized)
            canvas.UpdateTabEventDuration(parentTabEvent, NoteWidth);

        if (propertiesEdited)
        {
            if (IsChordBlock)
                ApplyChordColors(false);
            else
                ApplySingleNoteColors();
        }

        NotifyModified();
    }

    public void RemoveNote()
    {
        ClosePropertySelectionPopupIfOpen();
        if (removeCallback != null)
            removeCallback(this);
    }

    public void SetAttachedPropertySelectionPopup(PropertySelectionPopup popup)
    {
        attachedPopup = popup;
    }

    public bool IsPropertySelectionPopupOpen()
    {
        return attachedPopup != null;
    }

    public void ClosePropertySelectionPopupIfOpen()
    {
        if (attachedPopup != null)
            attachedPopup.ClosePopup();
    }

    public void DeselectIfActive()
    {
        if (IsSelected)
            IsSelected = false;
    }

    /// <summary>Selects the event and opens its fret or chord popup, or deselects it.</summary>
    public void ToggleEditMode()
    {
        if (IsSelected)
        {
            IsSelected = false;
            return;
        }

        if (IsSingleNote)
            TabEditorCanvas.Instance.OpenFretSelectionPopup(this);
        else
            TabEditorCanvas.Instance.OpenChordSelectionPopup(this);
        IsSelected = true;
        if (EditorTabEventSelected != null)
            EditorTabEventSelected(this, EventArgs.Empty);
    }

    /// <summary>Drawn half transparent while it only previews a paste.</summary>
    public void ShowAsGhostEvent(bool ghost)
    {
        isGhost = ghost;
        ApplyBackgroundColor();
    }

    /// <summary>Flashes in the selected colour to show it was copied.</summary>
    public void AnimateCopied()
    {
        if (isActiveAndEnabled)
            StartCoroutine(FlashSelected());
    }

    public void HandleOnDrag(BaseEventData data)
    {
        var pointer = data as PointerEventData;
        if (pointer == null)
            return;
        transform.localPosition += new Vector3(pointer.delta.x, pointer.delta.y, 0f);
    }

    public void HandleEndDrag()
    {
        FinalizeNote(false, true, false);
    }

    private IEnumerator FlashSelected()
    {
        if (background == null)
            yield break;
        background.color = selectedNormalColor;
        yield return new WaitForSeconds(CopiedFlashSeconds);
        ApplyBackgroundColor();
    }

    private void ApplyBackgroundColor()
    {
        if (background == null)
            return;
        var color = isSelected ? selectedNormalColor : normalColor;
        if (isGhost)
            color.a *= GhostAlpha;
        background.color = color;
    }

    private List<int> StringIndexes()
    {
        if (parentTabEvent == null)
            return new List<int>();
        return parentTabEvent.Frets.Notes.Select(note => note.StringAndFret.StringIndex).OrderBy(index => index).ToList();
    }

    private void NotifyModified()
    {
        if (EditorTabEventModified != null)
            EditorTabEventModified(this, EventArgs.Empty);
    }

    private static string ChordSuffix(KindValue kind)
    {
        return kind == KindValue.Major || kind == KindValue.None ? string.Empty : kind.ToString();
    }
}
