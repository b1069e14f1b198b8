using UnityEngine;
using System;

// This Script belongs to the Prefab and needs to stay on the Prefab.
// It controls the Background colors in the Editor as well as on Runtime.
// The background should only be updated via the controllers.
//
// This Script can be used to get these backgrounds when needed too.
// When changing the Backgrounds in the Game, simply change the current Texture
// variable. The Material will then automatically adapt.
[ExecuteInEditMode]
public class BackgroundManager : SingletonBehaviour<BackgroundManager> 
{
	//Should never change
	private static readonly Color NoiseColor 		= new Color32(255, 255, 255, 40);
	/// <summary>
	/// Color32 channels are divided by 255 when converted, so alpha 35 becomes about 0.14 and 85
	/// becomes about 0.33.
	/// </summary>
	private static readonly Color GreenImageColor 	= new Color32(85, 255, 255, 35);
	private static readonly Color GreenNoiseColor 	= new Color32(0, 0, 0, 80);

	//Paths to load the Texture and Materials
	private const string DefaultBackgroundPath   	= "BackgroundGeneric";
	/// <summary>
	/// Resources paths, relative to a Resources folder and without a file extension. Resources.Load
	/// returns null if nothing is found.
	/// </summary>
	private const string GuitarBackgroundPath     	= "BackgroundGuitar";
	private const string PianoBackgroundPath      	= "BackgroundPiano";
	private const string UkuleleBackgroundPath      = "BackgroundUkulele";
	private const string BassBackgroundPath       	= "BackgroundBass";
	private const string VoiceBackgroundPath 	  	= "BackgroundVoice";
	private const string NoiseBackgroundPath 	  	= "BackgroundNoise";
	private const string BlackMaterialPath 			= "BlackInstrumentBackground";
	private const string GreenMaterialPath 			= "GreenInstrumentBackground";

	//Backgrounds for the Noise and Materials
	private static Texture2D noiseBackground;
	private static Material blackBackground;
	private static Material greenBackground;

	//Internal Backing field
	private static Texture2D currentBackground;

	//Action to listen for Background changes
	public static event Action CurrentBackgroundChanged;

	//Black or Green background to be used in the UI.
	//Does not change when UI color changes
	//Should not be changed outside this script.
	public static Material BlackBackground
	{
		get
		{
			// Loaded on first use. A destroyed Unity object compares equal to null, so it would be
			// loaded again.
			if(blackBackground == null)
				blackBackground = LoadMaterial(false);

			return blackBackground;
		}
	}
	public static Material GreenBackground
	{
		get
		{
			if(greenBackground == null)
				greenBackground = LoadMaterial(true);

			return greenBackground;
		}
	}

	//The current Background to be used in the UI.
	//Changes when UI color changes and loads based 
	//on the current instrument
	//Should not be changed outside this script.
	public static Texture2D CurrentBackground
	{
		get
		{
			// A read before Awake loads the texture here without updating materials or raising
			// CurrentBackgroundChanged.
			if(currentBackground == null)
				currentBackground = LoadInstrumentBackground(ProfileManager.CurrentInstrument);

			return currentBackground;
		}
		set
		{
			// Unity object comparison. Setting the same texture skips the material update and the
			// event.
			if(currentBackground != value)
			{
				currentBackground = value;

				// Materials update before the event fires, so listeners see the new state.
				UpdateMaterials();

				if(CurrentBackgroundChanged != null)
					CurrentBackgroundChanged();
			}
		}
	}

	void Awake()
	{
		RegisterSingleton();

		//Load Textures and Materials.
		noiseBackground = Resources.Load<Texture2D>(NoiseBackgroundPath);

		ProfileManager.InstrumentSwitched += ProfileManager_InstrumentSwitched;

		// Applies the current instrument at once instead of waiting for the first switch.
		ProfileManager_InstrumentSwitched();
	}

	void OnDestroy()
	{
		UnregisterSingleton();

		// The event is static, so without this a destroyed instance would stay subscribed.
		ProfileManager.InstrumentSwitched -= ProfileManager_InstrumentSwitched;
	}

    public void ProfileManager_InstrumentSwitched()
	{
		//Load and apply the correct Background based on instrument.
		CurrentBackground = LoadInstrumentBackground(ProfileManager.CurrentInstrument);
	}

	public static Texture2D LoadInstrumentBackground(Instrument currentInstrument)
	{
		//Load the correct background based on current instrument
		string path = GetCurrentBackgroundPath (currentInstrument);
		
		return Resources.Load<Texture2D> (path);
	}

	private static string GetCurrentBackgroundPath(Instrument currentInstrument)
	{
		switch(currentInstrument)
		{
		// Any instrument not listed below falls back to the generic background.
		default: 
			return DefaultBackgroundPath;
		case Instrument.Guitar:
			return GuitarBackgroundPath;
		case Instrument.Piano:
			return PianoBackgroundPath;
		case Instrument.Ukulele:
			return UkuleleBackgroundPath;
		case Instrument.Bass:
			return BassBackgroundPath;
		case Instrument.Voice:
			return VoiceBackgroundPath;
		}
	}

	private static Material LoadMaterial(bool isGreen)
	{
		return Resources.Load<Material>(isGreen ? GreenMaterialPath : BlackMaterialPath);
	}

	private static void UpdateMaterials()
	{
		UpdateMaterial(true);
		UpdateMaterial(false);
	}

	private static void UpdateMaterial(bool isGreen)
	{
		// These getters load the material if it is not loaded yet.
		var mat = (isGreen ? GreenBackground : BlackBackground);

		// Only the noise texture and colors are set. The shader property names must match the
		// materials' shader.
		mat.SetTexture("_NoiseTex", noiseBackground);
		mat.SetColor("_BaseColor", isGreen ? Colors.Green : Colors.Grey1);

		// The cast gives both branches of the conditional the type Color.
		mat.SetColor("_Color", isGreen ? GreenImageColor : (Color)Colors.Grey4);
		mat.SetColor("_NoiseColor", isGreen ? GreenNoiseColor : NoiseColor);
	}
}
