/*
 * Singleton that maps an Instrument value to its assigned sprite. Instruments without a mapping
 * get null.
 */
using UnityEngine;
using DSP;

public class InstrumentIconMap : SingletonBehaviour<InstrumentIconMap>
{
    public Sprite GuitarSprite;
    public Sprite UkuleleSprite;
    public Sprite PianoSprite;
    public Sprite BassSprite;

    void Awake()
    {
        // Registers in Awake and unregisters in OnDestroy, so the instance is available only while
        // the object is alive.
        RegisterSingleton();
    }

    void OnDestroy()
    {
        UnregisterSingleton();
    }

    public Sprite GetIcon(Instrument inst)
    {
        switch (inst)
        {
            case Instrument.Guitar:
                return GuitarSprite;
            case Instrument.Ukulele:
                return UkuleleSprite;
            case Instrument.Piano:
                return PianoSprite;
            case Instrument.Bass:
                return BassSprite;
            default:
                return null;
        }
    }
}
