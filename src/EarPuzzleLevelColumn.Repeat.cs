using UnityEngine;

/// <summary>
/// A Unity serializable data structure that is used in grids inside ear puzzle levels.
/// </summary>
[System.Serializable]
public class EarPuzzleLevelColumn : MonoBehaviour
{
	/// <summary>
	/// The nodes inside the column. These are grids not prefabs.
	/// </summary>
	public GameObject[] Cells;
}
