/*
 * Sets the attached Image's sprite once, at injection, to the guitar, ukulele or bass sprite
 * matching the loaded song's current instrument; it is not updated if the instrument changes
 * later.
 */
using Zenject;
using UnityEngine;
using UnityEngine.UI;
using System;

[RequireComponent(typeof(Image))]
public class StringInstrumentImage : MonoBehaviour
{
    public Sprite GuitarSprite;
    public Sprite UkuleleSprite;
    public Sprite BassSprite;

    [Inject]
    void InjectDependencies(LoadedSongManager loadedSongManager)
    {
        GetComponent<Image>().sprite = GetInstrumentSprite(loadedSongManager.CurrentInstrument);
    }

    protected virtual Sprite GetInstrumentSprite(Instrument instrument)
    {
        switch (instrument)
        {
            case Instrument.Guitar:
                return GuitarSprite;
            case Instrument.Ukulele:
                return UkuleleSprite;
            case Instrument.Bass:
                return BassSprite;
            default:
                // Any other instrument throws, naming the concrete component type.
                throw new NotSupportedException(GetType() + " does not support " + instrument);
        }
    }
}
