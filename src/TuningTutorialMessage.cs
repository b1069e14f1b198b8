using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A message to be displayed in the tuning tutorial screen.
/// </summary>
public class TuningTutorialMessage : MonoBehaviour
{
	/// <summary>
	/// The checkmark for use when the user has completed this step.
	/// </summary>
	public GameObject checkmark;

	/// <summary>
	/// The message text.
	/// </summary>
	public Text text;

	/// <summary>
	/// Called when this game object is created.
	/// </summary>
	private void Awake ()
	{
		// Hidden on creation; it appears only when a later message calls ShowCheckmark.
		checkmark.SetActive(false);
	}

	/// <summary>
	/// Shows or hides the checkmark.
	/// </summary>
	/// <param name="show">If set to <c>true</c> the checkmark is shown.</param>
	public void ShowCheckmark(bool show)
	{
		checkmark.SetActive(show);
	}
}
