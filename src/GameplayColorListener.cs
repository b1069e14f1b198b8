/*
 * Tints the attached Image with a darker version of the gameplay score-multiplier colour. While
 * enabled, it follows colour changes from the background camera's colour changer. When there is no
 * background camera controller, it reads the static current colour once and does not listen for
 * changes.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class GameplayColorListener : MonoBehaviour
{
    private Image BackgroundImage;
    private void Awake()
    {
        BackgroundImage = this.GetComponent<Image>();
    }

    private void OnEnable()
    {
        if(SingletonBehaviour<MainGameplayController>.Instance.BgCameraController != null)
        { 
            SingletonBehaviour<MainGameplayController>.Instance.BgCameraController.multiplierColorChanger.CurrentColorChanged += UpdateBackgroundImageColor;
            UpdateBackgroundImageColor(SingletonBehaviour<MainGameplayController>.Instance.BgCameraController.multiplierColorChanger.CurrentColor);
        }
        else
        {
            UpdateBackgroundImageColor(ScoreMultiplierColorChanger.GetCurrentColor());
        }
    }

    private void OnDisable()
    {
        if(SingletonBehaviour<MainGameplayController>.Instance.BgCameraController != null)
        { 
            // Unsubscribes under the same check as OnEnable, so the handler is not left attached.
            SingletonBehaviour<MainGameplayController>.Instance.BgCameraController.multiplierColorChanger.CurrentColorChanged -= UpdateBackgroundImageColor;
        }
    }
    public void UpdateBackgroundImageColor(Color color)
    {
        // Example: (1, 0.5, 0) becomes (0.85, 0.425, 0), and alpha is always forced to 1.
        var dimmedColor = new Color(color.r * 0.85f, color.g * 0.85f, color.b * 0.85f, 1f);
        BackgroundImage.color = dimmedColor;
    }
}
