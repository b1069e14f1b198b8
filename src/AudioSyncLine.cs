/*
 * A draggable line drawn over a waveform that stands for one sync point of a music score time
 * grid. It shows that point's audio time, tempo and time signature. It has three looks: deactive,
 * selectable and movable. Pressing a selectable line selects it, which makes it movable and
 * switches the time text to millisecond precision. Dragging keeps the line between its neighbours,
 * recomputes the neighbouring tempos and redraws a waveform snippet through the parent
 * WaveformVisualizer. Releasing the drag reports the new time, the shift and a tempo through the
 * visualizer's SyncPointMovedCallback. InjectDependencies must run before any pointer handling,
 * because neighbour lookups go through the visualizer it sets.
 */
using System;
using DG.Tweening;
using MusicScore;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class AudioSyncLine : MonoBehaviour
{
    [SerializeField] private Image syncLineImage;
    [SerializeField] private GameObject tempoElement;
    [SerializeField] private GameObject timeSignatureElement;
    [SerializeField] private AudioSyncControl tempoButton;
    [SerializeField] private AudioSyncControl timeSignatureButton;
    [SerializeField] private Text audioTimeText;
    
    [SerializeField] private Image inactiveDragHandle;
    [SerializeField] private Image selectableDragHandle;
    [SerializeField] private Image movableDragHandle;
    [SerializeField] private Image clickDetector;

    private Color deactiveColor;
    private Color selectableColor;
    private Color movableColor;
    private Color activeTextColor;
    /// <summary>
    /// The tempo popup and the time signature popup both open 300 units to the left of the line.
    /// </summary>
    private readonly Vector2 tempoPopupOffset = new Vector2(300, 0);
    private readonly Vector2 timeSignaturePopupOffset = new Vector2(300, 0);

    private TimeSignature timeSignatureBackingField;
    private double tempoBackingField;
    private TimeSpan audioTimeBackingField;
    private int measureIndexBackingField;
    private Vector2 positionBackingField;
    private bool showPreciseTimeValueBackingField;
    private bool isMovableBackingField;
    private bool isSelectableBackingField;
    private bool isSelectedBackingField;
    private bool isTempoControlActiveBackingField;
    private bool isTimeSignatureControlActiveBackingField;
    
    /// <summary>
    /// One tween duration is shared by every state-change animation and colour fade.
    /// </summary>
    private float stateChangeTweenTime = 0.2f;
    /// <summary>
    /// Captured at drag start, so that HandleEndDrag can tell whether the line moved and by how
    /// much.
    /// </summary>
    private TimeSpan originalAudioTime;
    private WaveformVisualizer parentWaveformVisualizer;
    private MusicScoreTimeGrid.MusicScoreTimeSyncPoint syncPointRef;
    /// <summary>
    /// Set while a drag is in progress, so that the pointer-up which ends the drag does not also
    /// deselect the line.
    /// </summary>
    private bool isDragging;


    protected void Awake()
    {
        AddEventTriggers();
        // The deactive colour lies halfway between Grey6 and White.
        deactiveColor = Color.Lerp(Colors.Grey6, Colors.White, 0.50f);
        selectableColor = Colors.Orange;
        movableColor = Colors.Badges.Purple;
        activeTextColor = Colors.White;
        SetDeactiveColorsAndTexts();
    }

    /// <summary>
    /// Writes the selectable backing field directly instead of using IsSelectable. This skips the
    /// punch animation and does not reset the selection. It then picks the matching look and copies
    /// measure, time and tempo from the sync point.
    /// </summary>
    public void InjectDependencies(WaveformVisualizer visualizer, MusicScoreTimeGrid.MusicScoreTimeSyncPoint syncPoint,
        bool selectable)
    {
        parentWaveformVisualizer = visualizer;
        SyncPoint = syncPoint;
        isSelectableBackingField = selectable;
        if (selectable)
        {
            SetSelectableColorsAndTexts();
        }
        else
        {
            SetDeactiveColorsAndTexts();
        }

        UpdateValuesFromSyncPoint();
    }

    public void SetTempoHighlight(bool highlighted)
    {
        // A highlighted control turns the selectable colour, and an unhighlighted one returns to
        // the white text colour.
        var color = highlighted ? selectableColor : activeTextColor;
        tempoButton.Color = color;
    }

    public void SetTimeSignatureHighlight(bool highlighted)
    {
        var color = highlighted ? selectableColor : activeTextColor;
        timeSignatureButton.Color = color;
    }

    /// <summary>
    /// Converts the sync point's beats per second to beats per minute: 2 beats per second becomes
    /// 120 bpm. The time signature is not copied here.
    /// </summary>
    private void UpdateValuesFromSyncPoint()
    {
        MeasureIndex = SyncPoint.rolledOutMeasureIndex;
        AudioTime = SyncPoint.AudioPosition;
        Tempo = SyncPoint.beatsPerSecond * 60;
    }

    public bool IsMasterSyncLine { get; set; }
    public MusicScoreTimeGrid.MusicScoreTimeSyncPoint SyncPoint
    {
        get => syncPointRef;
        private set => syncPointRef = value;
    }
    
    public Vector2 AnchoredPosition
    {
        get => GetComponent<RectTransform>().anchoredPosition;
        set => GetComponent<RectTransform>().anchoredPosition = value;
    }

    public Vector2 Size
    {
        get => GetComponent<RectTransform>().sizeDelta;
        set
        {
            GetComponent<RectTransform>().sizeDelta = value;
            syncLineImage.GetComponent<RectTransform>().sizeDelta = value;
        }
    }

    public TimeSpan AudioTime
    {
        get => audioTimeBackingField;
        set
        {
            audioTimeBackingField = value;

            // Duration() drops the sign, so the minus is added separately. For example, -75.25 s
            // is shown as "-1:15.250" in precise mode.
            var signString = audioTimeBackingField.TotalSeconds < 0 ? "-" : string.Empty;
            var durationValue = audioTimeBackingField.Duration();

            if (ShowPreciseTimeValue)
            {
                audioTimeText.text =
                    $"{signString}{durationValue.Minutes:0}:{durationValue.Seconds:00}.{durationValue.Milliseconds:000}";
            }
            else
            {
                audioTimeText.text =
                    $"{signString}{durationValue.Minutes:0}:{durationValue.Seconds:00}.{Mathf.FloorToInt(durationValue.Milliseconds / 100)}";
            }
        }
    }

    public int MeasureIndex
    {
        get => measureIndexBackingField;
        set
        {
            measureIndexBackingField = value;
        }
    }

    public double Tempo
    {
        get => tempoBackingField;
        set
        {
            tempoBackingField = value;
            // One decimal place is kept, and a trailing ".0" is cut off. So 120.0 shows as "120
            // bpm", and 117.46 shows as "117.5 bpm".
            var tempoString = $"{tempoBackingField:F1}";
            if (tempoString.EndsWith(".0"))
            {
                tempoString = tempoString.Substring(0, tempoString.Length - 2);
            }
            tempoButton.Label = tempoString + " bpm";
        }
    }

    public TimeSignature TimeSignature
    {
        get => timeSignatureBackingField;
        set
        {
            timeSignatureBackingField = value;
            timeSignatureButton.Label = timeSignatureBackingField.Numerator + "/" + timeSignatureBackingField.Denominator;
        }
    }

    /// <summary>
    /// Neighbours are looked up through the visualizer on every access. The drag code treats null
    /// as "no neighbour", which is the case for the first and last lines.
    /// </summary>
    public AudioSyncLine PreviousSyncLine => parentWaveformVisualizer.GetPreviousSyncLine(this);

    public AudioSyncLine NextSyncLine => parentWaveformVisualizer.GetNextSyncLine(this);

    public bool IsTempoControlActive
    {
        get => isTempoControlActiveBackingField;
        set
        {
            isTempoControlActiveBackingField = value;
            tempoElement.SetActive(value);
        }
    }

    public bool IsTempoControlReadOnly
    {
        get => tempoButton.IsReadOnly;
        set => tempoButton.IsReadOnly = value;
    }

    public bool IsTimeSignatureControlActive
    {
        get => isTimeSignatureControlActiveBackingField;
        set
        {
            isTimeSignatureControlActiveBackingField = value;
            timeSignatureElement.SetActive(value);
        }
    }

    public bool IsTimeSignatureControlReadOnly
    {
        get => timeSignatureButton.IsReadOnly;
        set => timeSignatureButton.IsReadOnly = value;
    }

    /// <summary>
    /// The animation plays only when the value actually changes, but every assignment deselects the
    /// line. Deselecting also clears the movable state and the precise time display.
    /// </summary>
    public bool IsSelectable
    {
        get => isSelectableBackingField;
        set
        {
            if (isSelectableBackingField != value)
            {
                isSelectableBackingField = value;
                AnimateSelectableChanged(value);
            }

            IsSelected = false;
        }
    }

    /// <summary>
    /// This reads the neighbour's sync point directly, so it needs a previous line to exist.
    /// </summary>
    private double GetBeatsInPreviousMeasure()
    {
        return PreviousSyncLine.SyncPoint.beatsPerMeasure;
    }

    private double GetBeatsInNextMeasure()
    {
        return NextSyncLine.SyncPoint.beatsPerMeasure;
    }

    private bool IsMovable
    {
        get => isMovableBackingField;
        set
        {
            // The spin animation plays only on a real change, so repeated deselection does not
            // restart it.
            if (isMovableBackingField != value)
            {
                isMovableBackingField = value;
                AnimateMovableChanged(isMovableBackingField);
            }
        }
    }

    private bool IsSelected
    {
        get => isSelectedBackingField;
        set
        {
            isSelectedBackingField = value;
            // Selection drives both the movable state and the precise time format, so the three
            // always agree.
            IsMovable = isSelectedBackingField;
            ShowPreciseTimeValue = isSelectedBackingField;
        }
    }

    private bool ShowPreciseTimeValue
    {
        get => showPreciseTimeValueBackingField;
        set
        {
            showPreciseTimeValueBackingField = value;
            // Assigning AudioTime to itself re-renders the time text in the newly chosen format.
            AudioTime = audioTimeBackingField;
        }
    }

    private void AddEventTriggers()
    {
        // Drag and press events come from the click detector image. The tempo and time signature
        // buttons get their own click handlers.
        clickDetector.gameObject.AddEventTrigger(EventTriggerType.BeginDrag, HandleBeginDrag);
        clickDetector.gameObject.AddEventTrigger(EventTriggerType.Drag, HandleOnDrag);
        clickDetector.gameObject.AddEventTrigger(EventTriggerType.EndDrag, HandleEndDrag);
        clickDetector.gameObject.AddEventTrigger(EventTriggerType.PointerDown, HandleOnPointerDown);
        clickDetector.gameObject.AddEventTrigger(EventTriggerType.PointerUp, HandleOnPointerUp);
        tempoButton.gameObject.AddEventTrigger(EventTriggerType.PointerClick, HandleTempoButtonClick);
        timeSignatureButton.gameObject.AddEventTrigger(EventTriggerType.PointerClick, HandleTimeSignatureButtonClick);
    }

    private void HandleOnClick()
    {
        // Clicks on a line that is not selectable are ignored; otherwise the click toggles
        // selection.
        if (!IsSelectable)
        {
            return;
        }
        IsSelected = !IsSelected;
    }

    private void HandleOnPointerDown()
    {
        if (!IsSelectable)
        {
            return;
        }
        // Pressing selects the line, which makes it movable. This is what lets a drag begin with
        // the same gesture.
        IsSelected = true;
    }

    private void HandleOnPointerUp()
    {
        // A release during a drag is skipped; HandleEndDrag deselects the line instead.
        if (!IsSelectable || isDragging)
        {
            return;
        }
        IsSelected = false;
    }

    private void HandleBeginDrag()
    {
        // A drag only takes effect if the pointer-down already made the line movable.
        if (!IsMovable)
        {
            return;
        }

        isDragging = true;
        originalAudioTime = AudioTime;
        // The original time is recorded, and the visualizer builds a waveform snippet spanning
        // this line and its neighbours.
        parentWaveformVisualizer.CreateWaveformSnippet(PreviousSyncLine, this, NextSyncLine);
    }

    private void HandleOnDrag(BaseEventData data)
    {
        if (!IsMovable)
        {
            return;
        }
        
        var pointerData = data as PointerEventData;
        if (pointerData == null)
        {
            return;
        }
        
        var previousSyncLine = parentWaveformVisualizer.GetPreviousSyncLine(this);
        var nextSyncLine = parentWaveformVisualizer.GetNextSyncLine(this);
        
        var timeFromPointerData = parentWaveformVisualizer.GetAudioTimeFromPointerData(pointerData);
        // The pointer time is accepted only when it lies strictly between the neighbours' times.
        // Otherwise the event is ignored and the line keeps its last valid time. This keeps both
        // tempo spans non-zero.
        if (previousSyncLine == null || timeFromPointerData > previousSyncLine.AudioTime)
        {
            if (nextSyncLine == null || timeFromPointerData < nextSyncLine.AudioTime)
            {
                AudioTime = timeFromPointerData;
                //Update tempos for previous and next measures
                if (previousSyncLine != null)
                {
                    // The previous line's measure now ends here. With the previous point at 10 s,
                    // 4 beats per measure and the pointer at 12 s, the result is 4 / 2 = 2 beats
                    // per second, or 120 bpm.
                    var tempoBpm = CalculateEndingMeasureTempoInBpm(previousSyncLine, timeFromPointerData);
                    previousSyncLine.Tempo = tempoBpm;
                }

                if (nextSyncLine != null)
                {
                    // This line's own tempo is its beats per measure over the gap to the next
                    // point. With 4 beats, the pointer at 12 s and the next point at 14 s, the
                    // result is 120 bpm.
                    double tempoBpm = CalculateStartingMeasureTempoInBpm(nextSyncLine, timeFromPointerData);
                    Tempo = tempoBpm;
                }

                // Only the displayed values change during the drag. The sync points themselves are
                // not written here.
                parentWaveformVisualizer.UpdateWaveformSnippetTexture(PreviousSyncLine, this, NextSyncLine);
            }
        }
    }

    private void HandleEndDrag(BaseEventData data)
    {
        // The drag flag is cleared before the movable check, so a later pointer-up can deselect
        // normally.
        isDragging = false;
        if (!IsMovable)
        {
            return;
        }
        
        IsSelected = false;
        parentWaveformVisualizer.DestroyWaveformSnippet();
        // Nothing is reported if the line ends the drag where it started.
        if (originalAudioTime != AudioTime)
        {
            var fail = false;
    
            // The reported tempo is the previous measure's ending tempo when a previous line
            // exists. Otherwise it is this line's starting tempo toward the next line.
            double? tempo = null;
            if (PreviousSyncLine != null)
            {
                tempo = CalculateEndingMeasureTempoInBpm(PreviousSyncLine, AudioTime);
                // A tempo rejected by UIExtensions.IsValidNumber marks the whole move as failed.
                if (!UIExtensions.IsValidNumber(tempo)) { fail = true; }
            }
            if (NextSyncLine != null)
            {
                double? nextTempo = CalculateStartingMeasureTempoInBpm(NextSyncLine, AudioTime);
                if (!UIExtensions.IsValidNumber(nextTempo))
                {
                    fail = true;
                } else if (PreviousSyncLine == null)
                {
                    tempo = nextTempo;
                }
            }

            // The shift is measured from the drag start. On failure, the callback still fires with
            // the current time, but with a zero shift and no tempo.
            TimeSpan adjustedTime = AudioTime - originalAudioTime;
            if (fail)
            {
                adjustedTime = TimeSpan.Zero;
                tempo = null;
            }
        
            parentWaveformVisualizer.SyncPointMovedCallback.Invoke(MeasureIndex, AudioTime, adjustedTime, tempo);
        }
    }

    private void HandleTempoButtonClick()
    {
        // A read-only tempo button ignores clicks. Otherwise the popup opens to the left and
        // receives this line.
        if (tempoButton.IsReadOnly)
        {
            return;
        }
        EditorUICanvas.Instance.OpenTempoPopup(gameObject, tempoPopupOffset, ExtensionMethods.CanvasCoordinateExtensions.Direction.LEFT, this);
    }

    private void HandleTimeSignatureButtonClick()
    {
        if (timeSignatureButton.IsReadOnly)
        {
            // Clicks on a read-only time signature button are ignored.
            return;
        }
        EditorUICanvas.Instance.OpenTimeSignaturePopup(gameObject, timeSignaturePopupOffset,
            ExtensionMethods.CanvasCoordinateExtensions.Direction.LEFT, this); 
    }

    private void AnimateSelectableChanged(bool selectable)
    {
        if (selectable)
        {
            // Becoming selectable plays a tiny scale punch and applies the selectable look when it
            // completes. Losing it switches to the deactive look immediately, with no tween.
            transform.DOPunchScale(1.001f * Vector3.one, stateChangeTweenTime, 10)
                .OnComplete(SetSelectableColorsAndTexts);
        }
        else
        {
            SetDeactiveColorsAndTexts();
        }
    }

    private void AnimateMovableChanged(bool movable)
    {
        if (movable)
        {
            // A full 360-degree spin around the local Y axis ends facing the same way. Its
            // completion applies the movable look.
            transform.DORotate(new Vector3(0, 360, 0), stateChangeTweenTime, RotateMode.LocalAxisAdd)
                .OnComplete(SetMovableColorsAndTexts);
        }
        else
        {
            transform.DORotate(new Vector3(0, 360, 0), stateChangeTweenTime, RotateMode.LocalAxisAdd)
                .OnComplete(() =>
                {
                    // The look is chosen from IsSelectable when the spin finishes, not when it
                    // starts.
                    if (IsSelectable)
                    {
                        SetSelectableColorsAndTexts();
                    }
                    else
                    {
                        SetDeactiveColorsAndTexts();
                    }
                });
        }
    }

    private void SetMovableColorsAndTexts()
    {
        // Resetting first snaps the transform back to identity, in case a punch or spin was
        // interrupted.
        ResetRotationAndScale();
        syncLineImage.DOColor(movableColor, stateChangeTweenTime);
        movableDragHandle.DOColor(movableColor, stateChangeTweenTime);
        audioTimeText.gameObject.SetActive(true);
        audioTimeText.DOColor(activeTextColor, stateChangeTweenTime);
        tempoButton.Color = activeTextColor;
        // The deactive look always hides the tempo element, so its visibility is restored here
        // from IsTempoControlActive.
        tempoElement.SetActive(IsTempoControlActive);

        // Exactly one of the three drag handle images is visible in each look.
        inactiveDragHandle.gameObject.SetActive(false);
        selectableDragHandle.gameObject.SetActive(false);
        movableDragHandle.gameObject.SetActive(true);
    }

    private void SetSelectableColorsAndTexts()
    {
        ResetRotationAndScale();
        syncLineImage.DOColor(selectableColor, stateChangeTweenTime);
        selectableDragHandle.DOColor(selectableColor, stateChangeTweenTime);
        audioTimeText.gameObject.SetActive(true);
        audioTimeText.DOColor(activeTextColor, stateChangeTweenTime);
        tempoButton.Color = activeTextColor;
        tempoElement.SetActive(IsTempoControlActive);

        inactiveDragHandle.gameObject.SetActive(false);
        selectableDragHandle.gameObject.SetActive(true);
        movableDragHandle.gameObject.SetActive(false);
    }

    private void ResetRotationAndScale()
    {
        transform.localScale = Vector3.one;
        transform.localEulerAngles = Vector3.zero;
    }

    private void SetDeactiveColorsAndTexts()
    {
        ResetRotationAndScale();
        // Colours are set at once rather than tweened. The time text and tempo element are hidden
        // whatever IsTempoControlActive says; the time signature element is left as it is.
        syncLineImage.color = deactiveColor;
        inactiveDragHandle.color = deactiveColor;
        audioTimeText.gameObject.SetActive(false);
        tempoElement.SetActive(false);

        inactiveDragHandle.gameObject.SetActive(true);
        selectableDragHandle.gameObject.SetActive(false);
        movableDragHandle.gameObject.SetActive(false);
    }

    /// <summary>
    /// The tempo is the given line's beats per measure divided by the seconds from its sync point
    /// position to the new time. A zero span yields infinity rather than an exception, because this
    /// is double division.
    /// </summary>
    private double CalculateEndingMeasureTempoInBpm(AudioSyncLine syncLineToUpdate, TimeSpan timeFromPointerEvent)
    {
        var beatsPerMeasure = syncLineToUpdate.SyncPoint.beatsPerMeasure;
        var timeSpan = timeFromPointerEvent - syncLineToUpdate.SyncPoint.AudioPosition;

        var beatsPerSecond = beatsPerMeasure / timeSpan.TotalSeconds;
        return beatsPerSecond * 60;
    }

    private double CalculateStartingMeasureTempoInBpm(AudioSyncLine syncLineToUpdate, TimeSpan timeFromPointerEvent)
    {
        // The beat count comes from this line's own sync point, not from the argument. Only the
        // next line's position is used, as the end of the span.
        var beatsPerMeasure = SyncPoint.beatsPerMeasure;
        var timeSpan = syncLineToUpdate.SyncPoint.AudioPosition - timeFromPointerEvent;

        var beatsPerSecond = beatsPerMeasure / timeSpan.TotalSeconds;
        return beatsPerSecond * 60;
    }
}
