/*
 * Fills the scale with one colored label for each level from 0 to MaxLevel. It also offers static
 * helpers for the level color bands and for deciding whether a min-max range filters anything.
 */
using UnityEngine;
using UnityEngine.UI;
using Zenject;

[ExecuteInEditMode]
public class LevelRange : MonoBehaviour
{
	public Text LevelPrefab;

	public const int MaxLevel = 15;
	private const int YellowThreshold = 6;
	private const int RedThreshold = 11;

	void Awake() {
		// The component also runs in edit mode, so labels are created only when the child count is
		// not MaxLevel + 2, which is 17. The loop adds 16 labels, for levels 0 to 15.
		if (transform.childCount != MaxLevel + 2) {
			for (int i = 0; i <= MaxLevel; i++)
			{
				var levelText = this.InstantiateAndPrepare(LevelPrefab);
                levelText.text = i.ToString();
				levelText.color = GetLevelColor(i);
				levelText.gameObject.SetActive(true);
			}
		}
	}

	/// <summary>
	/// Levels 0-5 are green, 6-10 are orange, and 11 and above are red.
	/// </summary>
	public static Color32 GetLevelColor(int level) {
		if (level < YellowThreshold) {
			return Colors.Green;
		} else if (level < RedThreshold) {
			return Colors.Orange;
		} else {
			return Colors.Red;
		}
	}

	public static bool IsFilterEnabled(int minLevel, int maxLevel) {
		if (minLevel > maxLevel) {
			Debug.LogError ("MinLevel " + minLevel + " bigger than MaxLevel " + maxLevel);
			return false;
		} else {
			// A range counts as a filter only when it is narrower than the full 0-15. For example,
			// 0-15 returns false and 2-15 returns true.
			return minLevel > 0 || maxLevel < MaxLevel;
		}
	}
}
