/*
 * One row of stat boxes: AddBox creates a box under the row and records it, so the grid can later
 * show the first box's left border.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ProfileStatsRow : MonoBehaviour
{
    public HorizontalLayoutGroup LayoutGroup;
    public ProfileStatBox StatBoxPrefab;

    private readonly List<ProfileStatBox> boxes = new List<ProfileStatBox>();
    
    public ProfileStatBox AddBox()
    {
        var box = gameObject.InstantiateAndPrepare(StatBoxPrefab);
        boxes.Add(box);
        return box;
    }

    public void ActivateFirstBoxLeftBorder()
    {
        boxes[0].BorderLeft.SetActive(true);
    }
}
