/*
 * Picks a background texture for the profile's current instrument from Resources and keeps two
 * shared materials, black and green, set with a noise texture and fixed colors. Awake loads the
 * noise texture, subscribes to ProfileManager.InstrumentSwitched and calls the handler once, so
 * the background matches the instrument from the start. Each new texture assigned to
 * CurrentBackground re-applies the noise texture and colors to both materials, loading them on
 * first use, and then raises CurrentBackgroundChanged. All state is static, so every instance and
 * caller share the same textures and materials.
 */
using System;
using UnityEngine;

[ExecuteInEditMode]
public class BackgroundManager : SingletonBehaviour<BackgroundManager>
{
    const string DefaultBackgroundPath = "BackgroundGeneric";
    const string GuitarBackgroundPath = "BackgroundGuitar";
    const string PianoBackgroundPath = "BackgroundPiano";
    const string UkuleleBackgroundPath = "BackgroundUkulele";
    const string BassBackgroundPath = "BackgroundBass";
    const string NoiseBackgroundPath = "BackgroundNoise";

    const string BlackMaterialPath = "BlackInstrumentBackground";
    const string GreenMaterialPath = "GreenInstrumentBackground";

    /// <summary>
    /// Black-material colors, written to the _BaseColor, _Color and _NoiseColor shader properties
    /// in UpdateMaterial.
    /// </summary>
    static readonly Color BackgroundColor = new Color32(8, 9, 10, 255);
    static readonly Color ImageColor = new Color32(33, 35, 38, 255);
    static readonly Color NoiseColor = new Color32(255, 255, 255, 40);

    /// <summary>
    /// Green-material counterparts, written to the same three shader properties.
    /// </summary>
    static readonly Color GreenBackgroundColor = new Color32(128, 201, 0, 255);
    static readonly Color GreenImageColor = new Color32(85, 255, 255, 35);
    static readonly Color GreenNoiseColor = new Color32(0, 0, 0, 80);

    /// <summary>
    /// Loaded once in Awake and shared by both materials.
    /// </summary>
    static Texture2D noiseBackground;
    static Material blackBackground;
    static Material greenBackground;
    static Texture2D currentBackground;

    public static event Action CurrentBackgroundChanged;

    public static Material BlackBackground 
    { 
        get 
        { 
            if (blackBackground == null)
            {
                blackBackground = LoadMaterial(false);
            }
            return blackBackground; 
        } 
    }

    public static Material GreenBackground 
    { 
        get 
        { 
            if (greenBackground == null)
            {
                greenBackground = LoadMaterial(true);
            }
            return greenBackground; 
        } 
    }

    /// <summary>
    /// The getter's lazy load stores the texture directly, so it neither updates the materials nor
    /// raises CurrentBackgroundChanged; only the setter does.
    /// </summary>
    public static Texture2D CurrentBackground 
    { 
        get 
        {
            if (currentBackground == null) 
            {
                currentBackground = LoadInstrumentBackground(ProfileManager.CurrentInstrument);
            }
            return currentBackground; 
        }
        set 
        { 
            // Assigning the same texture again does nothing, so listeners fire only on an actual
            // change.
            if (currentBackground != value) 
            {
                currentBackground = value;
                UpdateMaterials();
                if (CurrentBackgroundChanged != null)
                {
                    CurrentBackgroundChanged();
                }
            }
        } 
    }

    void Awake()
    {
        RegisterSingleton();

        noiseBackground = Resources.Load<Texture2D>(NoiseBackgroundPath);

        // Subscribing before the direct call means later switches are caught too; the direct call
        // sets the background for the instrument already selected.
        ProfileManager.InstrumentSwitched += ProfileManager_InstrumentSwitched;
        ProfileManager_InstrumentSwitched();
    }

	void OnDestroy()
    {
        UnregisterSingleton();

        // The event is static and would otherwise keep calling this destroyed instance's handler.
        ProfileManager.InstrumentSwitched -= ProfileManager_InstrumentSwitched;
    }

    public void ProfileManager_InstrumentSwitched()
    {
        CurrentBackground = LoadInstrumentBackground(ProfileManager.CurrentInstrument);
    }

    public static Texture2D LoadInstrumentBackground(Instrument inst)
    {
        string currentBackgroundPath = GetCurrentBackgroundPath(inst);
        return Resources.Load<Texture2D>(currentBackgroundPath);
    }

    /// <summary>
    /// Any instrument value not listed here falls back to the generic background.
    /// </summary>
    static string GetCurrentBackgroundPath(Instrument inst)
    {
        switch (inst)
        {
            case Instrument.Guitar:
                return GuitarBackgroundPath;
                
            case Instrument.Piano:
                return PianoBackgroundPath;

            case Instrument.Ukulele:
                return UkuleleBackgroundPath;

            case Instrument.Bass:
                return BassBackgroundPath;

            default:
                return DefaultBackgroundPath;
        }
    }
    
    static Material LoadMaterial(bool green)
    {
        return Resources.Load<Material>(green ? GreenMaterialPath : BlackMaterialPath);
    }

    static void UpdateMaterials()
    {
        UpdateMaterial(true);
        UpdateMaterial(false);
    }

    static void UpdateMaterial(bool green)
    {
        // Reading through the properties loads each material on first use.
        Material mat = (green ? GreenBackground : BlackBackground);
        mat.SetTexture("_NoiseTex", noiseBackground);
        mat.SetColor("_BaseColor", green ? GreenBackgroundColor : BackgroundColor);
        mat.SetColor("_Color", green ? GreenImageColor : ImageColor);
        mat.SetColor("_NoiseColor", green ? GreenNoiseColor : NoiseColor);
    }
}
