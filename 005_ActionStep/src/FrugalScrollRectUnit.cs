using UnityEngine;

/// <summary>
/// One reusable row (or column) of a FrugalScrollRect: the component on the unit prefab that the
/// scroll rect places by index, shows, hides and hands to its source to fill.
/// </summary>
public class FrugalScrollRectUnit : MonoBehaviour
{
    public RectTransform RectTransform
    {
        get { return transform as RectTransform; }
    }
}
