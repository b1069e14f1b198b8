/*
 * Shows one level in the level bar: the content object that matches its state and selection, the
 * level number counting from one, and a click that reports the zero-based level number to a
 * callback.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class EarPuzzleLevelIcon : MonoBehaviour
{
    public GameObject UnplayedContent;
    public GameObject PlayedContent;
    public GameObject PlayingContent;
    public GameObject CompletedContent;
    public GameObject PlayingCompletedContent;

    private int? levelNumber;
    public Text LevelNumberText;
    public Color UnplayedTextColor;
    public Color DefaultTextColor;
    private Action<int> buttonCallback;
    private EarPuzzleLevelState state;

    public Action<int> ButtonCallback
    {
        set { buttonCallback = value; }
    }

    public EarPuzzleLevelState IconState
    {
        get { return state; }
        set
        {
            state = value;

            // A selected icon shows PlayingContent or PlayingCompletedContent; an unselected icon
            // shows the content for its own state.
            UnplayedContent.SetActive(state == EarPuzzleLevelState.Unplayed && !IsSelected);
            PlayingContent.SetActive(state != EarPuzzleLevelState.Completed && IsSelected);
            PlayingCompletedContent.SetActive(state == EarPuzzleLevelState.Completed && IsSelected);
            PlayedContent.SetActive(state == EarPuzzleLevelState.Played && !IsSelected);
            CompletedContent.SetActive(state == EarPuzzleLevelState.Completed && !IsSelected);

            // The number text is hidden for completed levels.
            LevelNumberText.gameObject.SetActive(state != EarPuzzleLevelState.Completed);
        }
    }
    /// <summary>
    /// Read only when IconState is assigned, so changing it alone leaves the shown content
    /// unchanged until IconState is set again.
    /// </summary>
    public bool IsSelected { get; set; }
    public int? LevelNumber
    {
        get { return levelNumber; }
        set
        {
            levelNumber = value;
            // Displays value + 1, so level 0 shows "1"; a null value concatenates to an empty
            // text.
            LevelNumberText.text = "" + ((value.HasValue ? value.Value + 1 : new int?()));
        }
    }

    public void OnClick()
    {
        // Clicks on the selected icon, or on one without a number or a callback, do nothing.
        if (buttonCallback != null && levelNumber.HasValue && !IsSelected)
        {
            buttonCallback(levelNumber.Value);
        }
    }
}
