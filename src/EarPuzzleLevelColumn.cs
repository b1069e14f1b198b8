/*
 * A grid column whose Cells hold one slot object per row, indexed by Y.
 */
using UnityEngine;

[System.Serializable]
public class EarPuzzleLevelColumn : MonoBehaviour
{
    public GameObject[] Cells;
}
