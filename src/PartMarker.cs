/*
 * Shows a measure's rehearsal mark as a part label on its measure line and, in edit mode, lets the
 * user add, rename, drag, swap or delete it. The owning TabMeasureLine first calls
 * InjectDependencies. After that, setting the text, the edit mode or the fade flag re-runs
 * UpdateActiveObjects, which picks the visible child images, their color and whether they take
 * raycasts. A click opens an input box whose result flows through UpdatePartMarkerText into the
 * measure line and then into a coroutine that fits the shown text to the measure's width. A drag
 * reparents the marker to a top layer; on release it is deleted, swapped with the measure under
 * it, or tweened back. All snap tweens share one DOTween sequence that is killed and recreated
 * before each new move.
 */
using System;
using System.Collections;
using DG.Tweening;
using MusicScore;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Utilities;

public class PartMarker : MonoBehaviour
    {
        [SerializeField] private Image editPartMarkerBackground;

        [SerializeField] private Image editPartMarkerCornerFillSquare;

        [SerializeField] private Text partMarkerTextObject;

        [SerializeField] private Image markingLine;

        [SerializeField] private Image insertNewPartMarkerIcon;

        /// <summary>
        /// Only its raycast flag is switched here; the out-of-bounds tint skips it, so its own
        /// color is kept.
        /// </summary>
        [SerializeField] private Image editIconImage;

        /// <summary>
        /// Takes clicks and drags alongside the background image and is likewise left out of the
        /// out-of-bounds tint.
        /// </summary>
        [SerializeField] private Image clickDetector;

        /// <summary>
        /// The getter turns an empty or whitespace-only label into null, e.g. "  " gives null, but
        /// returns non-blank text untrimmed. The setter refreshes the visuals, because the chosen
        /// mode depends on whether text is present.
        /// </summary>
        public string PartMarkerText
        {
            get
            {
                if (string.IsNullOrEmpty(partMarkerTextObject.text.Trim()))
                {
                    return null;
                }

                return partMarkerTextObject.text;
            }
            set
            {
                partMarkerTextObject.text = value;
                UpdateActiveObjects();
            }
        }

    /// <summary>
    /// Switches between the selectable style (edit mode) and the inactive style on every set, even
    /// when the value is unchanged.
    /// </summary>
    public bool IsPartMarkerEditModeEnabled
    {
        get
        {
            return isPartMarkerEditModeBackingField;
        }
        set
        {
            isPartMarkerEditModeBackingField = value;
            UpdateActiveObjects();
        }
    }

    /// <summary>
    /// Only the inactive style reads this flag: it fades the color 30% toward clear and hides the
    /// corner square.
    /// </summary>
    public bool IsFadedOut
    {
        get
        {
            return isFadedOutBackingField;
        }
        set
        {
            isFadedOutBackingField = value;
            UpdateActiveObjects();
        }
    }

    /// <summary>
    /// Setting this also switches Unity's global Input.multiTouchEnabled, off for the whole app
    /// while a drag runs and on again once it is cleared. HandleOnClick reads the flag to ignore
    /// clicks during a drag.
    /// </summary>
    private bool IsDragging
    {
        get
        {
            return isDraggingBackingField;
        }
        set
        {
            isDraggingBackingField = value;
            Input.multiTouchEnabled = !isDraggingBackingField;
        }
    }

    /// <summary>
    /// The tween sequence must exist before any call to CompleteTweens or MoveBackToOriginalPos,
    /// which kill it. The inactive color is the midpoint between Grey6 and white.
    /// </summary>
    protected void Awake()
    {
        AddEventTriggers();
        tweenSequence = DOTween.Sequence();
        deactiveColor = Color.Lerp(UIConstants.Grey6, UIConstants.White, 0.5f);
        selectableColor = Color.yellow;
        outOfBoundsColor = UIConstants.Red;
    }

    /// <summary>
    /// Reparents the marker to its line and clears any pending swap target, e.g. when it is
    /// disabled mid-drag while under the top-layer root.
    /// </summary>
    protected void OnDisable()
    {
        MoveBackToOriginalPos();
    }

    /// <summary>
    /// Must run before any interaction or layout call, since most members use these references. The
    /// marker stays active only when its line has a measure. The truncation coroutine starts only
    /// when active, because StartCoroutine needs an active object.
    /// </summary>
    public void InjectDependencies(TabMeasureLine newParentMeasureLine, IProvideCoordinateToExerciseTimeConverter newCoordsToExerciseTimeConverter, MusicScoreTab newMusicScoreTab, Transform newTopLayerRoot, IProvideCanvasScaleUtils newCanvasScaleUtils)
    {
        parentMeasureLine = newParentMeasureLine;
        coordsToExerciseTimeConverter = newCoordsToExerciseTimeConverter;
        musicScoreTab = newMusicScoreTab;
        topLayerRoot = newTopLayerRoot;
        canvasScaleUtils = newCanvasScaleUtils;
        gameObject.SetActive(newParentMeasureLine.ParentTabMeasure != null);
        UpdateActiveObjects();
        if (isActiveAndEnabled)
        {
            StartCoroutine(TruncateTextIfNeeded());
        }
    }

    /// <summary>
    /// After this, anything that touches the images (the text property, UpdateActiveObjects, the
    /// event handlers) meets null references, so no other member should be used on the marker
    /// afterwards.
    /// </summary>
    public void DeReferenceGameObjects()
    {
        editPartMarkerBackground = null;
        editPartMarkerCornerFillSquare = null;
        partMarkerTextObject = null;
        markingLine = null;
        insertNewPartMarkerIcon = null;
        editIconImage = null;
        clickDetector = null;
    }

    /// <summary>
    /// Kills the current tween, reparents to the line and targets anchored position zero, the
    /// resting spot set up by the line. The animated path runs a 0.15 s bounce to that spot and
    /// then a separate 0.15 s scale back to one. The immediate path only sets the position and
    /// leaves the scale as it is, which StartDestroyAnimations relies on.
    /// </summary>
    public void MoveBackToOriginalPos(bool immediate = false)
    {
        CompleteTweens();
        if (parentMeasureLine != null)
        {
            transform.SetParent(parentMeasureLine.transform);
        }

        isBeingReplacedTabMeasure = null;
        if (!immediate)
        {
            tweenSequence.Append(
                GetComponent<RectTransform>().DOAnchorPos(Vector2.zero, snapTweenTime)
                    .SetEase(Ease.InOutBounce));
            tweenSequence.Append(transform.DOScale(Vector3.one, snapTweenTime));
            tweenSequence.Play();
        }
        else
        {
            GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
        }
    }

    /// <summary>
    /// The first argument is the measure whose mark the dragged marker would take, or null once the
    /// drag has left every other measure.
    /// </summary>
    public delegate void PartMarkerSetToReplaceHandler(TabMeasure tabMeasure, TabMeasureLine tabMeasureLine,
        EventArgs e);

    /// <summary>
    /// Raised after a swap, once both measures hold their new marks.
    /// </summary>
    public delegate void OnPartMarkerMovedHandler(PartMarker partMarker, EventArgs e);

    /// <summary>
    /// Each snap step lasts this long; the margin below is kept free after the text in
    /// TruncateTextIfNeeded, and the fade value is a lerp factor toward clear.
    /// </summary>
    private float snapTweenTime = 0.15f;
    private const float minSpaceToNextMeasureElements = 70f;
    private const float FadedOutAmount = 0.3f;
    /// <summary>
    /// A clone that plays the shrinking removal animation while the original is reset in place; it
    /// is destroyed when its tween completes.
    /// </summary>
    private GameObject destroyAnimationDuplicate;
    /// <summary>
    /// The other measure currently under the drag point, or null. HandleEndDrag uses it to choose a
    /// swap, and MoveBackToOriginalPos clears it.
    /// </summary>
    private TabMeasure isBeingReplacedTabMeasure;
    private Sequence tweenSequence;

    /// <summary>
    /// Static events, so one subscriber hears from every marker instance.
    /// </summary>
    public static PartMarkerSetToReplaceHandler IsReplacingPartMarker;
    public static OnPartMarkerMovedHandler PartMarkerMoved;

    private TabMeasureLine parentMeasureLine;
    private MusicScoreTab musicScoreTab;
    private IProvideCoordinateToExerciseTimeConverter coordsToExerciseTimeConverter;

    private Transform topLayerRoot;
    private IProvideCanvasScaleUtils canvasScaleUtils;

    private Color deactiveColor;
    private Color selectableColor;
    private Color outOfBoundsColor;

    private bool isPartMarkerEditModeBackingField;
    private bool isFadedOutBackingField;
    private bool isDraggingBackingField;

    /// <summary>
    /// The marker stays parented to its own line, so the target is the offset between the two
    /// lines' anchored positions. For example, own line at (100, 0) and other at (340, 0) tweens
    /// the marker to (240, 0).
    /// </summary>
    public void MoveToOtherMeasureLinePos(TabMeasureLine otherMeasureLine)
    {
        Vector2 startPos = parentMeasureLine.GetComponent<RectTransform>().anchoredPosition;
        Vector2 destination = otherMeasureLine.GetComponent<RectTransform>().anchoredPosition;
        var diff = destination - startPos;

        CompleteTweens();

        tweenSequence.Append(
            GetComponent<RectTransform>().DOAnchorPos(diff, snapTweenTime)
                .SetEase(Ease.InOutBounce));
        tweenSequence.Play();
    }

    /// <summary>
    /// The insert icon reacts on PointerDown rather than on click and gets no drag triggers, so an
    /// empty marker can be tapped but not dragged.
    /// </summary>
    private void AddEventTriggers()
    {
        editPartMarkerBackground.gameObject.AddEventTrigger(EventTriggerType.PointerClick, HandleOnClick);
        insertNewPartMarkerIcon.gameObject.AddEventTrigger(EventTriggerType.PointerDown, HandleOnClick);
        clickDetector.gameObject.AddEventTrigger(EventTriggerType.PointerClick, HandleOnClick);

        editPartMarkerBackground.gameObject.AddEventTrigger(EventTriggerType.BeginDrag, HandleOnBeginDrag);
        editPartMarkerBackground.gameObject.AddEventTrigger(EventTriggerType.Drag, HandleOnDrag);
        editPartMarkerBackground.gameObject.AddEventTrigger(EventTriggerType.EndDrag, HandleEndDrag);

        clickDetector.gameObject.AddEventTrigger(EventTriggerType.BeginDrag, HandleOnBeginDrag);
        clickDetector.gameObject.AddEventTrigger(EventTriggerType.Drag, HandleOnDrag);
        clickDetector.gameObject.AddEventTrigger(EventTriggerType.EndDrag, HandleEndDrag);
    }

    private void UpdateActiveObjects()
    {
        if (IsPartMarkerEditModeEnabled)
        {
            SetSelectableColorsAndTexts();
        }
        else
        {
            SetDeactiveColorsAndTexts();
        }
    }

    /// <summary>
    /// Clicks do nothing outside edit mode or during a drag. The box is prefilled with the
    /// measure's full rehearsal mark rather than the possibly truncated shown text. Only button 0
    /// ("Done") applies the result, but keyboard input is turned back on after 0.02 s of unscaled
    /// time for any button.
    /// </summary>
    private void HandleOnClick()
    {
        if (IsPartMarkerEditModeEnabled && !IsDragging)
        {
            EditorUICanvas.SetKeyboardInputEnabled(false);
            GenericInputBox.Show(string.IsNullOrEmpty(PartMarkerText) ? "Add part" : "Rename part",
                parentMeasureLine.ParentTabMeasure.RehearsalMark, new string[] { "Done" },
                (num, res) =>
                {
                    if (num == 0)
                    {
                        UpdatePartMarkerText(res);
                    }

                    this.WaitUnscaledThenExecute(0.02f, () => EditorUICanvas.SetKeyboardInputEnabled(true));
                },
                true);
        }
    }

    /// <summary>
    /// SetParent keeps the world position, so the marker stays where it was on screen. From here
    /// on, its local position and the bounds checks are in topLayerRoot's space.
    /// </summary>
    private void HandleOnBeginDrag(BaseEventData eventData)
    {
        if (IsPartMarkerEditModeEnabled)
        {
            IsDragging = true;
            transform.SetParent(topLayerRoot);
        }
    }

    /// <summary>
    /// The pointer delta is multiplied by the canvas scale factors to move in local units. The
    /// replace event fires only when the target measure changes, and the null event fires only when
    /// leaving a previously reported target. Out-of-bounds frames only change the tint and leave
    /// the target as it is.
    /// </summary>
    private void HandleOnDrag(BaseEventData eventData)
    {
        if (IsPartMarkerEditModeEnabled)
        {
            IsDragging = true;
            var pointerEventData = eventData as PointerEventData;
            if (pointerEventData == null)
            {
                return;
            }

            gameObject.transform.localPosition += new Vector3(pointerEventData.delta.x * canvasScaleUtils.GetXScale(),
                pointerEventData.delta.y * canvasScaleUtils.GetYScale());
            if (IsOutOfBounds())
            {
                SetOutOfBoundsColor(true);
            }
            else
            {
                SetOutOfBoundsColor(false);

                if (IsReplacingOtherPartMarker())
                {
                    var newMeasureOnDragPoint = GetMeasureOnDragPoint();
                    if (IsReplacingPartMarker != null && isBeingReplacedTabMeasure != newMeasureOnDragPoint)
                    {
                        isBeingReplacedTabMeasure = newMeasureOnDragPoint;
                        IsReplacingPartMarker(isBeingReplacedTabMeasure, parentMeasureLine, EventArgs.Empty);
                    }
                }
                else
                {
                    if (IsReplacingPartMarker != null && isBeingReplacedTabMeasure != null)
                    {
                        isBeingReplacedTabMeasure = null;
                        IsReplacingPartMarker(null, parentMeasureLine, EventArgs.Empty);
                    }
                }
            }
        }
    }

    /// <summary>
    /// GetMeasureOnDragPoint falls back to the marker's own measure, so a point outside the score
    /// counts as not replacing.
    /// </summary>
    private bool IsReplacingOtherPartMarker()
    {
        var measureOnDragPoint = GetMeasureOnDragPoint();

        var isReplacing = measureOnDragPoint != parentMeasureLine.ParentTabMeasure;
        return isReplacing;
    }

    private void HandleEndDrag()
    {
        IsDragging = false;
        // Bounds are checked before reparenting, so the drop is measured in the same space as
        // during the drag. IsDragging is cleared even outside
        // edit mode, which restores multi-touch.
        var isOutOfBounds = IsOutOfBounds();
        transform.SetParent(parentMeasureLine.transform);
        if (IsPartMarkerEditModeEnabled)
        {
            if (isOutOfBounds)
            {
                StartDestroyAnimations();
            }
            else if (isBeingReplacedTabMeasure != null)
            {
                CopyAwayPartMarkerTextIfCloserToMeasure();
            }
            else
            {
                MoveBackToOriginalPos();
            }
        }
    }

    /// <summary>
    /// The order matters. SetPartMarkerText reads PartMarkerText into the measure's RehearsalMark,
    /// so the text is set first, and a blank label becomes null there. The truncation then rebuilds
    /// the shown text from that stored mark.
    /// </summary>
    private void UpdatePartMarkerText(string newText)
    {
        PartMarkerText = newText;
        parentMeasureLine.SetPartMarkerText(this);
        if (isActiveAndEnabled)
        {
            StartCoroutine(TruncateTextIfNeeded());
        }
    }

    /// <summary>
    /// Converts the measure's duration in ticks into a coordinate width at the current zoom.
    /// </summary>
    private float GetMeasureMaxWidthInCurrentZoom()
    {
        var currentMeasureDurationInTicks = parentMeasureLine.ParentTabMeasure.GetMeasureDurationInTicks(musicScoreTab.TicksPerQuarter);
        return coordsToExerciseTimeConverter.CoordsForExerciseTime(currentMeasureDurationInTicks);
    }

    /// <summary>
    /// Outside edit mode, a marker with text shows its label box and line, while an empty one shows
    /// nothing. The local color shadows the field and is 30% nearer clear when faded. Raycasts are
    /// off, so clicks and drags pass through.
    /// </summary>
    private void SetDeactiveColorsAndTexts()
    {
        var hasValuesText = !string.IsNullOrEmpty(PartMarkerText);
        if (hasValuesText)
        {
            SetInputBoxVisibleMode();
        }
        else
        {
            SetInactiveAndEmptyMode();
        }

        var deactiveColor = Color.Lerp(this.deactiveColor, Color.clear, IsFadedOut ? FadedOutAmount : 0f);
        SetImageColors(deactiveColor);
        AreRaycastsActive(false);
    }

    /// <summary>
    /// In edit mode, an empty marker shows the insert icon and one with text shows the box and
    /// corner square, all in yellow. The fade flag is ignored, and raycasts are on.
    /// </summary>
    private void SetSelectableColorsAndTexts()
    {
        var hasValuesText = !string.IsNullOrEmpty(PartMarkerText);
        if (hasValuesText)
        {
            SetActiveWithTextMode();
        }
        else
        {
            SetActiveWithoutTextMode();
        }

        SetImageColors(selectableColor);
        AreRaycastsActive(true);
    }

    /// <summary>
    /// Inactive and empty: every part, the marking line included, is hidden, and the button
    /// animation is off.
    /// </summary>
    private void SetInactiveAndEmptyMode()
    {
        insertNewPartMarkerIcon.gameObject.SetActive(false);
        editPartMarkerBackground.gameObject.SetActive(false);
        editPartMarkerCornerFillSquare.gameObject.SetActive(false);
        markingLine.enabled = false;
        GetComponent<ButtonAnimator>().enabled = false;
    }

    /// <summary>
    /// Inactive with text: the box and line show, and the corner square shows only when not faded.
    /// </summary>
    private void SetInputBoxVisibleMode()
    {
        insertNewPartMarkerIcon.gameObject.SetActive(false);
        editPartMarkerBackground.gameObject.SetActive(true);
        editPartMarkerCornerFillSquare.gameObject.SetActive(!IsFadedOut);
        markingLine.enabled = true;
        GetComponent<ButtonAnimator>().enabled = false;
    }

    private void SetImageColors(Color newImaveColor)
    {
        insertNewPartMarkerIcon.color = newImaveColor;
        editPartMarkerBackground.color = newImaveColor;
        editPartMarkerCornerFillSquare.color = newImaveColor;
        markingLine.color = newImaveColor;
    }

    private void AreRaycastsActive(bool areRaycastsUsed)
    {
        clickDetector.raycastTarget = areRaycastsUsed;
        editPartMarkerBackground.raycastTarget = areRaycastsUsed;
        editIconImage.raycastTarget = areRaycastsUsed;
        markingLine.raycastTarget = areRaycastsUsed;
    }

    /// <summary>
    /// Edit mode, empty: only the insert icon and line show, with the button animation on.
    /// </summary>
    private void SetActiveWithoutTextMode()
    {
        insertNewPartMarkerIcon.gameObject.SetActive(true);
        editPartMarkerBackground.gameObject.SetActive(false);
        editPartMarkerCornerFillSquare.gameObject.SetActive(false);
        markingLine.enabled = true;
        GetComponent<ButtonAnimator>().enabled = true;
    }

    /// <summary>
    /// Edit mode with text: the box, corner square and line show, with the button animation on.
    /// </summary>
    private void SetActiveWithTextMode()
    {
        insertNewPartMarkerIcon.gameObject.SetActive(false);
        editPartMarkerBackground.gameObject.SetActive(true);
        editPartMarkerCornerFillSquare.gameObject.SetActive(true);
        markingLine.enabled = true;
        GetComponent<ButtonAnimator>().enabled = true;
    }

    /// <summary>
    /// Only the vertical position is checked, against a band from -150 to 90 in the current
    /// parent's space, with both ends inside. For example, y = 100 is out and y = -150 is in. The x
    /// position is never limited.
    /// </summary>
    private bool IsOutOfBounds()
    {
        var rt = gameObject.GetComponent<RectTransform>();
        var topY = 90f;
        var bottomY = -150f;

        return rt.anchoredPosition.y > topY || rt.anchoredPosition.y < bottomY;
    }

    /// <summary>
    /// Tweens over 0.2 s every child image, inactive ones and the root's own included, except the
    /// edit icon and click detector. Restoring uses the edit-mode or the plain inactive color and
    /// ignores the fade.
    /// </summary>
    private void SetOutOfBoundsColor(bool isOutOfBounds)
    {
        if (isOutOfBounds)
        {
            foreach (var image in GetComponentsInChildren<Image>(true))
            {
                if (image == editIconImage || image == clickDetector)
                {
                    continue;
                }

                image.DOColor(outOfBoundsColor, 0.2f);
            }
        }
        else
        {
            foreach (var image in GetComponentsInChildren<Image>(true))
            {
                if (image == editIconImage || image == clickDetector)
                {
                    continue;
                }

                if (IsPartMarkerEditModeEnabled)
                {
                    image.DOColor(selectableColor, 0.2f);
                }
                else
                {
                    image.DOColor(deactiveColor, 0.2f);
                }
            }
        }
    }

    /// <summary>
    /// Clearing the text also clears the measure's RehearsalMark through the line. The marker is
    /// then forced into the selectable style, since removal happens only from edit mode.
    /// </summary>
    private void RemovePartMarker()
    {
        UpdatePartMarkerText(string.Empty);
        MoveBackToOriginalPos(true);
        SetOutOfBoundsColor(false);
        SetSelectableColorsAndTexts();
    }

    /// <summary>
    /// The clone is made in world space under the top layer, so it keeps the dropped look; it turns
    /// red and shrinks over 0.4 s. Meanwhile the original is reset at scale zero as an empty marker
    /// and bounces back to full size.
    /// </summary>
    private void StartDestroyAnimations()
    {
        destroyAnimationDuplicate = Instantiate(gameObject, topLayerRoot, true);
        destroyAnimationDuplicate.GetComponent<PartMarker>().SetOutOfBoundsColor(true);
        destroyAnimationDuplicate.transform.DOScale(Vector3.zero, 0.4f).SetEase(Ease.OutExpo)
            .OnComplete(RemoveDestroyAnimationDuplicate);

        transform.localScale = Vector3.zero;
        RemovePartMarker();
        transform.DOScale(1f, 0.4f).SetEase(Ease.OutBounce);
    }

    private void RemoveDestroyAnimationDuplicate()
    {
        Destroy(destroyAnimationDuplicate);
    }

    /// <summary>
    /// Swaps marks: the target measure gets this measure's mark, and this measure takes the
    /// target's former mark, with whitespace-only treated as none. For example, own "Verse" and
    /// target "Chorus" become target "Verse" and own "Chorus". An empty target turns the swap into
    /// a move that leaves this measure without a mark.
    /// </summary>
    private void CopyAwayPartMarkerTextIfCloserToMeasure()
    {
        if (isBeingReplacedTabMeasure == null)
        {
            return;
        }

        string replacedMovedPartMarkerText = isBeingReplacedTabMeasure.RehearsalMark;
        if (replacedMovedPartMarkerText != null && String.IsNullOrEmpty(replacedMovedPartMarkerText.Trim()))
        {
            replacedMovedPartMarkerText = null;
        }
        isBeingReplacedTabMeasure.RehearsalMark = parentMeasureLine.ParentTabMeasure.RehearsalMark;

        UpdatePartMarkerText(replacedMovedPartMarkerText);

        if (PartMarkerMoved != null)
        {
            PartMarkerMoved(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Converts the marker's x into a tick and, if that lands in the score, looks up the measure
    /// again half of the found measure's duration further on. For example, with 1920-tick measures,
    /// a point at tick 3000 looks up tick 3960. Any out-of-range index falls back to the marker's
    /// own measure.
    /// </summary>
    private TabMeasure GetMeasureOnDragPoint()
    {
        var timeUnderDragPoint = coordsToExerciseTimeConverter.ExerciseTimeForCoords(transform.localPosition.x);
        var measureIndexForTickStart = musicScoreTab.FindMeasureIndexForTick(timeUnderDragPoint);

        if (measureIndexForTickStart >= 0 && measureIndexForTickStart < musicScoreTab.TabMeasures.Count)
        {
            var tabMeasure = musicScoreTab.TabMeasures[measureIndexForTickStart];
            var currentMeasureDurationInTicks =
                tabMeasure.GetMeasureDurationInTicks(musicScoreTab.TicksPerQuarter);
            var measureMiddleTick = timeUnderDragPoint + Mathf.RoundToInt(currentMeasureDurationInTicks / 2f);

            var measureIndexForTickMiddle = musicScoreTab.FindMeasureIndexForTick(measureMiddleTick);
            if (measureIndexForTickMiddle >= 0 && measureIndexForTickMiddle < musicScoreTab.TabMeasures.Count)
            {
                var tabMeasureMiddle = musicScoreTab.TabMeasures[measureIndexForTickMiddle];
                return tabMeasureMiddle;
            }
        }

        return parentMeasureLine.ParentTabMeasure;
    }

    /// <summary>
    /// Runs after the frame ends and measures the full rehearsal mark by summing glyph advances at
    /// the text's font size; RequestCharactersInTexture makes that glyph data available first. If
    /// the sum plus the 70 px margin exceeds the measure width, the label is cut after the glyph at
    /// which the running sum reaches width minus 70. For example, width 200 and text 180 give 250
    /// &gt; 200, so glyphs are kept until the sum reaches 130. The stored mark itself is never
    /// shortened.
    /// </summary>
    private IEnumerator TruncateTextIfNeeded()
    {
        yield return new WaitForEndOfFrame();

        var measureMaxWidthInCurrentZoom = GetMeasureMaxWidthInCurrentZoom();
        var textLayoutElement = partMarkerTextObject.GetComponent<LayoutElement>();
        textLayoutElement.enabled = true;
        if (parentMeasureLine != null && !string.IsNullOrEmpty(parentMeasureLine.ParentTabMeasure.RehearsalMark))
        {
            var currentWidthInPixels = 0;
            partMarkerTextObject.font.RequestCharactersInTexture(parentMeasureLine.ParentTabMeasure.RehearsalMark,
                partMarkerTextObject.fontSize);
            foreach (var currentChar in parentMeasureLine.ParentTabMeasure.RehearsalMark)
            {
                CharacterInfo currentCharInfo;

                partMarkerTextObject.font.GetCharacterInfo(currentChar, out currentCharInfo, partMarkerTextObject.fontSize);
                currentWidthInPixels += currentCharInfo.advance;
            }

            currentWidthInPixels += (int) minSpaceToNextMeasureElements;
            if (currentWidthInPixels > measureMaxWidthInCurrentZoom)
            {
                textLayoutElement.preferredWidth = measureMaxWidthInCurrentZoom - minSpaceToNextMeasureElements;
                var newWidthInPixels = 0;
                var newString = string.Empty;
                partMarkerTextObject.font.RequestCharactersInTexture(parentMeasureLine.ParentTabMeasure.RehearsalMark,
                    partMarkerTextObject.fontSize);
                foreach (var currentChar in parentMeasureLine.ParentTabMeasure.RehearsalMark)
                {
                    CharacterInfo currentCharInfo;

                    partMarkerTextObject.font.GetCharacterInfo(currentChar, out currentCharInfo, partMarkerTextObject.fontSize);
                    newWidthInPixels += currentCharInfo.advance;
                    newString += currentChar;
                    if (newWidthInPixels >= (int) (measureMaxWidthInCurrentZoom - minSpaceToNextMeasureElements))
                    {
                        break;
                    }
                }

                PartMarkerText = newString;
                yield break;
            }
        }

        PartMarkerText = parentMeasureLine != null
            ? parentMeasureLine.ParentTabMeasure.RehearsalMark
            : null;
        textLayoutElement.preferredWidth = -1f;
    }

    /// <summary>
    /// Kill stops the running tweens where they are, and a fresh sequence is made so later Append
    /// calls start empty.
    /// </summary>
    private void CompleteTweens()
    {
        tweenSequence.Kill();
        tweenSequence = DOTween.Sequence();
    }
}
