/*
 * Registered singleton that returns the sprite for guitar, ukulele, piano or bass.
 */
using UnityEngine;

public class InstrumentIconMap : SingletonBehaviour<InstrumentIconMap>
{
	public Sprite GuitarSprite;
	public Sprite UkuleleSprite;
	public Sprite PianoSprite;
	public Sprite BassSprite;


	void Awake()
	{
		RegisterSingleton();
	}

	void OnDestroy()
	{
		UnregisterSingleton();
	}

	public Sprite GetIcon(Instrument instrument)
	{
		switch (instrument)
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
				// Voice and any other value return null.
				return null;
		}
	}
}
