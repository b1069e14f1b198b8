/*
 * Tints the attached UI Image with the score-multiplier color, darkened to 85% and fully opaque.
 * While enabled, it follows the background camera's color-change events; without a camera
 * controller, or in low-quality mode, it sets one color on enable.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(UnityEngine.UI.Image))]
public class GameplayColorListener : MonoBehaviour
{
	private Image BackgroundImage;

	private void Awake()
	{
		BackgroundImage = GetComponent<Image>();
	}

	private void OnEnable()
	{
		if (SingletonBehaviour<MainGameplayController>.Instance.BgCameraController != null && !GraphicsSettingsHelper.IsLowQualityMode())
		{
			SingletonBehaviour<MainGameplayController>.Instance.BgCameraController.MultiplierColorChanger.CurrentColorChanged += UpdateBackgroundImageColor;
			UpdateBackgroundImageColor(SingletonBehaviour<MainGameplayController>.Instance.BgCameraController.MultiplierColorChanger.CurrentColor);
		}
		else
		{
			UpdateBackgroundImageColor(ScoreMultiplierColorChanger.GetCurrentColor());
		}
	}

	private void OnDisable()
	{
		// Instance is null-checked here, so disabling when no controller exists skips the
		// unsubscribe.
		if (SingletonBehaviour<MainGameplayController>.Instance != null && SingletonBehaviour<MainGameplayController>.Instance.BgCameraController != null)
		{
			SingletonBehaviour<MainGameplayController>.Instance.BgCameraController.MultiplierColorChanger.CurrentColorChanged -= UpdateBackgroundImageColor;
		}
	}

	public void UpdateBackgroundImageColor(Color multiplierColor)
	{
		// For example, (1, 0.5, 0) becomes (0.85, 0.425, 0).
		Color color = new Color(multiplierColor.r * 0.85f, multiplierColor.g * 0.85f, multiplierColor.b * 0.85f);
		color.a = 1f;
		BackgroundImage.color = color;
	}
}
