/*
 * Base for clickable mission rows. It subscribes to its mission's focus event and asks the
 * syllabus page to focus on the row. It toggles a highlight that all rows share through one static
 * field. A focus event that arrives while the row is inactive is stored and replayed in OnEnable.
 * Subclasses check whether the row is on screen through IsRectVisible.
 */
using System;
using UnityEngine;

public class ClickableMissionViewBase : MissionViewBase {
    public GameObject Highlight;
    private FocusRequest focusOnEnable;
    private RectTransform rectTransform;
    private Vector2 lastPos;
    /// <summary>
    /// Reused buffers passed by ref, together with lastPos, to IsInCameraView on each IsRectVisible
    /// call.
    /// </summary>
    private Vector3[] worldCorners = new Vector3[4];

    /// <summary>
    /// Row whose highlight ShowHighlight last turned on. It is shared by every instance, so turning
    /// on another row first turns this one off.
    /// </summary>
    private static ClickableMissionViewBase currentHighlighted;

    protected override void Awake() {
        base.Awake();
        rectTransform = GetComponent<RectTransform>();
    }

    protected override void Populate(bool animate) { }

    /// <summary>
    /// Subscribes to the mission's FocusEvent after binding it; OnDestroy removes the handler when
    /// a mission is bound.
    /// </summary>
    public override void Initialize(Mission mission) {
        base.Initialize(mission);
        Mission.FocusEvent += Mission_FocusEvent;
    }

    /// <summary>
    /// Opens the mission menu for the bound mission; subclasses override this to route some clicks
    /// elsewhere.
    /// </summary>
    public virtual void OnClicked() {
        MissionMenuPage.Show(Mission);
    }

    private void OnEnable() {
        if (focusOnEnable != null) {
            Focus(focusOnEnable);
            // Cleared so the stored request is replayed only on the first enable after it arrived.
            focusOnEnable = null;
        }

        // The row whose mission has the same Id as MissionManager.CurrentMission is re-highlighted on every
        // enable.
        if (Mission != null && Mission.Id == MissionManager.CurrentMission.Id) {
            ShowHighlight(true);
        }
    }

    protected override void OnDestroy() {
        if (Mission != null) {
            Mission.FocusEvent -= Mission_FocusEvent;
        }
        base.OnDestroy();
    }

    protected bool IsRectVisible() {
        return rectTransform.IsInCameraView(ref lastPos, ref worldCorners);
    }

    /// <summary>
    /// While the row is active the focus runs at once. Otherwise only the latest request is kept,
    /// overwriting any earlier one, until OnEnable.
    /// </summary>
    private void Mission_FocusEvent(bool instantly, bool highlight, Action callback) {
        if (isActiveAndEnabled) {
            Focus(instantly, highlight, callback);
        }
        else {
            focusOnEnable = new FocusRequest(instantly, highlight, callback);
        }
    }

    private void Focus(FocusRequest request) {
        Focus(request.instantly, request.highlight, request.callback);
    }

    /// <summary>
    /// Asks the syllabus page to focus on this row's GameObject with the caller's callback, then
    /// shows or hides the highlight.
    /// </summary>
    private void Focus(bool instantly, bool highlight, Action callback) {
        MenuPage<SyllabusMenuPage>.Instance.Focus(gameObject, instantly, callback);
        ShowHighlight(highlight);
    }

    /// <summary>
    /// Example: row A is highlighted and B calls ShowHighlight(true). A.ShowHighlight(false) clears
    /// currentHighlighted and hides A's Highlight, then B becomes current. Calling false on a row
    /// that is not current only hides its own Highlight.
    /// </summary>
    private void ShowHighlight(bool show) {
        if (show) {
            if (currentHighlighted == this) {
                return;
            }

            if (currentHighlighted != null) {
                currentHighlighted.ShowHighlight(false);
            }
            currentHighlighted = this;
        }
        else if (currentHighlighted == this) {
            currentHighlighted = null;
        }

        if (Highlight != null) {
            Highlight.SetActive(show);
        }
    }

    /// <summary>
    /// Immutable copy of a focus event's arguments, held until the row is enabled.
    /// </summary>
    private class FocusRequest
    {
        public readonly bool instantly;
        public readonly bool highlight;
        public readonly Action callback;

        public FocusRequest(bool instantly, bool highlight, Action callback) {
            this.instantly = instantly;
            this.highlight = highlight;
            this.callback = callback;
        }
    }
}
