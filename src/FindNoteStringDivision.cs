/*
 * One labelled division on a find-note string: Initialize sets its label text, and the write-only
 * State property recolors that label from four colors set in the inspector.
 */
using UnityEngine;
using UnityEngine.UI;

public class FindNoteStringDivision : MonoBehaviour
{
    /// <summary>
    /// Invalid is -1 so that Idle starts at 0; the setter treats Invalid and any other unknown
    /// value like Idle.
    /// </summary>
    public enum StringDivisionState
    {
        Invalid = -1,
        Idle,
        Playing,
        SelectedRight,
        SelectedWrong
    }

    public Text NoteName;
    public RectTransform IndicatorPosition;
    public Color IdleColor;
    public Color PlayingColor;
    public Color SelectedWrongColor;
    public Color SelectedRightColor;

    /// <summary>
    /// The state is not stored, only the label color changes, so it cannot be read back.
    /// </summary>
    public StringDivisionState State
    {
        set
        {
            switch (value)
            {
                case StringDivisionState.Idle:
                    NoteName.color = IdleColor;
                    break;

                case StringDivisionState.Playing:
                    NoteName.color = PlayingColor;
                    break;

                case StringDivisionState.SelectedRight:
                    NoteName.color = SelectedRightColor;
                    break;

                case StringDivisionState.SelectedWrong:
                    NoteName.color = SelectedWrongColor;
                    break;

                default:
                    NoteName.color = IdleColor;
                    break;
            }
        }
    }

    public void Initialize(string stringDivisioName)
    {
        NoteName.text = stringDivisioName;
    }
}
