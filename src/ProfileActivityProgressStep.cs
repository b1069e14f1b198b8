#region Using Directives

using UnityEngine;
using UnityEngine.UI;

#endregion

public class ProfileActivityProgressStep : GenericDigitalProgressBarStep
{
#region Private Variables

	[SerializeField] private Image dotImage;

#endregion


#region GenericDigitalProgressBarStep implementation

	/// <summary>
	/// The dot colour follows isOn only: green when on, grey when off.
	/// </summary>
	protected override void OnToggled(bool isOn, bool isComplete)
	{
		dotImage.color = isOn ? Colors.Green : Colors.Grey6;
	}

#endregion
}
