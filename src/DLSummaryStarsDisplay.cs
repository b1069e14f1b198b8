/*
 * Writes the silver and gold star counts as plain integers into two text fields.
 */
using UnityEngine;
using UnityEngine.UI;

public class DLSummaryStarsDisplay : MonoBehaviour
{
	public Text SilverValue;
	public Text GoldValue;

	public void Populate(int silverStars, int goldStars)
	{
		SilverValue.text = silverStars.ToString();
		GoldValue.text = goldStars.ToString();
	}
}
