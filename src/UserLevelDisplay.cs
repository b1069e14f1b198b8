/*
 * Places a marker along the level axis at the user's master level and can set a level slider to
 * the range around it.
 */
using UnityEngine;

public class UserLevelDisplay : MonoBehaviour
{
	public MinMaxSlider LevelSlider;

	private void Awake()
	{
		int initializeLevel = (int)ProfileManager.Instance.Current.MasterLevel;
		Initialize(initializeLevel);
	}

	public void Initialize(int level)
	{
		RectTransform rectTransform = base.transform as RectTransform;
		// Levels map onto 0..1 by dividing by 15, so level 6 gives 0.4 and level 15 the right end;
		// both anchors share this x, so the marker sits at one point.
		float anchorX = (float)level / 15f;
		rectTransform.anchorMin = new Vector2(anchorX, rectTransform.anchorMin.y);
		rectTransform.anchorMax = new Vector2(anchorX, rectTransform.anchorMax.y);
	}

	public void SetRecommendedLevels()
	{
		int masterLevel = (int)ProfileManager.Instance.Current.MasterLevel;
		// A master level of 5 gives 4 to 6; no clamping happens here.
		LevelSlider.UpdateValues(masterLevel - 1, masterLevel + 1);
	}
}
