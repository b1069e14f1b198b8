using UnityEngine;

/// <summary>
/// Lays objects out in a row or grid by hand: each object's local position is the start offset
/// plus its index times the step (e.g. three toggles 100 px apart, starting at -100, sit at -100,
/// 0 and 100).
/// </summary>
public static class LayoutUtils
{
    public static void ArrangeTransformGrid(GameObject[] objects, Vector3 step, Vector3 startOffset)
    {
        for (int i = 0; i < objects.Length; i++)
        {
            objects[i].transform.localPosition = startOffset + step * i;
        }
    }
}
