/*
 * Keeps this object's Image sprite matching the profile's current instrument. The sprite is set
 * once in Awake and again after every profile update, from four assigned sprites; any other
 * instrument gets a null sprite.
 */
using UnityEngine;
using UnityEngine.UI;
using DSP;

[RequireComponent(typeof(Image))]
public class InstrumentImage : MonoBehaviour
{
    public Sprite GuitarSprite;
    public Sprite PianoSprite;
    public Sprite UkuleleSprite;
    public Sprite BassSprite;

    private Image image;

    void Awake()
    {
        image = GetComponent<Image>();

        UpdateImage();

        // The handler is subscribed in Awake and removed in OnDestroy, so a destroyed image is not
        // updated by later profile changes.
        ProfileManager.OnProfileUpdated += HandleOnProfileUpdated;
    }

    void OnDestroy()
    {
        ProfileManager.OnProfileUpdated -= HandleOnProfileUpdated;
    }

    /// <summary>
    /// The profile passed in is ignored; the current instrument is read from ProfileManager
    /// instead.
    /// </summary>
    private void HandleOnProfileUpdated(Profile _)
    {
        UpdateImage();
    }

    void UpdateImage()
    {
        image.sprite = GetInstrumentSprite(ProfileManager.CurrentInstrument);
    }

    Sprite GetInstrumentSprite(Instrument instrument)
    {
        switch(instrument)
        {
            case Instrument.Guitar:
                return GuitarSprite;
            case Instrument.Piano:
                return PianoSprite;
            case Instrument.Ukulele:
                return UkuleleSprite;
            case Instrument.Bass:
                return BassSprite;
            default:
                return null;
        }
    }
}
