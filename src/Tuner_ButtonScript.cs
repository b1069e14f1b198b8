/*
 * Button component for the tuner. Pressed raises the static event chosen by buttonType: the auto
 * button or the tuning name. For any other type, such as None, it only logs a warning.
 */
using UnityEngine;

public class Tuner_ButtonScript : MonoBehaviour
{
	public delegate void OnPressed();
	public static event OnPressed OnPressed_AutoButton;
	public static event OnPressed OnPressed_Tuningname;

	public enum ButtonType
	{
		None,
		AutoButton = 3,
		TuningName = 4,
	}
	public ButtonType buttonType;





	public void Pressed()
	{
		switch (buttonType)
		{
			case ButtonType.AutoButton:
				if (OnPressed_AutoButton != null)
					OnPressed_AutoButton();
				break;

			case ButtonType.TuningName:
				if (OnPressed_Tuningname != null)
					OnPressed_Tuningname();
				break;

			default:
				Debug.LogWarning("Missing implementation: " + buttonType);
				break;
		}
	
	}
}
