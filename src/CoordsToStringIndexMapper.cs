using System.Collections.Generic;
using MusicScore;
using UnityEngine;

/// <summary>
/// Maps vertical positions in the tab editor to string indexes. The strings share 360 units of
/// height, so six strings lie 60 apart; the string lines themselves are placed by the notation
/// controller, which answers which line is closest to a position.
/// </summary>
public class CoordsToStringIndexMapper
{
    private const float TotalStringsHeight = 360f;

    private MusicScoreTab musicScoreTab;
    private readonly NotationObjectController notationObjectController;

    public CoordsToStringIndexMapper(MusicScoreTab musicScoreTab, NotationObjectController notationObjectController)
    {
        this.musicScoreTab = musicScoreTab;
        this.notationObjectController = notationObjectController;
    }

    /// <summary>Six strings until a tab is set.</summary>
    private int StringCount
    {
        get { return musicScoreTab != null ? musicScoreTab.Tuning.OpenStringMidiNotes.Length : 6; }
    }

    public void SetMusicScoreTab(MusicScoreTab musicScoreTab)
    {
        this.musicScoreTab = musicScoreTab;
    }

    public float GetWidthOfOneString()
    {
        return TotalStringsHeight / StringCount;
    }

    /// <summary>Distance between two neighbouring string lines.</summary>
    public float GetStringSpacing()
    {
        return GetWidthOfOneString();
    }

    /// <summary>Height of a block covering the given number of strings.</summary>
    public float GetTotalHeight(int stringCount)
    {
        return stringCount * GetWidthOfOneString();
    }

    /// <summary>
    /// The strings a line from one point to the other crosses, in ascending order and both ends
    /// included; both points on one string give that string alone.
    /// </summary>
    public List<int> GetStringIndexes(Vector2 from, Vector2 to)
    {
        int first = notationObjectController.GetClosestStringIndex(from);
        int last = notationObjectController.GetClosestStringIndex(to);
        if (first > last)
        {
            var swap = first;
            first = last;
            last = swap;
        }

        var indexes = new List<int>();
        for (int i = first; i <= last; i++)
            indexes.Add(i);
        return indexes;
    }
}
