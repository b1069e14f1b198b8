/*
 * Public hook that shows the FingerColorsPopup menu page.
 */
using UnityEngine;

public class MiniGameShowFingerTutorial : MonoBehaviour
{
    public void ShowFingerColorsPopupPage()
    {
        SimpleMenuPage<FingerColorsPopup>.Show();
    }
}
