/*
 * Builds numbered labels for levels 0 to MaxLevel and holds the shared level colour scale and the
 * check for whether a level range narrows the list.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class LevelRange : MonoBehaviour
{
    public const int MaxLevel = 15;
    private const int YellowThreshold = 6;
    private const int RedThreshold = 11;
    public Text LevelPrefab;

    private void Awake()
    {
        if (transform.childCount != 17)
        {
            // Creates MaxLevel + 1 labels, one for each level from 0 to 15, each coloured by
            // GetLevelColor.
            for (var i = 0; i <= MaxLevel; i++)
            {
                var level = InstantiateExtensions.InstantiateAndPrepare(this, LevelPrefab);
                level.text = i.ToString();
                level.color = GetLevelColor(i);
                level.gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Levels 0 to 5 are green, 6 to 10 orange, and 11 and up red; level 7, for example, is orange.
    /// </summary>
    public static Color32 GetLevelColor(int value)
    {
        var color = Colors.Green;

        if (value < YellowThreshold)
        {
            color = Colors.Green;
        }
        else if (value < RedThreshold)
        {
            color = Colors.Orange;
        }
        else
        {
            color = Colors.Red;
        }
        return (Color32)color;
    }

    /// <summary>
    /// The filter is enabled only when it excludes part of the 0 to 15 scale: (0, 15) gives false
    /// and (2, 15) gives true. An inverted range logs an error and returns false.
    /// </summary>
    public static bool IsFilterEnabled(int minLevel, int maxLevel)
    {
        if (minLevel > maxLevel)
        {
            Debug.LogError("MinLevel " + minLevel + " bigger than MaxLevel " + maxLevel);
            return false;
        }

        return minLevel > 0 || maxLevel < MaxLevel;
    }
}
