/*
 * Draws one draggable sync line on an audio waveform, bound to a score time sync point, with its
 * audio time, tempo and time-signature controls. Its selection state drives three looks: deactive,
 * selectable and movable, and a press cannot select it while the parent WaveformVisualizer already
 * reports a selected line. Dragging a movable line keeps it strictly between its neighbours, works
 * out the tempos on both sides from beats per measure and the new time spans, and refreshes a
 * waveform snippet. When the drag is released, the parent's SyncPointMovedCallback receives the
 * measure index, the new time, the shift and a tempo. InjectDependencies must run before any
 * pointer event, because neighbours, the snippet and the callback all come from the parent.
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

    /// <summary>
    /// Offsets passed to EditorUICanvas when the tempo or time-signature popup opens for this line.
    /// </summary>
    readonly Vector2 tempoPopupOffset = new Vector2(300f, 0f);
    readonly Vector2 timeSignaturePopupOffset = new Vector2(300f, 0f);
    private Color deactiveColor;
    private Color selectableColor;
    private Color movableColor;
    private Color activeTextColor;
    /// <summary>
    /// One duration, in seconds, shared by all state-change tweens and colour fades.
    /// </summary>
    private float stateChangeTweenTime = 0.2f;

    /// <summary>
    /// The public setters also push each value into child UI. Writing a backing field directly
    /// skips that step and any animation.
    /// </summary>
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
    /// The audio time when a drag began. HandleEndDrag compares it with the final time to decide
    /// whether the line moved, and by how much.
    /// </summary>
    private TimeSpan originalAudioTime;

    private WaveformVisualizer parentWaveformVisualizer;
    private MusicScoreTimeGrid.MusicScoreTimeSyncPoint syncPointRef;
    /// <summary>
    /// True from an accepted BeginDrag until EndDrag. It stops pointer-up from deselecting the line
    /// in the middle of a drag.
    /// </summary>
    private bool isDragging;

    public bool IsMasterSyncLine { get; set; }

    public MusicScoreTimeGrid.MusicScoreTimeSyncPoint SyncPoint // for code guide: SyncPoint MusicScoreTimeSyncPoint get set
    {
        get { return syncPointRef; }
        private set { syncPointRef = value; }
    }

    // For code guide: 'anchoredPosition' of the sync line.
    public Vector2 AnchoredPosition
    {
        get { return GetComponent<RectTransform>().anchoredPosition; }

        // For code guide: Sets an updated 'anchoredPosition' for the sync line.
        set { GetComponent<RectTransform>().anchoredPosition = value; }
    }

    // For code guide: Get or set the 'size' of the sync line.
    public Vector2 Size
    {
        get { return GetComponent<RectTransform>().sizeDelta; }
        set
        {
            // The line image is resized too, so the visible line always matches this object's
            // rect.
            GetComponent<RectTransform>().sizeDelta = value;
            syncLineImage.GetComponent<RectTransform>().sizeDelta = value;
        }
    }

    public TimeSpan AudioTime // for code guide: AudioTime TimeSpan get set
    {
        get { return audioTimeBackingField; }

        set
        {
            audioTimeBackingField = value;
            // The sign is taken before Duration() makes the value positive. For 65.456 s, a
            // selected line shows "1:05.456" and any other line shows "1:05.4". The tenths come
            // from integer division, so they are cut off, not rounded.
            var negativeMinus = audioTimeBackingField.TotalSeconds < 0 ? "-" : string.Empty;
            var audioTime = audioTimeBackingField.Duration();
            if (ShowPreciseTimeValue)
                audioTimeText.text = string.Format(negativeMinus + "{0:0}:{1:00}.{2:000}", audioTime.Minutes, audioTime.Seconds, audioTime.Milliseconds);
            else
                audioTimeText.text = string.Format(negativeMinus + "{0:0}:{1:00}.{2:0}", audioTime.Minutes, audioTime.Seconds, Mathf.FloorToInt(audioTime.Milliseconds / 100));
        }
    }

    public int MeasureIndex // for code guide: MeasureIndex int get set
    {
        get { return measureIndexBackingField; }
        set { measureIndexBackingField = value; }
    }

    public double Tempo // for code guide: Tempo double get set
    {
        get { return tempoBackingField; }
        set
        {
            tempoBackingField = value;
            // One decimal place, with a trailing ".0" removed: 120 shows "120 bpm" and 97.5 shows
            // "97.5 bpm".
            var bpmStr = string.Format("{0:F1}", tempoBackingField);
            if (bpmStr.EndsWith(".0")) bpmStr = bpmStr.Substring(0, bpmStr.Length - 2);
            tempoButton.Label = bpmStr + " bpm";
        }
    }

    public TimeSignature TimeSignature // for code guide: TimeSignature TimeSignature get set
    {
        get { return timeSignatureBackingField; }
        set
        {
            timeSignatureBackingField = value;
            // Shown as beats over beat type, for example "3/4".
            timeSignatureButton.Label = timeSignatureBackingField.Beats + "/" + timeSignatureBackingField.BeatType;
        }
    }

    public AudioSyncLine PreviousSyncLine // for code guide: PreviousSyncLine AudioSyncLine get
    {
        // Neighbours are looked up through the parent visualizer on every access. Callers treat
        // null as having no neighbour on that side.
        get { return parentWaveformVisualizer.GetPreviousSyncLine(this); }
    }

    public AudioSyncLine NextSyncLine // for code guide: NextSyncLine AudioSyncLine get
    {
        get { return parentWaveformVisualizer.GetNextSyncLine(this); }
    }

    public bool IsTempoControlActive // for code guide: IsTempoControlActive bool get set
    {
        get { return isTempoControlActiveBackingField; }

        set
        {
            isTempoControlActiveBackingField = value;
            tempoElement.SetActive(value);
        }
    }

    // For code guide: 'IsTempoControlReadOnly' of type get set
    public bool IsTempoControlReadOnly
    {
        get { return tempoButton.IsReadOnly; }
        set { tempoButton.IsReadOnly = value; }
    }

    public bool IsTimeSignatureControlActive // for code guide: IsTimeSignatureControlActive bool get set
    {
        get { return isTimeSignatureControlActiveBackingField; }

        set
        {
            isTimeSignatureControlActiveBackingField = value;
            timeSignatureElement.SetActive(value);
        }
    }

    // For code guide: 'IsTimeSignatureControlReadOnly' of type get set
    public bool IsTimeSignatureControlReadOnly
    {
        get { return timeSignatureButton.IsReadOnly; }
        set { timeSignatureButton.IsReadOnly = value; }
    }


    public bool IsSelectable // for code guide: IsSelectable bool get set
    {
        get { return isSelectableBackingField; }
        set
        {
            // The animation runs only on a real change, but selection is cleared on every
            // assignment, even when the value is the same.
            if (isSelectableBackingField != value)
            {
                isSelectableBackingField = value;
                AnimateSelectableChanged(value);
            }

            IsSelected = false;
        }
    }

    public bool IsSelected // for code guide: IsSelected bool get set
    {
        get { return isSelectedBackingField; }
        set
        {
            isSelectedBackingField = value;
            // Selecting makes the line movable and switches the time text to millisecond
            // precision, and deselecting reverses both.
            IsMovable = isSelectedBackingField;
            ShowPreciseTimeValue = isSelectedBackingField;
        }
    }

    private bool IsMovable
    {
        get { return isMovableBackingField; }
        set
        {
            // Animating only on a change keeps repeated assignments from spinning the line again.
            if (isMovableBackingField != value)
            {
                isMovableBackingField = value;
                AnimateMovableChanged(isMovableBackingField);
            }
        }
    }

    private bool ShowPreciseTimeValue
    {
        get { return showPreciseTimeValueBackingField; }
        set
        {
            showPreciseTimeValueBackingField = value;
            // Assigning AudioTime its own value re-renders the time text at the new precision.
            AudioTime = audioTimeBackingField;
        }
    }



    protected void Awake()
    {
        AddEventTriggers();
        // The deactive colour sits halfway between Grey6 and White.
        deactiveColor = Color.Lerp(EditorColors.Grey6, EditorColors.White, .5f);
        selectableColor = EditorColors.Orange;
        movableColor = EditorColors.Accent.Purple;
        activeTextColor = EditorColors.White;

        // Every line starts in the deactive look until InjectDependencies chooses its real state.
        SetDeactiveColorsAndTexts();
    }

    public void InjectDependencies(WaveformVisualizer waveformVisualizer, MusicScoreTimeGrid.MusicScoreTimeSyncPoint syncPoint, bool isSelectable)
    {
        parentWaveformVisualizer = waveformVisualizer;
        SyncPoint = syncPoint;
        // Writing the backing field directly skips the setter's animation and its selection reset,
        // and the look is applied at once instead.
        isSelectableBackingField = isSelectable;
        if (isSelectable)
        {
            SetSelectableColorsAndTexts();
        }
        else
        {
            SetDeactiveColorsAndTexts();
        }

        // Time, tempo and measure index are read from the sync point, so the labels match it from
        // the start.
        UpdateValuesFromSyncPoint();
    }

    public void SetTempoHighlight(bool isHighlighted)
    {
        var color = isHighlighted ? selectableColor : activeTextColor;
        tempoButton.Color = color;
    }

    public void SetTimeSignatureHighlight(bool isHighlighted)
    {
        var color = isHighlighted ? selectableColor : activeTextColor;
        timeSignatureButton.Color = color;
    }

    private void UpdateValuesFromSyncPoint()
    {
        MeasureIndex = SyncPoint.rolledOutMeasureIndex;
        AudioTime = SyncPoint.AudioPosition;
        // The sync point stores beats per second, so multiplying by 60 gives bpm; for example, 2
        // becomes 120.
        Tempo = SyncPoint.beatsPerSecond * 60;
    }

    private void AddEventTriggers()
    {
        // Drag and press events come from the clickDetector image, while clicks come from the two
        // control buttons.
        clickDetector.gameObject.AddEventTrigger(EventTriggerType.BeginDrag, HandleBeginDrag);
        clickDetector.gameObject.AddEventTrigger(EventTriggerType.Drag, HandleOnDrag);
        clickDetector.gameObject.AddEventTrigger(EventTriggerType.EndDrag, HandleEndDrag);

        clickDetector.gameObject.AddEventTrigger(EventTriggerType.PointerDown, HandleOnPointerDown);
        clickDetector.gameObject.AddEventTrigger(EventTriggerType.PointerUp, HandleOnPointerUp);

        tempoButton.gameObject.AddEventTrigger(EventTriggerType.PointerClick, HandleTempoButtonClick);
        timeSignatureButton.gameObject.AddEventTrigger(EventTriggerType.PointerClick, HandleTimeSignatureButtonClick);
    }

    private void HandleOnPointerDown()
    {
        if (!IsSelectable) return;

        SetSelection(true);
    }

    private void HandleOnPointerUp()
    {
        if (!IsSelectable || isDragging) return;

        SetSelection(false);
    }

    private void SetSelection(bool isSelected)
    {
        // Only selecting is blocked while the parent already has a selected line; deselecting
        // always goes through.
        if (isSelected && (parentWaveformVisualizer.SelectedSyncLine != null))
        {
            return;
        }

        IsSelected = isSelected;
    }

    private void HandleBeginDrag()
    {
        // Only a selected line is movable, so a drag that starts without selecting the line first
        // does nothing.
        if (!IsMovable) return;
        isDragging = true;

        originalAudioTime = AudioTime;

        // Builds a waveform snippet around this line and both its neighbours, and HandleOnDrag
        // keeps it updated.
        parentWaveformVisualizer.CreateWaveformSnippet(PreviousSyncLine, this, NextSyncLine);
    }

    private void HandleOnDrag(BaseEventData eventData)
    {
        if (!IsMovable) return;

        PointerEventData data = eventData as PointerEventData;
        if (data == null) return;

        AudioSyncLine prevSyncLine = parentWaveformVisualizer.GetPreviousSyncLine(this);
        AudioSyncLine nextSyncLine = parentWaveformVisualizer.GetNextSyncLine(this);

        TimeSpan audioTimeFromPointerData = parentWaveformVisualizer.GetAudioTimeFromPointerData(data);

        // A pointer position at or beyond a neighbour's time is ignored. This keeps the times
        // strictly ordered, so both tempo spans below stay positive.
        if ((prevSyncLine != null) && (audioTimeFromPointerData <= prevSyncLine.AudioTime)) return;
        if ((nextSyncLine != null) && (audioTimeFromPointerData >= nextSyncLine.AudioTime)) return;

        AudioTime = audioTimeFromPointerData;

        if (prevSyncLine != null)
        {
            // The measure that ends here gets a new tempo, which updates only the previous line's
            // label.
            double endingTempoFromMovingSyncLine = CalculateEndingMeasureTempoInBpm(prevSyncLine, audioTimeFromPointerData);
            prevSyncLine.Tempo = endingTempoFromMovingSyncLine;
        }

        if (nextSyncLine != null)
        {
            double startingTempoFromMovingSyncLine = CalculateStartingMeasureTempoInBpm(nextSyncLine, audioTimeFromPointerData);
            // The measure that starts here gets a new tempo on this line, reached by the new span
            // up to the next sync point.
            Tempo = startingTempoFromMovingSyncLine;
        }

        parentWaveformVisualizer.UpdateWaveformSnippetTexture(PreviousSyncLine, this, NextSyncLine);
    }

    private void HandleEndDrag(BaseEventData eventData)
    {
        // The flag is cleared before the movable check, so it resets even for a line that did not
        // actually drag.
        isDragging = false;

        if (!IsMovable) return;

        IsSelected = false;

        parentWaveformVisualizer.DestroyWaveformSnippet();

        // Check if syncline was moved to a different location after the drag
        if (originalAudioTime != AudioTime)
        {
            bool didTempoChangeFail = false;
            double? causalTempo = null;
            // causalTempo prefers the tempo of the measure that ends at this line. The tempo from
            // this line to the next is used only when there is no previous line.
            if (PreviousSyncLine != null)
            {
                double? tempoInBpm = CalculateEndingMeasureTempoInBpm(PreviousSyncLine, AudioTime);
                if (tempoInBpm == null)
                {
                    didTempoChangeFail = true;
                }
                else
                {
                    causalTempo = tempoInBpm;
                }
            }

            if (NextSyncLine != null)
            {
                double? tempoInBpm = CalculateStartingMeasureTempoInBpm(NextSyncLine, AudioTime);
                if (tempoInBpm == null)
                {
                    didTempoChangeFail = true;
                }
                else if (PreviousSyncLine == null)
                {
                    causalTempo = tempoInBpm;
                }
            }

            // The signed shift: moving from 10.0 s to 10.5 s gives +0.5 s.
            TimeSpan span = AudioTime - originalAudioTime;
            if (didTempoChangeFail)
            {
                span = TimeSpan.Zero;
                causalTempo = null;
            }
            // The parent does the committing. This line has only updated its own labels.
            parentWaveformVisualizer.SyncPointMovedCallback.Invoke(MeasureIndex, AudioTime, span, causalTempo);
        }
    }

    private void HandleTempoButtonClick()
    {
        // A read-only tempo or time-signature button opens no popup.
        if (tempoButton.IsReadOnly) return;

        EditorUICanvas.Instance.OpenTempoPopup(gameObject, tempoPopupOffset, TabEditorUtils.PopupPosition.LEFT, this);
    }

    private void HandleTimeSignatureButtonClick()
    {
        if (timeSignatureButton.IsReadOnly) return;

        EditorUICanvas.Instance.OpenTimeSignaturePopup(gameObject, timeSignaturePopupOffset, TabEditorUtils.PopupPosition.LEFT, this);
    }

    private void AnimateSelectableChanged(bool isSelectable)
    {
        if (isSelectable)
        {
            // A very small punch-scale acts as a short delay before the selectable colours are
            // applied on completion.
            transform.DOPunchScale(1.001f * Vector3.one, stateChangeTweenTime).OnComplete(SetSelectableColorsAndTexts);
        }
        else
        {
            SetDeactiveColorsAndTexts();
        }
    }

    private void AnimateMovableChanged(bool isMovable)
    {
        if (isMovable)
        {
            transform.DORotate(new Vector3(0f, 360f, 0f), stateChangeTweenTime, RotateMode.LocalAxisAdd).OnComplete(SetMovableColorsAndTexts);
        }
        else
        {
            transform.DORotate(new Vector3(0f, 360f, 0f), stateChangeTweenTime, RotateMode.LocalAxisAdd).OnComplete(SetSelectableColorsAndTexts);
        }
    }

    private void SetMovableColorsAndTexts()
    {
        ResetRotationAndScale();

        syncLineImage.DOColor(movableColor, stateChangeTweenTime);
        movableDragHandle.DOColor(movableColor, stateChangeTweenTime);

        audioTimeText.gameObject.SetActive(true);
        audioTimeText.DOColor(activeTextColor, stateChangeTweenTime);

        tempoButton.Color = activeTextColor;
        tempoElement.SetActive(true);

        // Exactly one of the three drag handles is visible in each look, and here it is the
        // movable one.
        inactiveDragHandle.gameObject.SetActive(false);
        selectableDragHandle.gameObject.SetActive(false);
        movableDragHandle.gameObject.SetActive(true);

        // ButtonAnimator is on only in the selectable look, and is disabled for both the movable
        // and the deactive looks.
        GetComponent<ButtonAnimator>().enabled = false;
    }

    private void SetSelectableColorsAndTexts()
    {
        ResetRotationAndScale();

        syncLineImage.DOColor(selectableColor, stateChangeTweenTime);
        selectableDragHandle.DOColor(selectableColor, stateChangeTweenTime);

        audioTimeText.gameObject.SetActive(true);
        audioTimeText.DOColor(activeTextColor, stateChangeTweenTime);

        tempoButton.Color = activeTextColor;
        tempoElement.SetActive(true);

        inactiveDragHandle.gameObject.SetActive(false);
        selectableDragHandle.gameObject.SetActive(true);
        movableDragHandle.gameObject.SetActive(false);

        GetComponent<ButtonAnimator>().enabled = true;
    }

    private void ResetRotationAndScale()
    {
        transform.localScale = Vector3.one;
        transform.localEulerAngles = Vector3.zero;
    }

    private void SetDeactiveColorsAndTexts()
    {
        ResetRotationAndScale();

        // The deactive look is applied at once, without a tween, and it hides the time text and
        // the tempo control.
        syncLineImage.color = deactiveColor;
        inactiveDragHandle.color = deactiveColor;

        audioTimeText.gameObject.SetActive(false);

        tempoElement.SetActive(false);

        inactiveDragHandle.gameObject.SetActive(true);
        selectableDragHandle.gameObject.SetActive(false);
        movableDragHandle.gameObject.SetActive(false);

        GetComponent<ButtonAnimator>().enabled = false;
    }

    private double CalculateEndingMeasureTempoInBpm(AudioSyncLine previousSyncLine, TimeSpan audioTime)
    {
        // Uses the previous line's beats per measure over the span from its sync point to the
        // given time. For example, 4 beats over 2 s is 2 beats per second, which gives 120 bpm.
        double measureBeats = previousSyncLine.SyncPoint.beatsPerMeasure;
        TimeSpan timespan = audioTime - previousSyncLine.SyncPoint.AudioPosition;
        double curMeasureBps = (measureBeats / timespan.TotalSeconds);
        return curMeasureBps * 60;
    }

    private double CalculateStartingMeasureTempoInBpm(AudioSyncLine nextSyncLine, TimeSpan audioTime)
    {
        // Uses this line's beats per measure, because the measure after this line starts here. For
        // example, 3 beats over the 2 s up to the next sync point gives 90 bpm.
        double measureBeats = SyncPoint.beatsPerMeasure;
        TimeSpan timeSpan = nextSyncLine.SyncPoint.AudioPosition - audioTime;
        double curMeasureBps = (measureBeats / timeSpan.TotalSeconds);
        return curMeasureBps * 60;
    }
}
