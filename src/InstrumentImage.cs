/*
 * Keeps the attached Image showing the current profile's instrument. It sets the sprite in Awake
 * and again on every profile update, and unsubscribes on destroy. Unlike InstrumentIconMap it
 * covers Voice; any unmapped instrument sets the sprite to null.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class InstrumentImage : MonoBehaviour
{
    public Sprite GuitarSprite;
    public Sprite PianoSprite;
    public Sprite UkuleleSprite;
    public Sprite BassSprite;
    public Sprite VoiceSprite;

    Image image;

    void Awake()
    {
        image = GetComponent<Image>();
        UpdateImage();

        // A static event, so the matching unsubscribe in OnDestroy is what stops callbacks to a
        // destroyed object.
        ProfileManager.OnProfileUpdated += HandleOnProfileUpdated;
    }

    void OnDestroy()
    {
        ProfileManager.OnProfileUpdated -= HandleOnProfileUpdated;
    }

	void HandleOnProfileUpdated(Profile profile)
    {
        UpdateImage();
    }

    void UpdateImage()
    {
        image.sprite = GetInstrumentSprite(ProfileManager.CurrentInstrument);
    }

    Sprite GetInstrumentSprite(Instrument instrument)
    {
        switch (instrument)
        {
            case Instrument.Guitar:
                return GuitarSprite;
            case Instrument.Piano:
                return PianoSprite;
            case Instrument.Ukulele:
                return UkuleleSprite;
            case Instrument.Bass:
                return BassSprite;
            case Instrument.Voice:
                return VoiceSprite;
            default:
                return null;
        }
    }
}
