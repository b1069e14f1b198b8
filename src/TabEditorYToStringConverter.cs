/*
 * Maps vertical positions in the tab editor to string indices, with one string for each
 * open-string note in the score's tuning. The y coordinates of the string lines come from the
 * notation controller, and this class adds spacing rules, string ranges and band checks on top of
 * them.
 */
using MusicScore;
using UnityEngine;
using System.Collections.Generic;

public class TabEditorYToStringConverter
{
    NotationObjectController notationObjectController;
    MusicScoreTab musicScoreData;

    public TabEditorYToStringConverter(MusicScoreTab musicScoreData, NotationObjectController notationObjectController)
    {
        this.musicScoreData = musicScoreData;
        this.notationObjectController = notationObjectController;
    }

    public int StringCount
    {
        // Falls back to 6 strings while no score is set.
        get { return musicScoreData != null ? musicScoreData.Tuning.OpenStringMidiNotes.Length : 6; }
    }

    public void SetMusicScoreData(MusicScoreTab musicScoreData)
    {
        this.musicScoreData = musicScoreData;
    }

    /// <summary>
    /// An index out of range is only logged, and the controller is still asked for it.
    /// </summary>
    public float GetYPositionFromStringIndex(int i)
    {
        if(i < 0 || i > StringCount)
        {
            Debug.LogError("GetYPositionFromStringIndex index out of range: " + i);
        }

        return notationObjectController.GetStringLineLocalPosY(i);
    }

    /// <summary>
    /// A one-string distance is capped at 60. With 4 strings the spacing is 360/4 = 90, which gives
    /// 60, while with 6 strings the spacing is already 60.
    /// </summary>
    public float GetYPosFromStringDist(int stringDist)
    {
        if (stringDist == 1)
        {
            return Mathf.Min(stringDist * GetStringWidthUnits(), 60);
        }
        return stringDist * GetStringWidthUnits();
    }

    /// <summary>
    /// Divides 360 units evenly by the string count. Unlike StringCount, this needs a score to be
    /// set.
    /// </summary>
    public float GetStringWidthUnits()
    {
        return (360.0f / musicScoreData.Tuning.OpenStringMidiNotes.Length);
    }

    /// <summary>
    /// Returns every index between the strings closest to the two endpoints, ends included and in
    /// ascending order whichever endpoint is lower. For example, nearest strings 4 and 1 give 1, 2,
    /// 3, 4.
    /// </summary>
    public List<int> GetStringsIntersectedByLine(Vector2 p1, Vector2 p2)
    {
        List<int> stringsIntersected = new List<int>();

        Vector3 v1 = new Vector3(p1.x, p1.y);
        Vector3 v2 = new Vector3(p2.x, p2.y);

        int i1 = notationObjectController.GetClosestStringIndex(v1);
        int i2 = notationObjectController.GetClosestStringIndex(v2);

        if (i1 <= i2)
        {
            for (int i = i1; i <= i2; i++)
            {
                stringsIntersected.Add(i);
            }
        }
        else
        {
            for (int i = i2; i <= i1; i++)
            {
                stringsIntersected.Add(i);
            }
        }

        return stringsIntersected;
    }

    /// <summary>
    /// True when the point lies more than 270 units from y 0 in either direction.
    /// </summary>
    public bool IsBendHangingOffRight(Vector2 p1)
    {
        return Mathf.Abs(p1.y) - 270 > 0;
    }

    /// <summary>
    /// The band runs from half a spacing above string 0's line to half a spacing below the last
    /// string's line. With 6 strings that margin is 30.
    /// </summary>
    public bool IsTabNoteOnSignificantlyDifferentNotationLine(RectTransform t)
    {
        float yPos = t.anchoredPosition.y;
        return yPos > notationObjectController.GetStringLineAnchoredPosY(0) + GetStringWidthUnits() / 2f ||
                yPos < notationObjectController.GetStringLineAnchoredPosY(StringCount - 1) - GetStringWidthUnits() / 2f;
    }
}
