/*
 * Marks the user's master level on the level scale by anchoring this transform horizontally, and
 * can set a level slider to a range around that level.
 */
using UnityEngine;

public class UserLevelDisplay : MonoBehaviour
{
    public MinMaxSlider LevelSlider;
    
    private void Awake()
    {
        var masterLevel = (int)SingletonBehaviour<ProfileManager>.Instance.Current.MasterLevel;

        this.Initialize(masterLevel);
    }

    public void Initialize(int masterLevel)
    {
        var rectTransform = transform as RectTransform;

        // Level 6 of 15 anchors the marker at 0.4 of the width.
        var normalizedMasterLevel = masterLevel/(float)LevelRange.MaxLevel;
        rectTransform.anchorMin = new Vector2(normalizedMasterLevel, rectTransform.anchorMin.y);
        rectTransform.anchorMax = new Vector2(normalizedMasterLevel, rectTransform.anchorMax.y);
    }

    public void SetRecommendedLevels()
    {
        var masterLevel = (int)SingletonBehaviour<ProfileManager>.Instance.Current.MasterLevel;
        // A master level of 6 sets the slider to 5 through 7.
        this.LevelSlider.UpdateValues(masterLevel - 1, masterLevel + 1);
    }
}
