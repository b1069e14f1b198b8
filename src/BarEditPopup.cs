using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Popup with items corresponding to bar modification options
/// </summary>
public class BarEditPopup : PositionedPopup
{
    /// <summary>
    /// Background game object changed on highlight
    /// </summary>
    [SerializeField]
    private GameObject insertButton;

    /// <summary>
    /// Background game object changed on highlight.
    /// </summary>
    [SerializeField]
    private GameObject removeButton;

	/// <summary>
	/// Remove text
	/// </summary>
	[SerializeField]
	private Text removeText;

	/// <summary>
	/// Each popup's Awake overwrites this, so it refers to the most recently woken instance. The
	/// controller creates two popups per selected bar.
	/// </summary>
	public static BarEditPopup Instance { get; private set; }

	/// <summary>
	/// Used to display the number of items to be removed, on toolbar popup
	/// </summary>
	public int NoOfSelectedBars
	{
		set
		{
			// E.g. 1 gives "Remove 1 bar" and 3 gives "Remove 3 bars".
			var removeString = "Remove " + value.ToString() + " ";
			removeString += value > 1 ? "bars" : "bar";
			removeText.text = removeString;
		}
	}

    protected override void Awake()
    {
        base.Awake();
		Instance = this;
    }

    public void OnInsertClick()
    {
        TriggerEditorAction(EditorAction.BarsInsert);
    }

    public void OnRemoveClick()
    {
        TriggerEditorAction(EditorAction.BarsRemove);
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
	protected override void OnActionActiveToggled(EditorAction actionItem, bool isActionEnabled)
	{
		switch (actionItem)
		{
		case EditorAction.BarsInsert:
			// Disabled actions are hidden outright rather than greyed.
			insertButton.SetActive(isActionEnabled);
			break;
		case EditorAction.BarsRemove:
			removeButton.SetActive(isActionEnabled);
			break;
		}
	}
}
