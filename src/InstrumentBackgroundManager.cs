/*
 * Keeps the background texture for the current instrument and writes it, with a shared noise
 * texture and fixed colors, into a black and a green background material loaded from Resources.
 * The constructor subscribes to the static ProfileManager.InstrumentSwitched and applies the
 * current instrument at once. Each switch loads the matching texture, and a changed texture
 * rewrites both materials and raises CurrentBackgroundChanged. Dispose must be called to drop the
 * static subscription.
 */
using System.Diagnostics;
using UnityEngine;
using Zenject;

public class InstrumentBackgroundManager: System.IDisposable
{
    private const string GenericBackgroundName = "BackgroundGeneric";
    private const string GuitarBackgroundName = "BackgroundGuitar";
    private const string PianoBackgroundName = "BackgroundPiano";
    private const string UkuleleBackgroundName = "BackgroundUkulele";
    private const string BassBackgroundName = "BackgroundBass";
    private const string VoiceBackgroundName = "BackgroundVoice";
    private const string NoiseTextureName = "BackgroundNoise";

    private const string BlackMaterialName = "BlackInstrumentBackground";
    private const string GreenMaterialName = "GreenInstrumentBackground";

    /// <summary>
    /// Color32 channels are bytes, so alpha 40 becomes about 0.16 once converted to Color.
    /// </summary>
    private static readonly Color BlackNoiseColor = new Color32(255, 255, 255, 40);
    private static readonly Color GreenTintColor = new Color32(85, 255, 255, 35);
    private static readonly Color GreenNoiseColor = new Color32(0, 0, 0, 80);

    public InstrumentBackgroundManager()
    {
        // Loaded before OnInstrumentSwitched runs, because UpdateMaterials writes this texture
        // into both materials.
        noiseTexture = Resources.Load<Texture2D>(NoiseTextureName);
        ProfileManager.InstrumentSwitched += OnInstrumentSwitched;
        // Runs before anything else can subscribe, so the first CurrentBackgroundChanged raised
        // from here reaches no handler.
        OnInstrumentSwitched();
    }

    private readonly Texture2D noiseTexture;
    private Material blackBackground;

    public Material BlackBackground
    {
        get
        {
            // Lazy load; Resources.Load returns null for a missing asset, so the load is tried
            // again on each access until it succeeds.
            if (blackBackground == null)
            {
                blackBackground = LoadBackgroundMaterial(false);
            }

            return blackBackground;
        }
    }

    private Material greenBackground;

    public Material GreenBackground
    {
        get
        {
            if (greenBackground == null)
            {
                greenBackground = LoadBackgroundMaterial(true);
            }

            return greenBackground;
        }
    }

    private Texture2D currentBackground;

    public Texture2D CurrentBackground
    {
        get
        {
            // Fallback for a read before any switch set a texture, or after a load that gave null.
            if (currentBackground == null)
            {
                currentBackground = GetBackgroundForInstrument(ProfileManager.CurrentInstrument);
            }

            return currentBackground;
        }

        set
        {
            // Only a different texture object rewrites the materials and notifies listeners;
            // assigning the current one does nothing.
            if (currentBackground != value)
            {
                currentBackground = value;
                UpdateMaterials();

			currentBackgroundChanged?.Invoke();
            }
        }
    }

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private System.Action currentBackgroundChanged;

	public event System.Action CurrentBackgroundChanged
	{
		add
		{
			System.Action action;
			var previousDelegate = currentBackgroundChanged;
			do
			{
				action = previousDelegate;
				var combinedDelegate = (System.Action)System.Delegate.Combine(action, value);
				previousDelegate = System.Threading.Interlocked.CompareExchange(ref currentBackgroundChanged, combinedDelegate, action);
			} while (previousDelegate != action);
		}
		remove
		{
			System.Action action;
			var previousDelegate = currentBackgroundChanged;
			do
			{
				action = previousDelegate;
				var combinedDelegate = (System.Action)System.Delegate.Remove(action, value);
				previousDelegate = System.Threading.Interlocked.CompareExchange(ref currentBackgroundChanged, combinedDelegate, action);
			} while (previousDelegate != action);
		}
	}

	public void Dispose()
    {
        // Without this, the static event keeps this instance alive and keeps calling it after
        // disposal.
        ProfileManager.InstrumentSwitched -= OnInstrumentSwitched;
    }

    public void OnInstrumentSwitched()
    {
        CurrentBackground = GetBackgroundForInstrument(ProfileManager.CurrentInstrument);
    }

    /// <summary>
    /// Unlike the cached property, this loads from Resources on every call.
    /// </summary>
    public Texture2D GetBackgroundForInstrument(Instrument instrument)
    {
        var resourceName = GetBackgroundResourceName(instrument);

        return Resources.Load<Texture2D>(resourceName);
    }

    private static string GetBackgroundResourceName(Instrument instrument)
    {
        switch (instrument)
        {
            case Instrument.Guitar:
                return GuitarBackgroundName;
            case Instrument.Piano:
                return PianoBackgroundName;
            case Instrument.Ukulele:
                return UkuleleBackgroundName;
            case Instrument.Bass:
                return BassBackgroundName;
            case Instrument.Voice:
                return VoiceBackgroundName;
            // Any Instrument value not listed above, including values added to the enum later,
            // maps to the generic background.
            default:
                return GenericBackgroundName;
        }
    }

    private static Material LoadBackgroundMaterial(bool green)
    {
        return Resources.Load<Material>(green ? GreenMaterialName : BlackMaterialName);
    }

    private void UpdateMaterials()
    {
        // Both materials are rewritten each time; their getters load them on first use.
        UpdateMaterial(true);
        UpdateMaterial(false);
    }

    private void UpdateMaterial(bool green)
    {

        // Edits the loaded material asset itself, so every graphic using it shows the change.
        var material = green ? GreenBackground : BlackBackground;

        material.SetTexture("_NoiseTex", noiseTexture);
        material.SetColor("_BaseColor", green ? Colors.Green : Colors.Grey1);
        // The cast gives both branches of the conditional one type.
        material.SetColor("_Color", green ? GreenTintColor : (Color)Colors.Grey4);
        material.SetColor("_NoiseColor", green ? GreenNoiseColor : BlackNoiseColor);
    }
}
