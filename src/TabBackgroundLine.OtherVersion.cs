/*
 * Abstract base for tab background lines, holding tick onset and duration, a measure line color
 * and the owning measure set by InjectDependencies.
 */
using UnityEngine;

public abstract class TabBackgroundLine : MonoBehaviour
{
    public Color NormalMeasureLineColor;

    private MusicScore.TabMeasure parentTabMeasureBackingField;

    public int OnsetTick { get; set; }

    public int DurationTicks { get; set; }

    public void InjectDependencies(MusicScore.TabMeasure tabMeasure)
    {
        parentTabMeasureBackingField = tabMeasure;
    }

    public MusicScore.TabMeasure ParentTabMeasure
    {
        get { return parentTabMeasureBackingField; }
    }
}
