/*
 * Holds one horizontal row of stat boxes, instantiating each under itself and keeping them in
 * order. ActivateFirstBoxLeftBorder needs at least one box added first.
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
        var box =  gameObject.InstantiateAndPrepare<ProfileStatBox>(StatBoxPrefab, false);
        boxes.Add(box);
        return box;
    }

    public void ActivateFirstBoxLeftBorder()
    {
        boxes[0].BorderLeft.SetActive(true);
    }
}
