/*
 * Sets the lesson image to the current instrument's icon when Zenject injects an
 * InstrumentIconMap.
 */
using UnityEngine;
using UnityEngine.UI;
using Zenject;

#pragma warning disable 0649
public class HomeDailyLessonItem : MonoBehaviour
{
    [SerializeField] private Image instrumentImage;

    [Inject]
    private void InjectDependencies(InstrumentIconMap iconMap)
    {
        instrumentImage.sprite = iconMap.GetIcon(ProfileManager.CurrentInstrument);
    }
}
