using System;
using UnityEngine;

/// <summary>
/// An icon that represents an unplayed/played/completed/active level of an ear puzzle.
/// </summary>
public class EarPuzzleLevelIcon : MonoBehaviour
{
	/// <summary>
	/// The game object for unplayed state.
	/// </summary>
	public GameObject UnplayedContent;

	/// <summary>
	/// The game object for played state.
	/// </summary>
	public GameObject PlayedContent;

	/// <summary>
	/// The game object for active state.
	/// </summary>
	public GameObject PlayingContent;

	/// <summary>
	/// The game object for completed state.
	/// </summary>
	public GameObject CompletedContent;

	/// <summary>
	/// The game object for active and completed state.
	/// </summary>
	public GameObject PlayingCompletedContent;

	/// <summary>
	/// The nullable level number.
	/// </summary>
	private int? levelNumber = null;

	/// <summary>
	/// The text object that shows the level number.
	/// </summary>
	public UnityEngine.UI.Text LevelNumberText;

	/// <summary>
	/// The unplayed state text color.
	/// </summary>
	public Color UnplayedTextColor = new Color(0.0f, 0.0f, 0.0f, 1.0f);

	/// <summary>
	/// The default text color.
	/// </summary>
	public Color DefaultTextColor = new Color(1.0f, 1.0f, 1.0f, 1.0f);

	/// <summary>
	/// The callback function associated with the button click.
	/// </summary>
	private Action<int> buttonCallback = null;

	// The callback function associated with the button click.
	public Action<int> ButtonCallback
	{
		set
		{
			buttonCallback = value;
		}
	}

	/// <summary>
	/// The icon state.
	/// </summary>
	private PuzzleLevelComplement.LevelState state;

	/// <summary>
	/// The state of the icon.
	/// </summary>
	public PuzzleLevelComplement.LevelState IconState
	{
		get
		{
			return state;
		}

		// Reads IsSelected, so IsSelected has to be set first. Changing IsSelected alone does not
		// refresh the content.
		set
		{
			state = value;

			// Exactly one content object ends up active. A selected icon shows Playing or
			// PlayingCompleted; otherwise it shows Unplayed, Played or Completed by state.
			UnplayedContent.SetActive(state == PuzzleLevelComplement.LevelState.Unplayed && !IsSelected);
			PlayingContent.SetActive(state != PuzzleLevelComplement.LevelState.Completed && IsSelected);
			PlayingCompletedContent.SetActive(state == PuzzleLevelComplement.LevelState.Completed && IsSelected);
			PlayedContent.SetActive(state == PuzzleLevelComplement.LevelState.Played && !IsSelected);
			CompletedContent.SetActive(state == PuzzleLevelComplement.LevelState.Completed && !IsSelected);

			// Completed icons hide their number.
			LevelNumberText.gameObject.SetActive(state != PuzzleLevelComplement.LevelState.Completed);
		}
	}

	/// <summary>
	/// Gets or sets whether the level is selected.
	/// </summary>
	/// <value><c>true</c> if selected; otherwise, <c>false</c>.</value>
	public bool IsSelected { get; set; }

	/// <summary>
	/// Gets or sets the nullable level number.
	/// </summary>
	/// <value>The level number.</value>
	public int? LevelNumber
	{
		get
		{
			return levelNumber;
		}
		set
		{
			levelNumber = value;
			// Shown one-based, so index 0 displays "1". A null number shows no text.
			LevelNumberText.text = (levelNumber + 1).ToString();
		}
	}

	/// <summary>
	/// Function for the button callback.
	/// </summary>
	public void OnClick()
	{
		// Clicks on the selected icon, or on an icon without a number or callback, are ignored.
		if (buttonCallback != null && levelNumber != null && !IsSelected)
		{
			buttonCallback.Invoke(levelNumber.Value);
		}
	}
}
