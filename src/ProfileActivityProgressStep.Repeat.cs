using UnityEngine;
using UnityEngine.UI;

public class ProfileActivityProgressStep : GenericDigitalProgressBarStep
{
    [SerializeField] private Image dotImage = null;

    protected override void OnToggled(bool isOn, bool animated)
    {
        // Dot is green when on and grey when off, with no animation either way.
        dotImage.color = isOn ? Colors.Green : Colors.Grey6;
    }
}
