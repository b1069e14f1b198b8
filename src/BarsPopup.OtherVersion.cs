using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

/// <summary>
/// Manages the popup with buttons for work items like fill, trim, etc. Each item needs to be manually
/// enabled as it's not dynamically added.
/// </summary>
public class BarsPopup : PositionedPopup
{
    /// <summary>
    /// Part marker button on the popup
    /// </summary>
    [SerializeField]
    private ActionButton partMarkersButton;

	/// <summary>
	/// Trim button on the popup
	/// </summary>
	[SerializeField]
	private ActionButton trimButton;

	/// <summary>
	/// Fill button on the popup
	/// </summary>
	[SerializeField]
	private ActionButton fillButton;

	/// <summary>
	/// Edit mode button on the popup
	/// </summary>
	[SerializeField]
	private ActionButton editModeButton;

	[SerializeField]
	private Transform noteContent;

	[SerializeField]
	private Text noteText;

	/// <summary>
	/// These set the fade-in length of the note text and how long the note stays before the popup
	/// closes.
	/// </summary>
	private const float TextFadeTime = 0.3f;
	private const float PopupAutoCloseTime = 1.2f;

	/// <summary>
	/// Each instance's Awake overwrites this, so it points at the most recently woken popup.
	/// </summary>
	public static BarsPopup Instance { get; private set; }

    protected override void Awake()
	{
        base.Awake();
		Instance = this;
    }

	public void OnEditModeClick()
	{
		TriggerEditorAction(UiHelper.WorkItem.BarsEdit);
	}

	public void OnFillClick()
	{
		TriggerEditorAction(UiHelper.WorkItem.BarsFill);
	}

	public void OnTrimClick()
	{
		TriggerEditorAction(UiHelper.WorkItem.BarsTrim);
	}

	public void OnPartMarkersClick()
	{
		TriggerEditorAction(UiHelper.WorkItem.PartMarkersEdit);
	}

	/// <summary>
	/// Shows the note text and closes the popup after a short delay.
	/// </summary>
	/// <param name="noteText">
	/// Text to be displayed on the note
	/// </param>
	public void ShowNoteAndClose(string noteText)
	{
		// The buttons are hidden while the note shows.
		content.gameObject.SetActive(false);
		noteContent.gameObject.SetActive(true);
		// The note text fades in over 0.3 s. The popup closes 1.2 s after this call, counted from
		// the same moment, not from the end of the fade.
		this.noteText.DOFade(1, TextFadeTime);
		this.noteText.text = noteText;
		this.ExecuteAfter(PopupAutoCloseTime, Close);
	}

	/// <summary>
	/// Called when an action is enable/disabled for a work item
	/// </summary>
	/// <param name="actionItem">
	/// Indicates a work item which was enabled
	/// </param>
	/// <param name="isActionEnabled">
	/// If true, the work item was enabled for all or some of the bars else disabled for all
	/// </param>
	protected override void OnActionEnabledToggled(UiHelper.WorkItem actionItem, bool isActionEnabled)
	{
		// Work items this popup has no button for are ignored.
		switch (actionItem)
		{
		case UiHelper.WorkItem.BarsEdit:
			editModeButton.IsActionEnabled = isActionEnabled;
		    break;
		case UiHelper.WorkItem.BarsFill:
		    fillButton.IsActionEnabled = isActionEnabled;
		    break;
		case UiHelper.WorkItem.BarsTrim:
		    trimButton.IsActionEnabled = isActionEnabled;
		    break;
		case UiHelper.WorkItem.PartMarkersEdit:
		    partMarkersButton.IsActionEnabled = isActionEnabled;
		    break;
		}
	}

	/// <summary>
	/// Called when an action is highlighted/unhighlighted for a work item
	/// </summary>
	/// <param name="actionItem">
	/// Indicates a work item which was enabled
	/// </param>
	/// <param name="isActionActive">
	/// If true, the work item was highlighted(active) else it wasn't
	/// </param>
	protected override void OnActionActiveToggled(UiHelper.WorkItem actionItem, bool isActionActive)
	{
		// Only edit mode and part markers have a highlighted state; active toggles for fill, trim
		// or other items are ignored.
		switch (actionItem)
		{
		case UiHelper.WorkItem.BarsEdit:
			editModeButton.IsActionActive = isActionActive;
			break;
		case UiHelper.WorkItem.PartMarkersEdit:
			partMarkersButton.IsActionActive = isActionActive;
			break;
		}
	}
}
