using UnityEngine;

/// <summary>
/// One reusable row (or column) of a FrugalScrollRect (e.g. a bar of a scrollable bar graph): the
/// component on the unit prefab that the scroll rect places by index, shows, hides and hands to its
/// populator to fill.
/// </summary>
public interface IFrugalScrollUnit
{
    RectTransform RectTransform { get; }
}
