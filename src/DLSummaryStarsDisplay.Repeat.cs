/*
 * Writes the silver and gold star counts as plain integer text.
 */
using UnityEngine;
using UnityEngine.UI;

public class DLSummaryStarsDisplay : MonoBehaviour
{
    public Text SilverValue;
    public Text GoldValue;

    public void Populate(int silverValue, int goldValue)
    {
        SilverValue.text = silverValue.ToString();
        GoldValue.text = goldValue.ToString();
    }
}
