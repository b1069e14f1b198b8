using System.Collections.Generic;
using MusicScore;
using UnityEngine;
using Zenject;

public class StringLayout
{
    private MusicScoreTab tab;
    private NotationObjectController notationObjectController;

    public StringLayout(MusicScoreTab tab, NotationObjectController notationObjectController)
    {
        this.tab = tab;
        this.notationObjectController = notationObjectController;
    }

    /// <summary>
    /// Counts the tuning's open-string notes, so a four-string tuning gives 4; with no tab it falls
    /// back to 6.
    /// </summary>
    public int StringCount
    {
        get { return tab != null ? tab.Tuning.OpenStringMidiNotes.Length : 6; }
    }

    public void SetTab(MusicScoreTab tab) =>
        this.tab = tab;

    public float GetYPositionFromStringIndex(int stringIndex)
    {
        // An out-of-range index is only logged, and the controller is still asked for that index.
        if (stringIndex < 0 || stringIndex >= StringCount)
            Debug.LogError("GetYPositionFromStringIndex index out of range: " + stringIndex);
        return notationObjectController.GetStringLineLocalPosY(stringIndex);
    }

    public float GetHeightForStrings(int count)
    {
        // A single string is capped at 60: four strings give a gap of 90, so one string returns
        // 60, while six strings give 60 either way.
        if (count == 1)
        {
            return Mathf.Min(count * GetLineGap(), 60f);
        }
        else
        {
            return count * GetLineGap();
        }
    }

    // line gap - distance between two consecutive lines
    public float GetLineGap()
    {
        // The string area is a fixed 360 units split evenly, so six strings give a gap of 60.
        float totalHeight = 360f;
        return totalHeight / tab.Tuning.OpenStringMidiNotes.Length;
    }

    // touched strings - returns list of string indexes between the two positions
    public List<int> GetTouchedStrings(Vector2 startPosition, Vector2 endPosition)
    {
        List<int> stringIndexes = new List<int>();
        Vector3 start = new Vector3(startPosition.x, startPosition.y);
        Vector3 end = new Vector3(endPosition.x, endPosition.y);
        int startIndex = notationObjectController.GetClosestStringIndex(start);
        int endIndex = notationObjectController.GetClosestStringIndex(end);
        // The result is always inclusive and ascending, whatever the drag direction: nearest
        // strings 4 then 1 give [1, 2, 3, 4].
        if (startIndex <= endIndex)
        {
            for (int index = startIndex; index <= endIndex; index++)
            {
                stringIndexes.Add(index);
            }
        }
        else
        {
            for (int index = endIndex; index <= startIndex; index++)
            {
                stringIndexes.Add(index);
            }
        }

        return stringIndexes;
    }

    // false / true, true if outside the tab window, false if inside
    public bool IsOutsideVertically(RectTransform rectTransform)
    {
        float positionY = rectTransform.anchoredPosition.y;

        // String 0's line is treated as the top and the last string's line as the bottom, with
        // half a gap of slack beyond each: with a gap of 60, a position 30 above string 0 still
        // counts as inside.
        return positionY > notationObjectController.GetStringLineAnchoredPosY(0) + GetLineGap() / 2f ||
               positionY < notationObjectController.GetStringLineAnchoredPosY(StringCount - 1) - GetLineGap() / 2f;
    }
}
