/*
 * Makes a mission row clickable and focusable. The row subscribes to the mission's FocusEvent when
 * initialized and unsubscribes on destroy. A focus request scrolls the syllabus page to this row
 * and toggles its highlight. If a request arrives while the row is inactive, it is stored and
 * replayed in OnEnable.
 */
using UnityEngine;

/// <summary>
/// Syllabus layout UI component to represent a mission.
/// </summary>
public class ClickableMissionViewBase : MissionViewBase {
    public GameObject Highlight;

    /// <summary>
    /// Holds only the latest focus request made while inactive; a newer one overwrites it, and it
    /// is cleared once replayed.
    /// </summary>
    private FocusArgs focusOnEnable;
    private RectTransform rectTransform;
    private Vector2 lastPos;
    private Vector3[] worldCorners = new Vector3[4];

    protected override void Awake () {
        // The base Awake must run first, since it creates the property that Mission reads.
        base.Awake ();
		rectTransform = GetComponent<RectTransform> ();
	}

	/// <summary>
	/// Empty so subclasses can call base.Populate; this base row draws nothing itself.
	/// </summary>
	protected override void Populate (bool animate) {
    }

    public override void Initialize(SyllabusMission mission) {
        base.Initialize(mission);
        Mission.FocusEvent += Mission_FocusEvent;
    }

    public virtual void OnClicked() {
        MissionMenuPage.Show(Mission);
    }

    void OnEnable() {
        if (focusOnEnable != null) {
            Focus(focusOnEnable);
            focusOnEnable = null;
        }
    }

    void OnDisable() {
        // Hiding the highlight on disable stops a stale highlight from showing when the row is
        // enabled again.
        ShowHighlight(false);
    }

    protected override void OnDestroy() {
        Mission.FocusEvent -= Mission_FocusEvent;
        base.OnDestroy();
    }

    protected bool IsRectVisible() {
        // lastPos and worldCorners are kept between calls and passed by reference to the
        // visibility check.
        return RectTransformUtils.IsVisible(rectTransform, ref lastPos, ref worldCorners, 1);
    }

    void Mission_FocusEvent(bool instantly, bool highlight, System.Action callback) {
        if (isActiveAndEnabled) {
            Focus(instantly, highlight, callback);
        } else {
            focusOnEnable = new FocusArgs(instantly, highlight, callback);
        }
    }

    void Focus(FocusArgs args) {
        Focus(args.instantly, args.highlight, args.callback);
    }

    void Focus(bool instantly, bool highlight, System.Action callback) {
        MenuPage<SyllabusMenuPage>.Instance.Focus(gameObject, instantly, callback);
        ShowHighlight(highlight);
    }

    void ShowHighlight(bool show) {
        if (Highlight != null) {
            Highlight.SetActive(show);
        }
    }

    private class FocusArgs {
        public readonly bool instantly;
        public readonly bool highlight;
        public readonly System.Action callback;
        public FocusArgs(bool instantly, bool highlight, System.Action callback) {
            this.instantly = instantly;
            this.highlight = highlight;
            this.callback = callback;
        }
    }
    }
